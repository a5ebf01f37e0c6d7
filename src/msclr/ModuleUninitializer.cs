/*
 * Keeps a process-wide stack of EventHandler callbacks and invokes them when the current AppDomain
 * unloads or the process exits. The static constructor builds the single instance, which
 * subscribes itself to both events. AddHandler pushes handlers under a shared lock, and
 * SingletonDomainUnload runs them under the same lock.
 */
using System;
using System.Collections;

namespace msclr
   {
   internal class ModuleUninitializer : Stack
      {
      [System.Security.SecuritySafeCritical]
      internal void AddHandler(System.EventHandler handler)
         {
         bool needToUnlock = false;
         System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
         try
            {
            System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
            // Monitor.Enter sets needToUnlock only once the lock is held, so the finally block
            // releases the lock only if it was taken.
            System.Threading.Monitor.Enter(@lock, ref needToUnlock);

            // Prepares the handler ahead of time so it can run in the constrained unload path.
            System.Runtime.CompilerServices.RuntimeHelpers.PrepareDelegate(handler);
            Push(handler);

            }
         finally
            {
            if (needToUnlock)
               System.Threading.Monitor.Exit(@lock);
            }
         }
      [System.Security.SecurityCritical]
      static ModuleUninitializer()
         {
         @lock                = new Object();
         _ModuleUninitializer = new ModuleUninitializer();
         }

      [System.Security.SecuritySafeCritical]
      private ModuleUninitializer()
         {
         System.EventHandler handler = new System.EventHandler(SingletonDomainUnload);
         System.AppDomain.CurrentDomain.DomainUnload += handler;
         System.AppDomain.CurrentDomain.ProcessExit += handler;
         }
      [System.Security.SecurityCritical]
      [System.Runtime.ConstrainedExecution.PrePrepareMethod]
      private void SingletonDomainUnload(System.Object source, System.EventArgs arguments)
         {
         bool needToUnlock = false;
         System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
         try
            {
            System.Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
            System.Threading.Monitor.Enter(@lock, ref needToUnlock);

            // Enumerating a Stack yields the most recently pushed handler first, so handlers run
            // in reverse order of registration. Nothing is popped, so each raised event runs every
            // handler again.
            foreach (EventHandler h in this)
               {
               h(source, arguments);
               }

            }
         finally
            {
            if (needToUnlock)
               System.Threading.Monitor.Exit(@lock);
            }
         }
      static Object @lock;
      internal static ModuleUninitializer _ModuleUninitializer;

      }

   }
