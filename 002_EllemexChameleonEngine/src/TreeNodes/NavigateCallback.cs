/*
 * Callback type receiving the href of a requested link navigation.
 */
namespace Ellemex.Chameleon.Engine.TreeNodes
{
    delegate void NavigateCallback(string href);
}
