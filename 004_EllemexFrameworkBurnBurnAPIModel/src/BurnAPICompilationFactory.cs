/*
 * Creates burn-engine compilations. Image compilations get a new engine compilation object and the
 * stored image recorder. Audio compilations get only an engine object, and data compilations get
 * neither. A copy compilation also holds an inner image compilation, made first through
 * CreateImageCompilation and set to finalize without simulation or verification.
 */
using Ellemex.Framework.Burn.ViewModel;
using System;

namespace Ellemex.Framework.Burn.BurnAPIModel
{
    [System.CLSCompliant(false)]
    public class BurnAPICompilationFactory : ICompilationFactory
    {
        public BurnAPICompilationFactory(OpticalDevice imageRecorder)
        {
            this.ImageRecorder = imageRecorder;
        }

        internal OpticalDevice ImageRecorder { get; private set; }

        public ICompilation CreateImageCompilation()
        {
            return new ImageCompilation()
            {
                BurnEngineCompilationHandle = new BurnAPILib.ImageCompilationClass(),
                temporaryImageRecorder = this.ImageRecorder
            };
        }

        public ICompilation CreateAudioCompilation()
        {
            return new AudioCompilation()
            {
                BurnEngineCompilationHandle = new BurnAPILib.AudioCompilationClass()
            };
        }

        public ICompilation CreateCopyCompilation()
        {
            ICompilation temporaryImageCompilation = this.CreateImageCompilation();
            // These flags are set on the inner image compilation only; the returned copy
            // compilation keeps its own settings.
            temporaryImageCompilation.ShallFinalize = true;
            temporaryImageCompilation.ShallSimulate = false;
            temporaryImageCompilation.ShallVerify = false;
            return new CopyCompilation()
            {
                BurnEngineCompilationHandle = new BurnAPILib.CopyCompilationClass(),
                temporaryImageRecorder = this.ImageRecorder,
                temporaryImageCompilation = temporaryImageCompilation as IImageCompilation
            };
        }

        public ICompilation CreateDataCompilation()
        {
            return new DataCompilation();
        }


    }
}
