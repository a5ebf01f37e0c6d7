/*
 * Adds two handlers to the shared uninitializer, invokes its private unload handler through
 * reflection in place of a real process exit, and checks that the handlers ran newest first. The
 * recording list is local, so only these two handlers write to it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Xunit;

namespace msclr.Tests
   {
   public class ModuleUninitializerTests
      {
      [Fact]
      public void UnloadRunsHandlersNewestFirst()
         {
         var s_Ran = new List<String>();
         ModuleUninitializer._ModuleUninitializer.AddHandler((s_Source, s_Arguments) => s_Ran.Add("first"));
         ModuleUninitializer._ModuleUninitializer.AddHandler((s_Source, s_Arguments) => s_Ran.Add("second"));

         // The handler that the singleton subscribed to ProcessExit and DomainUnload.
         typeof(ModuleUninitializer).GetMethod("SingletonDomainUnload", BindingFlags.NonPublic | BindingFlags.Instance)
                                    .Invoke(ModuleUninitializer._ModuleUninitializer, new Object[] { null, EventArgs.Empty });

         Assert.Equal(new[] { "second", "first" }, s_Ran);
         }
      }
   }
