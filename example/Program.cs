/*
 * Parses the licence file, prints its name and file-level status, then builds a device from the
 * model, serial and hardware arguments and prints whether the file installs there. Fewer than four
 * arguments give exit code 2. A FormatException from the file text or from the hardware number
 * ends the run with exit code 1. The optional fifth argument is signature-checked only after that
 * point, and a refusal is printed while the exit code stays 0.
 */
using System;
using System.IO;
using System.Security;
using Keysight.Ccl.Licensing;
using Keysight.Ccl.Licensing.Api.Device;
using Keysight.Ccl.Licensing.Api.Device.Internal;
using Keysight.Ccl.Licensing.Api.Device.Internal.FlexFileScanner;

namespace Security.Example
   {
   /// <summary>
   /// Checks a licence file, and whether it can go onto one device; optionally validates a file's
   /// signature.
   /// </summary>
   internal static class Program
      {
      private static Int32 Main(String[] args)
         {
         if (args.Length < 4)
            {
            Console.Error.WriteLine("usage: dotnet run --project example -- LICENSE_FILE MODEL SERIAL HARDWARE_ID [FILE_TO_VALIDATE]");
            return 2;
            }

         // Registered before any work, so the message still prints when a later step returns
         // early.
         msclr.ModuleUninitializer._ModuleUninitializer.AddHandler(
            (s_Source, s_Arguments) => Console.WriteLine("Clean-up handler ran at exit."));

         try
            {
            var s_File = new DeviceLicenseFileContents(new FlexFile(new FileInfo(args[0])));
            Console.WriteLine("{0}: {1}", s_File.Name, s_File.Status);

            var s_Client = new DeviceClient(new DeviceIdentifiers(Int64.Parse(args[3]), new AssetIdentifier(args[1], args[2])));
            Console.WriteLine("On {0} {1} (hardware {2}): {3}", args[1], args[2], args[3], s_File.IsInstallableOn(s_Client));
            }
         catch (FormatException s_Exception)
            {
            Console.Error.WriteLine(s_Exception.Message);
            return 1;
            }

         if (args.Length > 4)
            {
            try
               {
               ValidateSignatureMCXX.ValidateBinary(args[4]);
               Console.WriteLine("{0}: signature is valid.", args[4]);
               }
            catch (SecurityException s_Exception)
               {
               Console.WriteLine("{0}: {1} ({2})", args[4], s_Exception.Message,
                                 s_Exception.InnerException == null ? "no inner exception" : s_Exception.InnerException.Message);
               }
            }

         return 0;
         }
      }
   }
