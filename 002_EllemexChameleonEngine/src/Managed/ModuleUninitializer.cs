/*
 * Runs registered EventHandler callbacks when the current application domain unloads or the
 * process exits. The static constructor creates the lock and the single instance, and the instance
 * constructor subscribes SingletonDomainUnload to both events. AddHandler pushes handlers onto the
 * underlying Stack while holding the lock. The unload handler walks the stack under the same lock,
 * so handlers run newest first. ModuleLoadException is the exception type that carries module-load
 * failure messages and their inner exception.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.Serialization;
using System.Security;
using System.Threading;
 
namespace Managed
{
    [global::System.Serializable]
    class ModuleLoadException : Exception
    {
        /// <summary>
        /// Deserialization constructor, paired with the Serializable attribute so the exception can
        /// be rebuilt from serialized data.
        /// </summary>
        protected ModuleLoadException(
            SerializationInfo info,
            StreamingContext context
        )
            : base(info, context)
        {
        }

        public ModuleLoadException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public ModuleLoadException(string message)
            : base(message)
        {
        }

        public const string Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";
    }

    class ModuleUninitializer : Stack
    {
        /// <summary>
        /// Shared by AddHandler and SingletonDomainUnload, so a push cannot overlap the enumeration
        /// at unload.
        /// </summary>
        static Object __lock;
        internal static ModuleUninitializer _ModuleUninitializer;
        
        [SecuritySafeCritical]
        internal void AddHandler(EventHandler handler)            
        {
            Boolean lockTaken = false;

            // Marks the following try as a constrained execution region, so the finally that
            // releases the lock is prepared ahead of time.
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                // The ref overload sets lockTaken only once the lock is actually held, so the
                // finally block exits the monitor only in that case.
                Monitor.Enter(__lock, ref lockTaken);

                // Prepares the handler's code in advance, so it can run inside the constrained
                // region at unload.
                RuntimeHelpers.PrepareDelegate(handler);
                // Stack order is last in, first out: if handler A is added and then handler B, B
                // runs first at unload.
                Push(handler);
            }
            finally
            {
                if (lockTaken)
                {
	                Monitor.Exit(__lock);
                }
            }
        }
		
		[SecurityCritical]
		static ModuleUninitializer()
		{
			__lock = new Object();
            // The instance is built here, so its constructor subscribes to the unload events
            // exactly once, the first time the class is used.
            _ModuleUninitializer = new ModuleUninitializer();
		}

        [SecuritySafeCritical]
        private ModuleUninitializer()
        {
            EventHandler loader = SingletonDomainUnload;
            // The same handler is hooked to both DomainUnload and ProcessExit, because the default
            // application domain raises ProcessExit rather than DomainUnload.
            AppDomain.CurrentDomain.DomainUnload += loader;
            AppDomain.CurrentDomain.ProcessExit += loader;
        }
        
        [PrePrepareMethod]
        [SecurityCritical]
        private void SingletonDomainUnload(
            Object source, EventArgs arguments
        )
        {
            IEnumerator enumerator;
            Boolean lockTaken = false;

            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                // Block other threads from modifying the
                // underlying structure while we call GetEnumerator:

                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(__lock, ref lockTaken);
            
                // The enumerator is taken while the lock is held, so no other thread can push onto
                // the stack during the walk.
                enumerator = GetEnumerator();
                
                try
                {
                    while (enumerator.MoveNext())
                    {
                        ((EventHandler)enumerator.Current)
                        .Invoke(source, arguments);
                    }
                }
                finally
                {
		            IDisposable disposable;

                    // The non-generic IEnumerator need not implement IDisposable, so it is
                    // disposed only when the cast succeeds.
                    disposable = enumerator as IDisposable;

                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(__lock);
                }
            }
        }
    }
}
