/*
 * Parameterless callback type, used to signal a close request.
 */
namespace Ellemex.Chameleon.Engine.TreeNodes
{
    delegate void CloseRequestCallback();
}
