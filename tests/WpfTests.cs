/*
 * Tests two helper calls: that Blocking.Invoke runs its delegate on a thread other than the
 * caller's, returns the delegate's value and rethrows its exception, and that ThrowAway.Invoke
 * returns before its delegate has finished.
 */
using System;
using System.Threading;
using Ellemex.Framework.Wpf;
using Xunit;

namespace Ellemex.Tests
{
    public class WpfTests
    {
        [Fact]
        public void BlockingRunsOnAnotherThreadAndRethrows()
        {
            int caller = Thread.CurrentThread.ManagedThreadId;
            Assert.NotEqual(caller, Blocking.Invoke(() => Thread.CurrentThread.ManagedThreadId));
            // Even with a null dispatcher, the call still returns the delegate's result.
            Assert.Equal(42, Blocking.Invoke(() => 42, (System.Windows.Threading.Dispatcher)null));
            var e = Assert.Throws<InvalidOperationException>(() => Blocking.Invoke(() => { throw new InvalidOperationException("inner"); }));
            Assert.Equal("inner", e.Message);
        }

        [Fact]
        public void ThrowAwayDoesNotWait()
        {
            using (var release = new ManualResetEventSlim())
            using (var ran = new ManualResetEventSlim())
            {
                ThrowAway.Invoke(() => { release.Wait(); ran.Set(); });
                // The delegate is held on release, so ran being unset here shows that Invoke
                // returned without waiting for it.
                Assert.False(ran.IsSet);
                release.Set();
                // The five-second cap keeps a stalled delegate from hanging the test.
                Assert.True(ran.Wait(5000));
            }
        }
    }
}
