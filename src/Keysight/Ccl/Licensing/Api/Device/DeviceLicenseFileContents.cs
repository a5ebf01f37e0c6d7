/*
 * Wraps parsed license file contents with a file name and works out whether the file's features
 * can be installed on a device, reporting problems as DeviceLicenseInstallationStatus flags
 * combined with bitwise OR. The constructor runs a check with no target device once and caches the
 * result. IsInstallableOn(DeviceClient) returns that cached result when it already shows a
 * problem, and otherwise repeats the check against the client's device identifiers. The static
 * overload checks each feature line, and one dictionary is shared across all features of a file so
 * that features naming different devices are detected.
 */
using System;
using System.Collections.Specialized;
using Keysight.Ccl.Licensing.Api.Device.Internal;
using Keysight.Ccl.Licensing.Api.Device.Internal.Extensions;
using Keysight.Ccl.Licensing.Api.Device.Internal.FlexFileScanner;

namespace Keysight.Ccl.Licensing.Api.Device
   {
   /// <summary>
   ///    We have to have our own class representing the file, because the ones returned by
   ///    <see cref="IDeviceClient.RegisteredLicenseFiles"/> must be a subclass of <see cref="DeviceClient"/>.
   /// </summary>
   ///
   /// <remarks>
   ///    <para>
   ///       Making instances of this class itself a subclass of DeviceClient has a very large number of
   ///       complications in terms of type migration, because of the huge number of constructors.
   ///    </para>
   ///
   ///    <para>
   ///       So all the APIs that accept an IDeviceClientFile use a <i>wrapper instance</i> of
   ///       <see cref="DeviceClient"/> instead.
   ///    </para>
   /// </remarks>
   internal sealed class DeviceLicenseFileContents
      {
      private FlexFileContents _contents;
      private String _fileName;
      /// <summary>
      /// Result of the check with no target device, set once in the constructor and not changed
      /// afterwards.
      /// </summary>
      private DeviceLicenseInstallationStatus _status;

      public DeviceLicenseFileContents(String text, String fileName)
         : this(new FlexFileContents(text), fileName)
         {
         }

      internal DeviceLicenseFileContents(FlexFile licenseFile)
         : this(licenseFile, licenseFile.FileInfo.Name)
         {
         }

      internal DeviceLicenseFileContents(FlexFileContents contents, String fileName)
         {
         if (contents == null)
            {
            throw new ArgumentNullException("contents");
            }

         _contents = contents;
         _fileName = fileName;
         // Passing null skips every comparison against a real device, so the cached status
         // reflects only signing, format, empty-file and mixed-device problems.
         _status   = IsInstallableOn((DeviceIdentifiers)null);
         }

      public String Name
         {
         get { return _fileName; }
         }

      public DeviceLicenseInstallationStatus Status
         {
         get { return _status; }
         }

      internal DeviceLicenseInstallationStatus IsInstallableOn(DeviceIdentifiers deviceIdentifiers)
         {
         var s_Status = DeviceLicenseInstallationStatus.Ok;

         // A file with no feature lines gets NoFeatures, and the loop below then adds nothing.
         s_Status = s_Status | (_contents.FeatureDefinitions.Count == 0
                               ? DeviceLicenseInstallationStatus.NoFeatures
                               : DeviceLicenseInstallationStatus.Ok);

         // One dictionary serves the whole file: each feature adds the D-keys it names, and later
         // features are compared against the values that earlier ones recorded.
         StringDictionary s_LicenseDeviceIdentifiers = new StringDictionary();

         foreach (var s_Feature in _contents.FeatureDefinitions)
            {
            s_Status = s_Status | IsInstallableOn(s_Feature, s_LicenseDeviceIdentifiers, deviceIdentifiers);
            }

         return s_Status;
         }

      /// <summary>
      /// Checks one feature line and returns its flags. It also records this feature's device
      /// values into licenseDeviceIdentifiers, which the caller must keep across all features of
      /// the same file. A null targetDeviceIdentifiers means no device is matched.
      /// </summary>
      internal static DeviceLicenseInstallationStatus IsInstallableOn(
         FlexFileFeatureDefinitionLine featureDefinition,
         StringDictionary licenseDeviceIdentifiers,
         DeviceIdentifiers targetDeviceIdentifiers)
         {
         if (featureDefinition == null)
            {
            throw new ArgumentNullException("featureDefinition");
            }

         if (licenseDeviceIdentifiers == null)
            {
            throw new ArgumentNullException("licenseDeviceIdentifiers");
            }

         var s_Status = DeviceLicenseInstallationStatus.Ok;

         // A missing or blank SIGN value adds NotSigned but does not stop the remaining checks.
         s_Status = s_Status | (String.IsNullOrWhiteSpace(featureDefinition.Value("SIGN"))
                                   ? DeviceLicenseInstallationStatus.NotSigned
                                   : DeviceLicenseInstallationStatus.Ok);

         // The early returns here and below keep any NotSigned flag already set and skip all later
         // checks.
         if (!featureDefinition.IsDevice())
            {
            return s_Status | DeviceLicenseInstallationStatus.NotDeviceFeature;
            }

         if (featureDefinition.IsTransportable())
            {
            return s_Status | DeviceLicenseInstallationStatus.UnsupportedFormat;
            }

         var s_MergedAttributes = featureDefinition.GetMergedAttributes();

         // Any DI value other than "0" is treated as an unsupported format.
         if (s_MergedAttributes["DI"] != "0")
            {
            return s_Status | DeviceLicenseInstallationStatus.UnsupportedFormat;
            }

         // Each character of DV names one identifier type, which is read from the attribute "D"
         // plus that character; for example, DV "HS" leads to the keys "DH" and "DS".
         var s_SupportedDeviceAttributeTypes = s_MergedAttributes["DV"];

         if (String.IsNullOrWhiteSpace(s_SupportedDeviceAttributeTypes))
            {
            return s_Status | DeviceLicenseInstallationStatus.UnsupportedFormat;
            }

         for (Int32 s_Index = 0; s_Index < s_SupportedDeviceAttributeTypes.Length; ++s_Index)
            {
            var s_Type  = s_SupportedDeviceAttributeTypes[s_Index];
            var s_Key   = "D" + s_Type;
            var s_Value = s_MergedAttributes[s_Key];

            // Only H, M and S are compared: against the hardware identifier converted to a string,
            // the model number and the serial number. A mismatch adds WrongDevice, but the loop
            // goes on.
            if (targetDeviceIdentifiers != null)
               {
               switch (s_Type)
                  {
                  case 'H':

                     if (s_Value != Convert.ToString(targetDeviceIdentifiers.HardwareIdentifier))
                        {
                        s_Status = s_Status | DeviceLicenseInstallationStatus.WrongDevice;
                        }

                     break;

                  case 'M':

                     if (s_Value != targetDeviceIdentifiers.AssetIdentifier.ModelNumber)
                        {
                        s_Status = s_Status | DeviceLicenseInstallationStatus.WrongDevice;
                        }

                     break;

                  case 'S':

                     if (s_Value != targetDeviceIdentifiers.AssetIdentifier.SerialNumber)
                        {
                        s_Status = s_Status | DeviceLicenseInstallationStatus.WrongDevice;
                        }

                     break;

                  // Any other type letter ends the check. With null target identifiers this switch
                  // is skipped, so such a letter is only recorded.
                  default:

                     return s_Status | DeviceLicenseInstallationStatus.UnsupportedFormat;
                  }
               }

            var s_LicenseValue = licenseDeviceIdentifiers[s_Key];

            // The first feature to name this key sets the reference value for the rest of the
            // file.
            if (s_LicenseValue == null)
               {
               licenseDeviceIdentifiers[s_Key] = s_Value;
               continue;
               }

            // For example, one feature with DS "123" and a later one with DS "456" adds
            // MultipleDevices.
            if (s_LicenseValue != s_Value)
               {
               s_Status = s_Status | DeviceLicenseInstallationStatus.MultipleDevices;
               }
            }

         return s_Status;
         }

      public DeviceLicenseInstallationStatus IsInstallableOn(DeviceClient deviceClient)
         {
         var s_Status = _status;

         // Any problem found without a device is returned as is, without looking at the client's
         // device.
         if (s_Status != DeviceLicenseInstallationStatus.Ok)
            {
            return s_Status;
            }

         // Reached only when the cached status is Ok; this runs the whole check again with a fresh
         // dictionary, now comparing against this client's identifiers.
         return IsInstallableOn(deviceClient._wrapper.DeviceIdentifiers);
         }

      internal FlexFileContents Contents
         {
         get { return _contents; }
         }
      }
   }
