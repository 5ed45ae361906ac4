using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace Bratatra.Framework.Core.Cryptography
{
    /// <summary>
	/// Provides symmetric key encryption and decription api.
	/// </summary>
    public static class SymmetricEncryption
    {
        /// <summary>
		///  Default key size in bits.
		/// </summary>
		private const int DefaultKeysize = 256;

        /// <summary>
        /// Encrypts the specified data using AES or Rijndael.
        /// </summary>
        /// <param name="data">The data to encrypt.</param>
        /// <param name="secret">The secret to encrypt the data with.</param>
        /// <param name="salt">The salt.</param>
        /// <param name="initvector">The init vector.</param>
        public static byte[] Encrypt(byte[] data, byte[] secret, byte[] salt, byte[] initvector)
        {
            // Decrypt must use the same secret, salt, hash name and iteration count (3), or it
            // derives a different key.
            PasswordDeriveBytes passderiv = new PasswordDeriveBytes(secret, salt, "SHA-256", 3);

            // Create a symmetric encryptor object.
            Rijndael rijndael = Rijndael.Create();
            rijndael.Mode = CipherMode.CBC;
            rijndael.Padding = PaddingMode.PKCS7;
            // DefaultKeysize / 8 = 256 / 8 = 32 key bytes, i.e. a 256-bit key.
            byte[] keybytes = passderiv.GetBytes(DefaultKeysize / 8);
            // The init vector must have the block size length, 16 bytes for the default 128-bit
            // block, and must be the same one passed to Decrypt.
            ICryptoTransform encryptor = rijndael.CreateEncryptor(keybytes, initvector);

            // Create a MemoryStream that is going to hold data to be encrytped.
            // Create a CryptoStream through which we are going to be pumping our data.
            // return byte array from encrypted stream
            using (MemoryStream memStream = new MemoryStream())
            using (CryptoStream cryptStream = new CryptoStream(memStream, encryptor, CryptoStreamMode.Write))
            {
                cryptStream.Write(data, 0, data.Length);
                // FlushFinalBlock writes the last padded block. Without it, the trailing bytes
                // would be missing from the output.
                cryptStream.FlushFinalBlock();
                // PKCS7 always adds padding, so the output is the next multiple of 16: 20 bytes
                // give 32, and 32 bytes give 48.
                return memStream.ToArray();
            }
        }

        /// <summary>
        /// Decrypts the specified data using AES or Rijndael.
        /// </summary>
        /// <param name="data">The data to decrypt.</param>
        /// <param name="secret">The secret the data was encrypted with.</param>
        /// <param name="salt">The salt.</param>
        /// <param name="initvector">The init vector.</param>
        public static byte[] Decrypt(byte[] data, byte[] secret, byte[] salt, byte[] initvector)
        {
            PasswordDeriveBytes passderiv = new PasswordDeriveBytes(secret, salt, "SHA-256", 3);

            // Create a symmetric decryptor object.
            Rijndael rijndael = Rijndael.Create();
            rijndael.Mode = CipherMode.CBC;
            rijndael.Padding = PaddingMode.PKCS7;
            // Same derivation as Encrypt, so the same secret and salt yield the same 32-byte key.
            byte[] keybytes = passderiv.GetBytes(DefaultKeysize / 8);
            ICryptoTransform decryptor = rijndael.CreateDecryptor(keybytes, initvector);

            // Create a MemoryStream that is going to hold data to be decrypted.
            // Create a CryptoStream through which we are going to be pumping our data.
            // Create a byte array that will hold decrypted data, create and initiate a CryptoStream that will be converting stream back into byte array.
            // out is allocated the length of In for it is certain that out will not
            // be longer than In.
            // return only the bytes actually decrypted
            using (MemoryStream memStream = new MemoryStream(data))
            using (CryptoStream cryptStream = new CryptoStream(memStream, decryptor, CryptoStreamMode.Read))
            {
                // The plaintext is never longer than the ciphertext because decryption only
                // removes padding, so a buffer of data.Length is large enough.
                byte[] tmp = new byte[data.Length];
                // A read may return part of the data, so reading goes on until the stream ends.
                int offset = 0, read;
                while ((read = cryptStream.Read(tmp, offset, data.Length - offset)) > 0)
                    offset += read;
                // Only the bytes actually read are returned; the padding bytes are dropped.
                byte[] outdata = new byte[offset];
                Array.Copy(tmp, outdata, offset);
                return outdata;
            }
        }
    }
}
