/*
 * Checks a file's Authenticode signature through WinVerifyTrust, then requires the signing
 * certificate's subject to carry the organization O=IXVEVO. The interop classes mirror the native
 * WINTRUST_FILE_INFO and WINTRUST_DATA layouts. VerifyHPSignature copies the file info into
 * unmanaged memory, points the trust data at it, and frees that memory on every path.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using HP.SupportFramework.Common.Utilities;

namespace HP.SupportFramework.Common.Security
{
    /// <summary>
    /// Authenticode check of a file through wintrust.dll's WinVerifyTrust, plus the check that the signer is the vendor.
    /// </summary>
    public static class WinTrust
    {
        #region Interop
        /// <summary>
        /// Action GUID passed to WinVerifyTrust to select the generic Authenticode verification
        /// policy.
        /// </summary>
        static readonly Guid WINTRUST_ACTION_GENERIC_VERIFY_V2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");
        const uint WTD_UI_NONE = 2;
        const uint WTD_REVOKE_NONE = 0;
        const uint WTD_CHOICE_FILE = 1;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        class WINTRUST_FILE_INFO
        {
            /// <summary>
            /// The native side reads cbStruct as the structure size, so it is computed from the
            /// managed sequential layout.
            /// </summary>
            public uint cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO));
            public string pcwszFilePath;
            public IntPtr hFile = IntPtr.Zero;
            public IntPtr pgKnownSubject = IntPtr.Zero;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        class WINTRUST_DATA
        {
            public uint cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_DATA));
            public IntPtr pPolicyCallbackData = IntPtr.Zero;
            public IntPtr pSIPClientData = IntPtr.Zero;
            /// <summary>
            /// These defaults ask for no UI, no revocation checking and the file member of the
            /// native union, so pFile must point at an unmanaged WINTRUST_FILE_INFO before the
            /// call.
            /// </summary>
            public uint dwUIChoice = WTD_UI_NONE;
            public uint fdwRevocationChecks = WTD_REVOKE_NONE;
            public uint dwUnionChoice = WTD_CHOICE_FILE;
            public IntPtr pFile;
            public uint dwStateAction = 0;
            public IntPtr hWVTStateData = IntPtr.Zero;
            public IntPtr pwszURLReference = IntPtr.Zero;
            public uint dwProvFlags = 0;
            public uint dwUIContext = 0;
        }

        [DllImport("wintrust.dll", ExactSpelling = true, SetLastError = false, CharSet = CharSet.Unicode)]
        static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, WINTRUST_DATA pWVTData);
        #endregion

        /// <summary>
        /// True when the file's Authenticode signature is trusted and its signer is the vendor (O=IXVEVO); false on any failure.
        /// </summary>
        public static bool VerifyHPSignature(string file)
        {
            IntPtr fileInfo = IntPtr.Zero;
            try
            {
                fileInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)));
                // fDeleteOld is false because the block was just allocated and holds nothing to
                // free; the path string copied into unmanaged memory here is released by
                // DestroyStructure in finally.
                Marshal.StructureToPtr(new WINTRUST_FILE_INFO { pcwszFilePath = file }, fileInfo, false);
                int result = WinVerifyTrust(IntPtr.Zero, WINTRUST_ACTION_GENERIC_VERIFY_V2, new WINTRUST_DATA { pFile = fileInfo });
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("WinVerifyTrust(" + file + ") = 0x" + result.ToString("x"));
                // WinVerifyTrust returns 0 only for a trusted signature; any other code, logged
                // above in hex, fails the check before the signer is read.
                if (result != 0)
                {
                    return false;
                }
                X509Certificate signer = X509Certificate.CreateFromSignedFile(file);
                // The pattern needs O=IXVEVO as a whole comma-separated component: "CN=X,
                // O=IXVEVO, C=US" matches, while "OU=IXVEVO" or "O=IXVEVO Ltd" does not.
                return Regex.IsMatch(signer.Subject, @"(^|,)\s*O=IXVEVO\s*(,|$)");
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("VerifyHPSignature exception: " + ex.Message);
            }
            finally
            {
                // fileInfo stays zero if AllocHGlobal threw, so only a block that was actually
                // allocated is destroyed and freed.
                if (fileInfo != IntPtr.Zero)
                {
                    Marshal.DestroyStructure(fileInfo, typeof(WINTRUST_FILE_INFO));
                    Marshal.FreeHGlobal(fileInfo);
                }
            }
            // Reached only after an exception, so any failure counts as an unverified signature.
            return false;
        }
    }
}
