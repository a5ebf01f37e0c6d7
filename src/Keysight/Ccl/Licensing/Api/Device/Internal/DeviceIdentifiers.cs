/*
 * Bundles a device's numeric hardware identifier with its model-and-serial pair; both are set once
 * in the constructor and never checked, so a null asset is stored as is.
 */
using System;

namespace Keysight.Ccl.Licensing.Api.Device.Internal
   {
   internal sealed class DeviceIdentifiers
      {
      private Int64 _hardwareIdentifier;
      private AssetIdentifier _assetIdentifier;

      public DeviceIdentifiers(Int64 hardwareIdentifier, AssetIdentifier assetIdentifier)
         {
         _hardwareIdentifier = hardwareIdentifier;
         _assetIdentifier    = assetIdentifier;
         }

      public Int64 HardwareIdentifier
         {
         get { return _hardwareIdentifier; }
         }

      public AssetIdentifier AssetIdentifier
         {
         get { return _assetIdentifier; }
         }
      }
   }
