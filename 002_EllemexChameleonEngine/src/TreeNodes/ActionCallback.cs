/*
 * Callback type taking the ElementKey of an element whose action fired.
 */
namespace Ellemex.Chameleon.Engine.TreeNodes
{
    delegate void ActionCallback(InterfaceDef.ElementKey key);
}
