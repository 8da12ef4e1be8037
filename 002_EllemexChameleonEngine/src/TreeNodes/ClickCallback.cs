/*
 * Callback type receiving the ElementKey of a clicked element.
 */
namespace Ellemex.Chameleon.Engine.TreeNodes
{
    delegate void ClickCallback(InterfaceDef.ElementKey key);
}
