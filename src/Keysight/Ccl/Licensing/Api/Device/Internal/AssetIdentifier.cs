/*
 * Pairs a device's model number and serial number, stored exactly as passed and only read
 * afterwards; null or empty strings are not checked.
 */
using System;

namespace Keysight.Ccl.Licensing.Api.Device.Internal
   {
   internal sealed class AssetIdentifier
      {
      private String _modelNumber;
      private String _serialNumber;

      public AssetIdentifier(String modelNumber, String serialNumber)
         {
         _modelNumber  = modelNumber;
         _serialNumber = serialNumber;
         }

      public String ModelNumber
         {
         get { return _modelNumber; }
         }

      public String SerialNumber
         {
         get { return _serialNumber; }
         }
      }
   }
