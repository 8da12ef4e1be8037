/*
 * Parameterless, internal callback invoked when something opens.
 */
namespace Ellemex.Chameleon.Engine.TreeNodes
{
    internal delegate void OpenCallback();
}
