/*
 * Declares ProcessFinished, through which an action ends its run and reports the outcome.
 */
namespace Ellemex.Framework.Burn.BurnAPIModel
{
    internal interface IActionInternal
    {
        void ProcessFinished(bool successfully);
    }
}
