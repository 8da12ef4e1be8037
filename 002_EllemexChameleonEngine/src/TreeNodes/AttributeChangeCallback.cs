/*
 * Callback type receiving an element's key, an attribute name and its value.
 */
namespace Ellemex.Chameleon.Engine.TreeNodes
{
    delegate void AttributeChangeCallback(InterfaceDef.ElementKey key, string attr, string value);
}
