/*
 * Delegate taking a UI element and a child GenericNode, returning an int.
 */
using System.Windows;

namespace Ellemex.Chameleon.Engine.TreeNodes
{
    delegate int NodeAddDelegate(UIElement element, GenericNode child);
}
