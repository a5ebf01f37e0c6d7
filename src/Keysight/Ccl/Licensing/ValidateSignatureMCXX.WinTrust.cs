/*
 * Asks Windows' WinVerifyTrust to check a file's embedded Authenticode signature with the generic
 * verify action, no user interface and no revocation checks. The GUID and both request structures
 * live on the stack and point at each other and at the pinned path, so the native call must happen
 * while that pinning lasts. The struct declarations mirror the native layouts field for field,
 * because the native side reads them by offset.
 */
using System;

namespace Keysight.Ccl.Licensing
   {
   internal static partial class ValidateSignatureMCXX
      {
        private static partial class WinTrust
        {
            const uint WTD_UI_NONE = 2;
            const uint WTD_REVOKE_NONE = 0;
            const uint WTD_CHOICE_FILE = 1;
            const uint WTD_STATEACTION_IGNORE = 0;

            /// <summary>
            /// Asks Authenticode whether the file's embedded signature is valid.  Returns straight
            /// after WinVerifyTrust, so the caller can still read that call's last Win32 error.
            /// </summary>
            internal static unsafe bool EmbeddedSignatureIsValid(string path)
            {
                // WINTRUST_ACTION_GENERIC_VERIFY_V2, {00AAC56B-CD44-11d0-8CC2-00C04FC295EE}
                _GUID action = new _GUID();
                action.Data1 = 0x00AAC56B;
                action.Data2 = 0xCD44;
                action.Data3 = 0x11D0;
                byte[] data4 = { 0x8C, 0xC2, 0x00, 0xC0, 0x4F, 0xC2, 0x95, 0xEE };
                for (int i = 0; i < data4.Length; i++)
                {
                    action.Data4[i] = data4[i];
                }

                // Pins the string so its characters stay put while WinVerifyTrust reads them; the
                // call and its return stay inside this block because the pointers lose validity
                // after it.
                fixed (char* filePath = path)
                {
                    _WINTRUST_FILE_INFO fileInfo = new _WINTRUST_FILE_INFO();
                    // Each cbStruct must hold its struct's size, which the native side reads
                    // before the rest.
                    fileInfo.cbStruct = (uint)sizeof(_WINTRUST_FILE_INFO);
                    fileInfo.pcwszFilePath = filePath;

                    _WINTRUST_DATA data = new _WINTRUST_DATA();
                    data.cbStruct = (uint)sizeof(_WINTRUST_DATA);
                    data.dwUIChoice = WTD_UI_NONE;
                    data.fdwRevocationChecks = WTD_REVOKE_NONE;
                    data.dwUnionChoice = WTD_CHOICE_FILE;
                    data.pFile = &fileInfo;
                    // With the ignore action no verification state is kept, so there is no handle
                    // to close afterwards.
                    data.dwStateAction = WTD_STATEACTION_IGNORE;

                    return NativeMethods.WinVerifyTrust(null, &action, &data) == 0;
                }
            }
        }

        // Windows' layouts of GUID, WINTRUST_FILE_INFO and WINTRUST_DATA.
        internal unsafe struct _GUID
        {
            public uint Data1;
            public ushort Data2;
            public ushort Data3;
            public fixed byte Data4[8];
        }

        /// <summary>
        /// hFile and pgKnownSubject stay zero, so the file is named only by its path.
        /// </summary>
        internal unsafe struct _WINTRUST_FILE_INFO
        {
            public uint cbStruct;
            public char* pcwszFilePath;
            public void* hFile;
            public _GUID* pgKnownSubject;
        }

        internal unsafe struct _WINTRUST_DATA
        {
            public uint cbStruct;
            public void* pPolicyCallbackData;
            public void* pSIPClientData;
            public uint dwUIChoice;
            public uint fdwRevocationChecks;
            public uint dwUnionChoice;
            // The union of choices; only the file one is used.
            public _WINTRUST_FILE_INFO* pFile;
            public uint dwStateAction;
            public void* hWVTStateData;
            public char* pwszURLReference;
            public uint dwProvFlags;
            public uint dwUIContext;
            public void* pSignatureSettings;
        }
    }
   }
