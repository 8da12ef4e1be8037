/*
 * Creates a new burn-engine action factory for each BurnContext it is given.
 */
using Ellemex.Framework.Burn.ViewModel;

namespace Ellemex.Framework.Burn.BurnAPIModel
{
    class BurnAPIActionFactoryFactory : IActionFactoryFactory
    {
        public IActionFactory CreateActionFactory(BurnContext context)
        {
            return new BurnAPIActionFactory(context);
        }

    }
}
