/*
 * Encrypts and decrypts strings with the Windows data protection API under the current user's
 * credentials. The public Encrypt and Decrypt methods turn text and entropy into UTF-8 bytes and
 * pass them to private byte-array overloads. Each overload copies its inputs into unmanaged
 * DATA_BLOB buffers and calls the native function with user interface forbidden and an empty
 * prompt. It then copies the output blob into a managed array and releases every buffer in a
 * finally block. Decryption needs the same entropy that was used for encryption.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace Bratatra.Framework.Core.Cryptography
{
    /// <summary>
    /// Defines Windows wrapper for the data protection API
    /// </summary>
    public class Crypt32
    {
        #region Fields

        //
        // Summary:
        //     Null Pointer
        private static IntPtr NullPtr = IntPtr.Zero;

        #endregion

        #region Structures

        /// <summary>
        /// Mirrors the native blob layout: a byte count followed by a pointer to the bytes.
        /// Sequential layout keeps this field order, which the native call relies on.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct DATA_BLOB
        {
            public int cbData;
            public IntPtr pbData;
        }

        /// <summary>
        /// CreatePromptStruct sets cbSize to this struct's marshaled size, so the native side can
        /// check which layout it received.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct CRYPTPROTECT_PROMPTSTRUCT
        {
            public int cbSize;
            public int dwPromptFlags;
            public IntPtr hwndApp;
            public string szPrompt;
        }

        #endregion

        #region EXTERNAL METHODS

        [DllImport("Crypt32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern bool CryptProtectData(ref DATA_BLOB pDataIn, String szDataDescr,
        ref DATA_BLOB pOptionalEntropy, IntPtr pvReserved, ref CRYPTPROTECT_PROMPTSTRUCT pPromptStruct,
        int dwFlags, ref DATA_BLOB pDataOut);

        /// <summary>
        /// The description argument is an IntPtr so that IntPtr.Zero can be passed, meaning the
        /// stored description is not returned.
        /// </summary>
        [DllImport("Crypt32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern bool CryptUnprotectData(ref DATA_BLOB pDataIn, IntPtr szDataDescr,
        ref DATA_BLOB pOptionalEntropy, IntPtr pvReserved, ref CRYPTPROTECT_PROMPTSTRUCT pPromptStruct,
        int dwFlags, ref DATA_BLOB pDataOut);

        /// <summary>
        /// Frees the output buffer that the native call allocates. Buffers made with AllocHGlobal
        /// are freed with FreeHGlobal instead.
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern IntPtr LocalFree(IntPtr hMem);

        #endregion

        #region CryptProtectFlags

        [Flags]
        enum CryptProtectFlags
        {
            CRYPTPROTECT_UI_FORBIDDEN = 0x1,
            CRYPTPROTECT_LOCAL_MACHINE = 0x4,
            CRYPTPROTECT_CRED_SYNC = 0x8,
            CRYPTPROTECT_AUDIT = 0x10,
            CRYPTPROTECT_NO_RECOVERY = 0x20,
            CRYPTPROTECT_VERIFY_PROTECTION = 0x40
        }

        #endregion

        #region CryptProtectPromptFlags

        [Flags]
        enum CryptProtectPromptFlags
        {
            CRYPTPROTECT_PROMPT_ON_UNPROTECT = 0x1,
            CRYPTPROTECT_PROMPT_ON_PROTECT = 0x2
        }

        #endregion

        #region UTILITY METHODS

        /// <summary>
        /// A null array becomes an empty one, so the blob is still given a buffer and a zero count.
        /// The caller owns pbData and must free it with FreeHGlobal.
        /// </summary>
        private static void MarshalBytesToBlob(byte[] data, ref DATA_BLOB blob)
        {
            if (data == null)
            {
                data = new byte[0];
            }

            blob.pbData = Marshal.AllocHGlobal(data.Length);
            if (blob.pbData == IntPtr.Zero)
            {
                throw new OutOfMemoryException();
            }
            blob.cbData = data.Length;
            Marshal.Copy(data, 0, blob.pbData, data.Length);
        }

        /// <summary>
        /// Copies cbData bytes out of native memory into a new managed array. The native buffer is
        /// not freed here.
        /// </summary>
        private static byte[] MarshalBlobToBytes(DATA_BLOB blob)
        {
            byte[] data = new byte[blob.cbData];
            Marshal.Copy(blob.pbData, data, 0, blob.cbData);
            return data;
        }

        /// <summary>
        /// No prompt flags, no owner window and no prompt text. Together with
        /// CRYPTPROTECT_UI_FORBIDDEN, no dialog is shown.
        /// </summary>
        private static CRYPTPROTECT_PROMPTSTRUCT CreatePromptStruct()
        {
            CRYPTPROTECT_PROMPTSTRUCT ps = new CRYPTPROTECT_PROMPTSTRUCT();
            ps.cbSize = Marshal.SizeOf(typeof(CRYPTPROTECT_PROMPTSTRUCT));
            ps.dwPromptFlags = 0;
            ps.hwndApp = NullPtr;
            ps.szPrompt = null;
            return ps;
        }

        #endregion

        /// <summary>
        /// Encrypts the specified data using CryptProtectData and the current user account credentials
        /// </summary>
        public static byte[] Encrypt(string data, string entropy, string description)
        {
            // Only entropy is defaulted here. A null data string reaches Encoding.UTF8.GetBytes,
            // which throws ArgumentNullException.
            if (entropy == null)
                entropy = String.Empty;

            return Encrypt(
                Encoding.UTF8.GetBytes(data),
                Encoding.UTF8.GetBytes(entropy),
                description
                );
        }

        private static byte[] Encrypt(byte[] dataToEncrypt, byte[] entropy, string description)
        {
            if (dataToEncrypt == null)
            {
                dataToEncrypt = new byte[0];
            }

            if (entropy == null)
            {
                entropy = new byte[0];
            }

            if (description == null)
            {
                description = string.Empty;
            }

            DATA_BLOB plainTextBlob = new DATA_BLOB();
            DATA_BLOB cipherTextBlob = new DATA_BLOB();
            DATA_BLOB entropyBlob = new DATA_BLOB();
            CRYPTPROTECT_PROMPTSTRUCT prompt = CreatePromptStruct();
            // With UI forbidden, any case that would need user interaction makes the call fail
            // instead.
            int dwFlags = (int)CryptProtectFlags.CRYPTPROTECT_UI_FORBIDDEN;

            try
            {
                MarshalBytesToBlob(dataToEncrypt, ref plainTextBlob);
                MarshalBytesToBlob(entropy, ref entropyBlob);

                bool success = CryptProtectData(ref plainTextBlob, description, ref entropyBlob,
                    IntPtr.Zero, ref prompt, dwFlags, ref cipherTextBlob);
                // SetLastError = true on the import is what lets GetLastWin32Error report the
                // native failure code.
                if (!success)
                {
                    int errCode = Marshal.GetLastWin32Error();
                    throw new Win32Exception(errCode);
                }

                return MarshalBlobToBytes(cipherTextBlob);
            }
            finally
            {
                // All three blobs start with zero pointers. If marshaling fails partway, the
                // buffers never allocated are skipped.
                if (plainTextBlob.pbData != IntPtr.Zero)
                    Marshal.FreeHGlobal(plainTextBlob.pbData);
                if (entropyBlob.pbData != IntPtr.Zero)
                    Marshal.FreeHGlobal(entropyBlob.pbData);
                // The ciphertext buffer was allocated by CryptProtectData, so it is released with
                // LocalFree.
                if (cipherTextBlob.pbData != IntPtr.Zero)
                    LocalFree(cipherTextBlob.pbData);
            }
        }

        /// <summary>
        /// Decrypts the specified data using CryptUnprotectData and the current user account credentials
        /// </summary>
        public static string Decrypt(byte[] data, string entropy)
        {
            if (entropy == null)
                entropy = String.Empty;

            // The plaintext bytes are decoded as UTF-8, the encoding Encrypt used. A null data
            // array becomes an empty blob in MarshalBytesToBlob.
            return Encoding.UTF8.GetString(Decrypt(data, Encoding.UTF8.GetBytes(entropy)));
        }

        private static byte[] Decrypt(byte[] dataToDecrypt, byte[] entropy)
        {
            DATA_BLOB cipherTextBlob = new DATA_BLOB();
            DATA_BLOB plainTextBlob = new DATA_BLOB();
            DATA_BLOB entropyBlob = new DATA_BLOB();
            CRYPTPROTECT_PROMPTSTRUCT prompt = CreatePromptStruct();
            int dwFlags = (int)CryptProtectFlags.CRYPTPROTECT_UI_FORBIDDEN;

            try
            {
                MarshalBytesToBlob(dataToDecrypt, ref cipherTextBlob);
                MarshalBytesToBlob(entropy, ref entropyBlob);

                bool success = CryptUnprotectData(ref cipherTextBlob, IntPtr.Zero, ref entropyBlob,
                    IntPtr.Zero, ref prompt, dwFlags, ref plainTextBlob);
                if (!success)
                {
                    int errCode = Marshal.GetLastWin32Error();
                    throw new Win32Exception(errCode);
                }

                // The managed copy is taken before the finally block frees the native plaintext
                // buffer.
                return MarshalBlobToBytes(plainTextBlob);
            }
            finally
            {
                if (cipherTextBlob.pbData != IntPtr.Zero)
                    Marshal.FreeHGlobal(cipherTextBlob.pbData);
                if (entropyBlob.pbData != IntPtr.Zero)
                    Marshal.FreeHGlobal(entropyBlob.pbData);
                // The native plaintext buffer is released only after its bytes have been copied
                // out.
                if (plainTextBlob.pbData != IntPtr.Zero)
                    LocalFree(plainTextBlob.pbData);
            }
        }
    }
}
