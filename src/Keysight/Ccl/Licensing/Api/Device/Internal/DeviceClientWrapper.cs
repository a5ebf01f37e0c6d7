namespace Keysight.Ccl.Licensing.Api.Device.Internal
   {
   /// <summary>
   /// What a <see cref="DeviceClient"/> knows of its device.
   /// </summary>
   internal sealed class DeviceClientWrapper
      {
      private DeviceIdentifiers _deviceIdentifiers;

      internal DeviceClientWrapper(DeviceIdentifiers deviceIdentifiers)
         {
         _deviceIdentifiers = deviceIdentifiers;
         }

      internal DeviceIdentifiers DeviceIdentifiers
         {
         get { return _deviceIdentifiers; }
         }
      }
   }
