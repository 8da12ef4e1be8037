/*
 * Parameterless, internal callback invoked when something closes.
 */
namespace Ellemex.Chameleon.Engine.TreeNodes
{
    internal delegate void CloseCallback();
}
