using System;
using System.Threading;

namespace Ellemex.Framework.Burn.BurnAPIModel.Impl
{
    /// <summary>
    /// Runs the work that fills a data compilation's tree, each on a thread of its own; the
    /// compilation hears when one starts or ends.
    /// </summary>
    internal class DataTreeThreadPool
    {
        private readonly DataCompilation _dataCompilation;
        private int _running;

        internal DataTreeThreadPool(DataCompilation dataCompilation)
        {
            _dataCompilation = dataCompilation;
        }

        internal bool IsAllFinished
        {
            get { return _running == 0; }
        }

        internal void AddThread(Action work)
        {
            Interlocked.Increment(ref _running);
            _dataCompilation.OnThreadPoolStateChanged();
            new Thread(() =>
            {
                try
                {
                    work();
                }
                finally
                {
                    Interlocked.Decrement(ref _running);
                    _dataCompilation.OnThreadPoolStateChanged();
                }
            }) { IsBackground = true }.Start();
        }
    }
}
