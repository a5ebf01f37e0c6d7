using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;

namespace Keysight.Ccl.Licensing
   {
   /// <summary>
   ///    Validates assemblies we didn't build and that have to perform at high privilege levels.
   /// </summary>
   internal static partial class ValidateSignatureMCXX
      {
        /// <summary>
        /// Issuer organisations accepted from the certificate's distinguished name; the value may
        /// be quoted, hence the optional quote and the trailing comma-or-quote.
        /// </summary>
        static Regex verisignName = new Regex(@"O=""?(VeriSign, Inc[.]|Symantec Corporation|DigiCert Inc)[,""]", RegexOptions.CultureInvariant);
        /// <summary>
        /// Subject organisations accepted as the signer of the binary.
        /// </summary>
        static Regex principalName = new Regex(@"O=""?(Keysight Technologies, Inc[.]|Agilent Technologies, Incorporated)[,""]", RegexOptions.CultureInvariant);

        /// <summary>
        /// Keyed by the assembly's hash code, so only the first call per assembly does the
        /// expensive Authenticode check.
        /// </summary>
        static List<int> validatedAssemblies = new List<int>();
        static Dictionary<string, Object> validatedBinaries =
        new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);

        [Flags]
        internal enum ValidationType
        {
            self = 0x01, callee = 0x02, caller = 0x04 
        }

        /// <summary>
        /// Validates the assembly's fingerprint.  Throws a <c>SecurityException</c> if the signature is flagged by Windows Authenticode to be invalid, or if the certificate can't be validated
        /// or if there's an authenticity issue.
        /// </summary>
        /// <remarks>
        /// The reason we have to enumerate the issuers and principals is because the certificate issuers are supposed to check the principal's identifying information, so we can't just assume the principal's given us the right bumf and protect ourselves from fraud with that.
        /// </remarks>
        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters",Justification="For future expansion, and to avoid affecting existing code.")]
        internal static void ValidateAssembly(Assembly assembly, ValidationType validationType)
        {
            X509Certificate2 aCert = null;
            Exception e;
            // A failed validation throws before the Add below, so an unvalidated assembly is
            // checked again on every call.
            int hashCode = assembly.GetHashCode();
            if (!validatedAssemblies.Contains(hashCode))
            {
                e = null;
                // Authenticode confirms the file's signature first; only then is the signing
                // certificate read from the file to check who it belongs to.
                if (WinTrust.EmbeddedSignatureIsValid(assembly.Location))
                {
                    try
                    {
                        aCert = new X509Certificate2(assembly.Location);
                    }
                    catch (CryptographicException ex)
                    {
                        e = ex;
                        aCert = null;
                    }
                }
                else
                {
                    // Built straight after the WinTrust call so it picks up that call's last Win32
                    // error as the inner exception.
                    e = new Win32Exception();
                }
                if (aCert == null)
                {
                    throw new SecurityException(string.Concat("Assembly ", assembly.GetName().Name, " does not appear to be signed with a valid digital certificate"), e);
                }
                string fileName = assembly.GetName().ToString();
                ValidateField(fileName, "issuer", verisignName, aCert.Issuer);
                ValidateField(fileName, "subject", principalName, aCert.Subject);
                validatedAssemblies.Add(hashCode);
            }
        }

        /// <summary>
        /// Validates the binary's fingerprint.  Throws a <c>SecurityException</c> if the signature is flagged by Windows Authenticode to be invalid, or if the certificate can't be validated
        /// or if there's an authenticity issue.
        /// </summary>
        /// <remarks>
        /// The reason we have to enumerate the issuers and principals is because the certificate issuers are supposed to check the principal's identifying information, so we can't just assume the principal's given us the right bumf and protect ourselves from fraud with that.
        /// </remarks>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "Shared source file, used in some projects but not others.")]
        internal static void ValidateBinary(string path)
        {
            if (!validatedBinaries.ContainsKey(path))
            {
                ValidateFile(path);
                // Recorded only after ValidateFile returns; a throw leaves the path unrecorded.
                // Paths are compared ignoring case.
                validatedBinaries.Add(path, null);
            }
        }

        /// <summary>
        /// Directly validates the signature of the given file.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "Shared source file, used in some projects but not others.")]
        internal static void ValidateFile(string path)
        {
            X509Certificate2 aCert;
            Exception e;

            e = null;
            aCert = null;
            if (WinTrust.EmbeddedSignatureIsValid(path))
            {
                try
                {
                    aCert = new X509Certificate2(path);
                }
                catch (CryptographicException ex)
                {
                    e = ex;
                    aCert = null;
                }
            }
            else
            {
                e = new Win32Exception();
            }
            string fileName = Path.GetFileName(path);
            if (aCert == null)
            {
                // Same check as ValidateAssembly, but named by file name and with no caching.
                throw new SecurityException(string.Concat("File ", fileName, " does not appear to be signed with a valid digital certificate"), e);
            }
            ValidateField(fileName, "issuer", verisignName, aCert.Issuer);
            ValidateField(fileName, "subject", principalName, aCert.Subject);
        }

        private static void ValidateField(string filename, string fieldName, Regex expected, string actual)
        {
            Match possibleMatch = expected.Match(actual);
            // 15 characters is the shortest accepted match, "O=DigiCert Inc,".
            if (!possibleMatch.Success || (possibleMatch.Length < 15))
            {
                throw new SecurityException(string.Format(CultureInfo.InvariantCulture, "Cannot validate {0} for assembly: {1}.", fieldName, filename));
            }
        }

        private static partial class WinTrust
        {
            private static class NativeMethods
            {
                [DllImport("wintrust.dll", EntryPoint = "WinVerifyTrust", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true)]
                internal static extern unsafe int WinVerifyTrust([In] void* hwnd, [In] _GUID* pgActionID, [In] _WINTRUST_DATA* pWVTData);
            }
        }
    }
   }
