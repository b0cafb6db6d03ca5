/*
 * Packs and unpacks encrypted Bluetooth messages. A base64 key string is split into a 16-byte AES
 * key and an HMAC key. The payload is encrypted with AES-CBC and PKCS7 padding under a fresh
 * random IV, and the frame is an HMAC-MD5 tag, then a 4-byte Unix timestamp, then the IV, then the
 * ciphertext. EncryptMessage builds that frame, and DecryptMessage checks the tag before it
 * decrypts. Both rebuild the keys and algorithm providers on each call, so calls share no state.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Collections;
using MvvmCross.Platform;
using PCLCrypto;

namespace SetupCompanion.Core.Helpers
{
    public class Crypto
    {
        /// <summary>
        /// Each access opens a new AES-CBC provider with PKCS7 padding, whose block length is 16
        /// bytes.
        /// </summary>
        private static ISymmetricKeyAlgorithmProvider Provider
        {
            get
            {
                return WinRTCrypto.SymmetricKeyAlgorithmProvider.OpenAlgorithm(
                    SymmetricAlgorithmName.Aes, SymmetricAlgorithmMode.Cbc, SymmetricAlgorithmPadding.PKCS7);
            }
        }

        private static byte[] GetIv(ISymmetricKeyAlgorithmProvider provider)
        {
            // One block of random bytes, 16 for AES, drawn anew for each encryption.
            return WinRTCrypto.CryptographicBuffer.GenerateRandom(provider.BlockLength);
        }

        private static ICryptographicKey GetSymmetricKey(byte[] cryptKey, ISymmetricKeyAlgorithmProvider provider)
        {
            if (cryptKey == null)
                throw new ArgumentNullException(nameof(cryptKey));

            // The key length must equal the block length, so only 16-byte keys pass;
            // GetBluetoothKeyData takes at most 16 bytes, so this throws only when the decoded key
            // is shorter than that.
            if (cryptKey.Length != provider.BlockLength)
                throw new ArgumentOutOfRangeException(nameof(cryptKey),
                    $"key should be of size {provider.BlockLength}");

            return provider.CreateSymmetricKey(cryptKey);
        }

        private static Tuple<byte[], byte[]> EncryptAes(byte[] data, byte[] cryptKey)
        {
            var sharedKey = GetSymmetricKey(cryptKey, Provider);
            var iv = GetIv(Provider);
            var encrypted = WinRTCrypto.CryptographicEngine.Encrypt(sharedKey, data, iv);

            // Item1 is the ciphertext and Item2 the IV; both go into the frame, because decryption
            // needs the IV.
            return new Tuple<byte[], byte[]>(encrypted, iv);
        }

        private static byte[] DecryptAes(byte[] data, byte[] cryptKey, byte[] iv)
        {
            var sharedKey = GetSymmetricKey(cryptKey, Provider);

            return WinRTCrypto.CryptographicEngine.Decrypt(sharedKey, data, iv);
        }

        /// <summary>
        /// HMAC-MD5 yields 16 bytes, which matches the 16-byte tag slot at the start of each frame.
        /// </summary>
        private static IMacAlgorithmProvider MacProvider =>
            WinRTCrypto.MacAlgorithmProvider.OpenAlgorithm(MacAlgorithm.HmacMd5);

        private static byte[] Hmac(byte[] data, byte[] hmacKey)
        {
            var hash = MacProvider.CreateHash(hmacKey);
            hash.Append(data);

            return hash.GetValueAndReset();
        }

        /// <summary>
        /// Convert.FromBase64String throws FormatException on invalid base64.
        /// </summary>
        private static Tuple<byte[], byte[]> GetBluetoothKeyData(string key)
        {
            if (string.IsNullOrEmpty(key))
                throw new ArgumentNullException(nameof(key));

            var keyData = Convert.FromBase64String(key);

            // Bytes 0 to 15 of the decoded key become the AES key, and every byte after them
            // becomes the HMAC key.
            var cryptKey = keyData.Take(16).ToArray();
            var hmacKey = keyData.Skip(16).ToArray();

            return new Tuple<byte[], byte[]>(cryptKey, hmacKey);
        }

        private static int UnixTimeNow()
        {
            // Whole seconds since the Unix epoch, truncated to a 32-bit int, so the timestamp
            // fills exactly 4 bytes in the frame.
            return (int) (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
        }

        /// <summary>
        ///     Decrypts a resources bluetooth message using the resources bluetooth key.
        /// </summary>
        /// <returns>The message.</returns>
        /// <param name="message">Message as received from bluetooth characteristic.</param>
        /// <param name="bluetoothKey">Bluetooth key.</param>
        public static byte[] DecryptMessage(byte[] message, string bluetoothKey)
        {
            var (cryptKey, hmacKey) = GetBluetoothKeyData(bluetoothKey);

            // Frame layout: bytes 0 to 15 are the tag, 16 to 19 the timestamp, 20 to 35 the IV,
            // and 36 onward the ciphertext.
            var hash = message.Take(16).ToArray();
            var iv = message.Skip(20).Take(16).ToArray();
            var data = message.Skip(36).ToArray();

            // HMAC = HMAC-MD5(TIME + IV + DATA)
            var hashpart = message.Skip(16).ToArray();

            // AES-CBC ciphertext always comes in whole 16-byte blocks, so any other length is
            // rejected before the HMAC and decryption run.
            if (data.Length % 16 != 0)
                throw new InvalidDataException("Data is not a multiple of 16");

            var computedHash = Hmac(hashpart, hmacKey);

            // StructuralEqualityComparer compares the two arrays element by element; plain Equals
            // would compare references and never match.
            if (!StructuralComparisons.StructuralEqualityComparer.Equals(computedHash, hash))
                throw new InvalidDataException("Hash of message does not match");

            // The timestamp is covered by the tag but is not read separately; Decrypt also removes
            // the PKCS7 padding.
            return DecryptAes(data, cryptKey, iv);
        }

        /// <summary>
        ///     Encrypts the given message using the bluetooth key in accordance with the bluetooth messaging specification.
        /// </summary>
        /// <returns>The message.</returns>
        /// <param name="message">Message.</param>
        /// <param name="bluetoothKey">Bluetooth key.</param>
        public static byte[] EncryptMessage(string message, string bluetoothKey)
        {
            return EncryptMessage(Encoding.UTF8.GetBytes(message), bluetoothKey);
        }

        public static byte[] EncryptMessage(byte[] message, string bluetoothKey)
        {
            var (cryptKey, hmacKey) = GetBluetoothKeyData(bluetoothKey);

            var (encrypted, iv) = EncryptAes(message, cryptKey);

            // BitConverter writes the timestamp in platform byte order. For example, a 50-byte
            // message pads to 64 bytes of ciphertext, giving 4 + 16 + 64 = 84 bytes here.
            var hashpart = BitConverter.GetBytes(UnixTimeNow()).Concat(iv).Concat(encrypted).ToArray();
            var hash = Hmac(hashpart, hmacKey);

            // The tag is prepended, so the 84-byte example becomes a 100-byte frame, in the same
            // layout that DecryptMessage slices.
            return hash.Concat(hashpart).ToArray();
        }

        public static string GetString(byte[] bytes)
        {
            // Decodes the whole array as UTF-8, for example to read back the result of
            // DecryptMessage.
            return Encoding.UTF8.GetString(bytes, 0, bytes.Length);
        }
    }
}
