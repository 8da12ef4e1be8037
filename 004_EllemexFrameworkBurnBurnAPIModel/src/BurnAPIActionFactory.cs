/*
 * Creates one burn action, one erase action and one eject action, all sharing the given
 * BurnContext; each property returns the same instance on every read.
 */
using Ellemex.Framework.Burn.BurnAPIModel.Actions;
using Ellemex.Framework.Burn.ViewModel;

namespace Ellemex.Framework.Burn.BurnAPIModel
{
    internal class BurnAPIActionFactory : IActionFactory
    {
        public BurnAPIActionFactory(BurnContext context)
        {
            this.Burn = new BurnAction(context);
            this.Erase = new EraseAction(context);
            this.Eject = new EjectAction(context);
        }

        public IAction Burn { get; private set; }

        public IAction Erase { get; private set; }

        public IAction Eject { get; private set; }

    }
}
