/*
 * Assembles the burn-engine model from three parts: the optical devices provider, an action
 * factory factory and a compilation factory. The provider must exist first, because the
 * compilation factory is built with the image recorder the provider returns for a null argument.
 * Dispose disposes only the devices provider, and only on its first call.
 */
using Ellemex.Framework.Burn.ViewModel;
using System;

namespace Ellemex.Framework.Burn.BurnAPIModel
{
    [System.CLSCompliant(false)]
    public class BurnAPIBurnModel : IBurnModel, IDisposable
    {

        private bool bDisposed;

        public BurnAPIBurnModel()
        {
            this.OpticalDevicesProvider = new BurnAPIOpticalDevicesProvider();
            this.ActionFactoryFactory = new BurnAPIActionFactoryFactory();
            // The factory stores this recorder and assigns it to every image and copy compilation
            // it creates.
            this.CompilationFactory = new BurnAPICompilationFactory(this.OpticalDevicesProvider.CreateImageRecorder(null));
        }

        public OpticalDevicesProvider OpticalDevicesProvider { get; private set; }

        public IActionFactoryFactory ActionFactoryFactory { get; private set; }

        public ICompilationFactory CompilationFactory { get; private set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!bDisposed)
            {
                if (disposing)
                {
                    ReleaseManagedResources();
                }
                ReleaseUnmanagedResources();
                this.bDisposed = true;
            }
        }

        private static void ReleaseUnmanagedResources()
        {
        }

        private void ReleaseManagedResources()
        {
            this.OpticalDevicesProvider.Dispose();
        }
    }
}
