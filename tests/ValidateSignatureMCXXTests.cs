/*
 * Creates short-lived ECDSA certificates in temporary files and passes them to ValidateFile,
 * ValidateBinary and ValidateAssembly. The checks are that the accepted subject passes under
 * either of two issuer names, that a wrong subject, wrong issuer or missing file raises
 * SecurityException, and that ValidateBinary remembers paths that passed.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace Keysight.Ccl.Licensing.Tests
   {
   /// <summary>
   /// On Linux the files to validate are certificate files: X509Certificate2 reads no certificate
   /// embedded in a signed program there.
   /// </summary>
   public class ValidateSignatureMCXXTests
      {
      private const String c_DigiCert = "CN=Test CA, O=DigiCert Inc, C=US";
      /// <summary>
      /// The quotes keep the comma inside the organisation name as one value.
      /// </summary>
      private const String c_Keysight = "CN=Test Signer, O=\"Keysight Technologies, Inc.\", C=US";

      private static String Certificate(String issuer, String subject)
         {
         using (ECDsa s_Key = ECDsa.Create())
            {
            var s_Request     = new CertificateRequest(subject, s_Key, HashAlgorithmName.SHA256);
            // The issuer name is set apart from the signing key, so only the names vary between
            // cases; validity runs from yesterday to tomorrow so the clock never makes the
            // certificate expired.
            var s_Certificate = s_Request.Create(new X500DistinguishedName(issuer), X509SignatureGenerator.CreateForECDsa(s_Key),
                                                 DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1), new Byte[] { 1 });
            String s_Path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".cer");
            // Only the DER bytes are written, and the file is left behind for the caller.
            File.WriteAllBytes(s_Path, s_Certificate.RawData);
            return s_Path;
            }
         }

      [Fact]
      public void ValidateFileAcceptsEachIssuerForAnAcceptedSubject()
         {
         ValidateSignatureMCXX.ValidateFile(Certificate(c_DigiCert, c_Keysight));
         ValidateSignatureMCXX.ValidateFile(Certificate("CN=Test CA, O=\"VeriSign, Inc.\", C=US", c_Keysight));
         }

      [Fact]
      public void ValidateFileRefusesWrongSubjectWrongIssuerAndMissingFile()
         {
         Assert.Contains("Cannot validate subject", Assert.Throws<SecurityException>(
            () => ValidateSignatureMCXX.ValidateFile(Certificate(c_DigiCert, "CN=Test Signer, O=Other Inc, C=US"))).Message);
         Assert.Contains("Cannot validate issuer", Assert.Throws<SecurityException>(
            () => ValidateSignatureMCXX.ValidateFile(Certificate("CN=Test CA, O=Other CA, C=US", c_Keysight))).Message);

         var s_Missing = Assert.Throws<SecurityException>(
            () => ValidateSignatureMCXX.ValidateFile(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".cer")));
         // 2 is the Win32 file-not-found code, carried as the inner exception.
         Assert.Equal(2, Assert.IsType<Win32Exception>(s_Missing.InnerException).NativeErrorCode);
         }

      [Fact]
      public void ValidateBinaryRemembersPassedPathsIgnoringCaseButNotFailures()
         {
         String s_Path = Certificate(c_DigiCert, c_Keysight);
         ValidateSignatureMCXX.ValidateBinary(s_Path);
         File.Delete(s_Path);
         // The file is gone and the case differs, so this call can pass only through a remembered
         // path compared without case.
         ValidateSignatureMCXX.ValidateBinary(s_Path.ToUpperInvariant());

         String s_Failing = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".cer");
         Assert.Throws<SecurityException>(() => ValidateSignatureMCXX.ValidateBinary(s_Failing));
         File.Copy(Certificate(c_DigiCert, c_Keysight), s_Failing);
         // The earlier failure was not remembered, so the same path passes once a valid
         // certificate sits there.
         ValidateSignatureMCXX.ValidateBinary(s_Failing);
         }

      [Fact]
      public void ValidateAssemblyRefusesAnUnsignedAssemblyOnEveryCall()
         {
         // Two calls show that a refusal is not cached.
         for (Int32 s_Call = 0; s_Call < 2; ++s_Call)
            {
            var s_Exception = Assert.Throws<SecurityException>(() => ValidateSignatureMCXX.ValidateAssembly(
               typeof(ValidateSignatureMCXXTests).Assembly, ValidateSignatureMCXX.ValidationType.self));
            Assert.Contains("does not appear to be signed", s_Exception.Message);
            }
         }
      }
   }
