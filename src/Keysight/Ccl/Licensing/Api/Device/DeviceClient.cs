using Keysight.Ccl.Licensing.Api.Device.Internal;

namespace Keysight.Ccl.Licensing.Api.Device
   {
   /// <summary>
   /// The client of one device, named by its identifiers.
   /// </summary>
   internal class DeviceClient
      {
      internal readonly DeviceClientWrapper _wrapper;

      public DeviceClient(DeviceIdentifiers deviceIdentifiers)
         {
         _wrapper = new DeviceClientWrapper(deviceIdentifiers);
         }
      }
   }
