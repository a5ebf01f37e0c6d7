/*
 * Builds licence text in memory or in a temporary file and checks the file-level status flags,
 * per-device installability, and FormatException for malformed text. The shared helpers give one
 * signed device feature whose VENDOR_STRING values equal the helper device's hardware 42 and model
 * M100, so only the serial changes between the accepted and the rejected device.
 */
using System;
using System.IO;
using Keysight.Ccl.Licensing.Api.Device;
using Keysight.Ccl.Licensing.Api.Device.Internal;
using Keysight.Ccl.Licensing.Api.Device.Internal.FlexFileScanner;
using Xunit;

namespace Keysight.Ccl.Licensing.Tests
   {
   public class DeviceLicenseFileContentsTests
      {
      /// <summary>
      /// The quotes keep the space inside one word, so the SIGN value survives splitting.
      /// </summary>
      private const String c_Signed = " SIGN=\"0A1B 2C3D\"";
      private const String c_Device = " VENDOR_STRING=\"DI=0;DV=HMS;DH=42;DM=M100;DS=SN123\"" + c_Signed;

      private static String Feature(String attributes)
         {
         // Supplies the five positional words every feature line needs; the callers' attribute
         // strings start with a space.
         return "INCREMENT f keysight 1.0 permanent uncounted" + attributes + "\n";
         }

      private static DeviceLicenseFileContents Contents(String text)
         {
         return new DeviceLicenseFileContents(text, "test.lic");
         }

      private static DeviceClient Device(String serialNumber)
         {
         return new DeviceClient(new DeviceIdentifiers(42, new AssetIdentifier("M100", serialNumber)));
         }

      [Fact]
      public void LicenceFileOnDiskInstallsOnlyOnItsDevice()
         {
         String s_Path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".lic");
         // A continued line, a comment, other keywords, and a line DI that VENDOR_STRING overrides.
         File.WriteAllText(s_Path, "# two features\r\nSERVER this_host ANY\r\nVENDOR keysight\r\n"
                                   + "FEATURE f keysight 1.0 permanent uncounted \\\r\n  DI=1" + c_Device + "\r\n"
                                   + Feature(c_Device));

         var s_File = new DeviceLicenseFileContents(new FlexFile(new FileInfo(s_Path)));
         // Deleting straight after construction passes because the text was already read into
         // memory.
         File.Delete(s_Path);

         Assert.Equal(Path.GetFileName(s_Path), s_File.Name);
         Assert.Equal(DeviceLicenseInstallationStatus.Ok, s_File.Status);
         // Two features: once its "\r" is trimmed, the backslash line joins the next into one
         // FEATURE line, while SERVER and VENDOR are skipped.
         Assert.Equal(2, s_File.Contents.FeatureDefinitions.Count);
         Assert.Equal(DeviceLicenseInstallationStatus.Ok, s_File.IsInstallableOn(Device("SN123")));
         Assert.Equal(DeviceLicenseInstallationStatus.WrongDevice, s_File.IsInstallableOn(Device("SN999")));
         }

      [Fact]
      public void StatusFlagsEachProblemOfTheFile()
         {
         Assert.Equal(DeviceLicenseInstallationStatus.NoFeatures, Contents("# nothing\n").Status);
         Assert.Equal(DeviceLicenseInstallationStatus.NotSigned,
                      Contents(Feature(" VENDOR_STRING=\"DI=0;DV=S;DS=SN123\"")).Status);
         Assert.Equal(DeviceLicenseInstallationStatus.NotDeviceFeature, Contents(Feature(c_Signed)).Status);
         // A DI of 1 and a set DT flag each count as an unsupported format, even on a signed line.
         Assert.Equal(DeviceLicenseInstallationStatus.UnsupportedFormat, Contents(Feature(" DI=1" + c_Signed)).Status);
         Assert.Equal(DeviceLicenseInstallationStatus.UnsupportedFormat, Contents(Feature(" DT=1" + c_Device)).Status);
         // Two device features naming different serials set the multiple-devices flag.
         Assert.Equal(DeviceLicenseInstallationStatus.MultipleDevices,
                      Contents(Feature(c_Device) + Feature(" VENDOR_STRING=\"DI=0;DV=S;DS=SN999\"" + c_Signed)).Status);
         }

      [Fact]
      public void DeviceCheckRejectsUnknownLettersAndStopsAtFileProblems()
         {
         var s_UnknownLetter = Contents(Feature(" VENDOR_STRING=\"DI=0;DV=X;DX=1\"" + c_Signed));
         Assert.Equal(DeviceLicenseInstallationStatus.Ok, s_UnknownLetter.Status);
         // An unknown D-letter passes the file check but fails once a device is tested.
         Assert.Equal(DeviceLicenseInstallationStatus.UnsupportedFormat, s_UnknownLetter.IsInstallableOn(Device("SN123")));

         // The file's own flag is returned without looking at the (wrong) device.
         var s_Unsigned = Contents(Feature(" VENDOR_STRING=\"DI=0;DV=S;DS=SN123\""));
         Assert.Equal(DeviceLicenseInstallationStatus.NotSigned, s_Unsigned.IsInstallableOn(Device("SN999")));
         }

      [Fact]
      public void MalformedTextThrowsFormatExceptionNamingTheLine()
         {
         Assert.Contains("Line 2", Assert.Throws<FormatException>(() => Contents("\nFEATURE f keysight 1.0 permanent")).Message);
         Assert.Throws<FormatException>(() => Contents(Feature(c_Signed + " stray")));
         Assert.Throws<FormatException>(() => Contents(Feature(" SIGN=\"0A1B")));
         }
      }
   }
