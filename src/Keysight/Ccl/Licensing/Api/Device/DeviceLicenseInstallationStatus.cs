using System;

namespace Keysight.Ccl.Licensing.Api.Device
   {
   /// <summary>
   /// Flags, so one status can report every problem found in a licence file at once.
   /// </summary>
   [Flags]
   internal enum DeviceLicenseInstallationStatus
      {
      Ok                = 0,
      NoFeatures        = 0x01,
      NotSigned         = 0x02,
      NotDeviceFeature  = 0x04,
      UnsupportedFormat = 0x08,
      WrongDevice       = 0x10,
      MultipleDevices   = 0x20
      }
   }
