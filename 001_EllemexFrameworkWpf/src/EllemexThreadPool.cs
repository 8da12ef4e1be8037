/*
 * Runs an action away from the current call path in three ways. NonBlocking runs it on a new
 * background thread or queues it on a given dispatcher, then pumps a nested dispatcher frame on
 * the caller until the action ends, so the caller's message loop keeps working while it waits.
 * Blocking runs it on a new thread that the caller joins, or synchronously on a given dispatcher,
 * and pumps no messages. In both cases an exception from the action is caught and rethrown on the
 * caller's thread after the wait. ThrowAway starts the action and returns at once; its failure is
 * logged and rethrown where it runs, never reaching the caller.
 */
using System;
using System.Windows.Threading;

namespace Ellemex.Framework.Wpf
{
    /// <summary>
    /// Non-blocking call of a function or action
    /// </summary>
    public static class NonBlocking
    {
        public static T Invoke<T>(Func<T> func)
        {
            return Invoke(func, null);
        }

        /// <summary>
        /// The lambda writes the result on the other thread, and it is read only after Invoke has
        /// waited. If func throws, Invoke rethrows and nothing is returned.
        /// </summary>
        public static T Invoke<T>(Func<T> func, Dispatcher d)
        {
            T res = default(T);
            Invoke(() => { res = func(); }, d);
            return res;
        }


        public static void Invoke(Action act)
        {
            Invoke(act, null);
        }

        // WARNING! It is important to use priority autovalue for pushframe!
        public static void Invoke(Action act, Dispatcher d)
        {
            // The frame's Continue flag is the only thing that ends PushFrame below. The finally
            // block clears it even when act throws, so the caller stops pumping once act has
            // finished either way.
            DispatcherFrame df = new DispatcherFrame();

            Exception exceptionInAsyncThread = null;

            System.Threading.ThreadStart pump = new System.Threading.ThreadStart(delegate()
            {
                try
                {
                    act();
                }
                catch (Exception e)
                {
                    exceptionInAsyncThread = e;
                }
                finally
                {
                    df.Continue = false;
                }
            });

            if (d == null) // Do not involve wpf
            {
                new System.Threading.Thread(pump) { IsBackground = true }.Start();
            }
            else
            {
                // With a dispatcher, pump is queued and runs on that dispatcher's thread. If that
                // is the caller's own dispatcher, the nested frame below is what processes it.
                d.BeginInvoke(pump);
            }

            // Processes the calling thread's dispatcher messages until df.Continue turns false.
            Dispatcher.PushFrame(df);

            // Make possible exception in asynchronous thread propagate in actual thread
            if (null != exceptionInAsyncThread)
            {
                // The stack trace of the rethrown exception starts at this line.
                throw exceptionInAsyncThread;
            }
            return;
        }
    }

    /// <summary>
    /// Blocking call of a function or action
    /// </summary>
    public static class Blocking
    {

        public static T Invoke<T>(Func<T> func)
        {
            T res = default(T);
            Invoke(() => { res = func(); });
            return res;
        }

        public static T Invoke<T>(Func<T> func, Dispatcher d)
        {
            T res = default(T);
            Invoke(() => { res = func(); }, d);
            return res;
        }
        
        public static void Invoke(Action act)
        {
            // Actually not backgrounded
            Exception exceptionInAsyncThread = null;

            System.Threading.ThreadStart pump = new System.Threading.ThreadStart(delegate()
            {
                try
                {
                    act();
                }
                catch (Exception e)
                {
                    exceptionInAsyncThread = e;
                }
            });

            var t = new System.Threading.Thread(pump) { IsBackground = true };
 
            t.Start();
            // Join blocks the caller without pumping messages, so a UI thread calling this stops
            // responding until act finishes.
            t.Join();
 
            if (null != exceptionInAsyncThread)
            {
                throw exceptionInAsyncThread;
            }

            return;
        }

        public static void Invoke(Action act, Dispatcher d)
        {
            // Without a dispatcher, this falls back to the thread-and-join overload.
            if (d == null) // Do not involve wpf
            {
                Invoke(act);
                return;
            }
            Exception exceptionInAsyncThread = null;

            System.Threading.ThreadStart pump = new System.Threading.ThreadStart(delegate()
            {
                try
                {
                    act();
                }
                catch (Exception e)
                {
                    exceptionInAsyncThread = e;
                }
            });

           // Dispatcher.Invoke is synchronous and returns only after pump has run on the
           // dispatcher's thread, so exceptionInAsyncThread is settled when it is checked below.
           d.Invoke(pump);

            // Make possible exception in asynchronous thread propagate in actual thread
            if (null != exceptionInAsyncThread)
            {
                throw exceptionInAsyncThread;
            }
            return;
        }
    }

    public static class ThrowAway
    {
        public static void Invoke(Action act)
        {
            Invoke(act, null);
        }

        public static void Invoke(Action act, Dispatcher d)
        {
            System.Threading.ThreadStart pump = new System.Threading.ThreadStart(delegate()
            {
                try
                {
                    act();
                }
                catch(Exception e)
                {
                    // Logged here because the rethrow happens on the worker or dispatcher thread,
                    // where the caller of Invoke cannot catch it.
                    Toolkit.Logger.Error("asynchronous function caused an exception", e);
                    throw;
                }
            });

            if (d == null) // Do not involve wpf
            {
                new System.Threading.Thread(pump) { IsBackground = true }.Start();
            }
            else
            {
                d.BeginInvoke(pump);
            }
            return;
        }

    }
}
