/*
 * Keeps a stack of event handlers and runs them all when the application domain unloads or the
 * process exits. The static constructor builds the only instance, whose constructor subscribes one
 * callback to both events. AddHandler pushes delegates under a shared lock, and the callback walks
 * the stack under the same lock, so the most recently added handler runs first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Security;
using System.Threading;

namespace CrtImplementationDetails
{
    internal class ModuleUninitializer : Stack
    {
        [SecuritySafeCritical]
        internal void AddHandler(EventHandler handler)
        {
            // Monitor.Enter sets lockTaken only once the lock is actually held, so the finally
            // block never releases a lock it did not take.
            bool lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(@lock, ref lockTaken);
                // Prepares the handler ahead of time so it can be called inside the constrained
                // region during unload.
                RuntimeHelpers.PrepareDelegate(handler);
                Push(handler);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(@lock);
                }
            }
        }

        [SecurityCritical]
        static ModuleUninitializer()
        {
            // The lock is assigned before the instance exists, so it is ready before any handler
            // can be added or run.
            @lock = new Object();            
            _ModuleUninitializer = new ModuleUninitializer();
        }

        static internal ModuleUninitializer _ModuleUninitializer;
        static private Object @lock;

        [SecuritySafeCritical]
        private ModuleUninitializer() // This is a singleton class
        {
            EventHandler unloadHandler = SingletonDomainUnload;
            AppDomain.CurrentDomain.DomainUnload += unloadHandler;
            AppDomain.CurrentDomain.ProcessExit += unloadHandler;
        }

        [SecurityCritical]
        [PrePrepareMethod]
        private void SingletonDomainUnload(Object source, EventArgs arguments) 
        {
            bool lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(@lock, ref lockTaken);
                // Stack enumeration yields the last pushed handler first.
                foreach (EventHandler handler in this)
                {
                    handler(source, arguments);                    
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(@lock);
                }
            }
        }
    }
}
