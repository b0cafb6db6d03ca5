/* Stand-in for PCLCrypto (not served here): the WinRT-style entry points that the app's Crypto
 * helper calls, handing on to System.Security.Cryptography: AES in CBC mode with PKCS7 padding,
 * HMAC-MD5 and random bytes. */
using System;
using System.Security.Cryptography;

namespace PCLCrypto
{
    public enum SymmetricAlgorithmName
    {
        Aes
    }

    public enum SymmetricAlgorithmMode
    {
        Cbc
    }

    public enum SymmetricAlgorithmPadding
    {
        PKCS7
    }

    public enum MacAlgorithm
    {
        HmacMd5
    }

    public interface ICryptographicKey
    {
    }

    public interface ISymmetricKeyAlgorithmProvider
    {
        int BlockLength { get; }

        ICryptographicKey CreateSymmetricKey(byte[] keyMaterial);
    }

    public interface IMacAlgorithmProvider
    {
        CryptographicHash CreateHash(byte[] keyMaterial);
    }

    public static class WinRTCrypto
    {
        public static SymmetricKeyAlgorithmProviderFactory SymmetricKeyAlgorithmProvider { get; } = new SymmetricKeyAlgorithmProviderFactory();

        public static CryptographicEngine CryptographicEngine { get; } = new CryptographicEngine();

        public static CryptographicBuffer CryptographicBuffer { get; } = new CryptographicBuffer();

        public static MacAlgorithmProviderFactory MacAlgorithmProvider { get; } = new MacAlgorithmProviderFactory();
    }

    public sealed class SymmetricKeyAlgorithmProviderFactory
    {
        public ISymmetricKeyAlgorithmProvider OpenAlgorithm(SymmetricAlgorithmName name, SymmetricAlgorithmMode mode, SymmetricAlgorithmPadding padding)
        {
            if (name != SymmetricAlgorithmName.Aes)
            {
                throw new NotSupportedException($"Symmetric algorithm {name} is not supported");
            }

            if (mode != SymmetricAlgorithmMode.Cbc)
            {
                throw new NotSupportedException($"Symmetric mode {mode} is not supported");
            }

            if (padding != SymmetricAlgorithmPadding.PKCS7)
            {
                throw new NotSupportedException($"Symmetric padding {padding} is not supported");
            }

            return new AesCbcPkcs7Provider();
        }
    }

    public sealed class CryptographicEngine
    {
        public byte[] Encrypt(ICryptographicKey key, byte[] data, byte[] iv)
        {
            var aesKey = AesKey.From(key);
            using (var aes = aesKey.Create())
            {
                return aes.EncryptCbc(data ?? throw new ArgumentNullException(nameof(data)), CheckIv(iv, aes), PaddingMode.PKCS7);
            }
        }

        public byte[] Decrypt(ICryptographicKey key, byte[] data, byte[] iv)
        {
            var aesKey = AesKey.From(key);
            using (var aes = aesKey.Create())
            {
                return aes.DecryptCbc(data ?? throw new ArgumentNullException(nameof(data)), CheckIv(iv, aes), PaddingMode.PKCS7);
            }
        }

        private static byte[] CheckIv(byte[] iv, Aes aes)
        {
            if (iv == null)
            {
                throw new ArgumentNullException(nameof(iv));
            }

            if (iv.Length != aes.BlockSize / 8)
            {
                throw new ArgumentException($"IV must be {aes.BlockSize / 8} bytes long", nameof(iv));
            }

            return iv;
        }
    }

    public sealed class CryptographicBuffer
    {
        public byte[] GenerateRandom(int length)
        {
            if (length < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(length));
            }

            return RandomNumberGenerator.GetBytes(length);
        }
    }

    public sealed class MacAlgorithmProviderFactory
    {
        public IMacAlgorithmProvider OpenAlgorithm(MacAlgorithm algorithm)
        {
            if (algorithm != MacAlgorithm.HmacMd5)
            {
                throw new NotSupportedException($"MAC algorithm {algorithm} is not supported");
            }

            return new HmacProvider(HashAlgorithmName.MD5);
        }
    }

    /// <summary>A keyed hash that data is appended to; GetValueAndReset gives the MAC and starts over.</summary>
    public sealed class CryptographicHash : IDisposable
    {
        private readonly IncrementalHash _hash;

        internal CryptographicHash(HashAlgorithmName algorithm, byte[] key)
        {
            _hash = IncrementalHash.CreateHMAC(algorithm, key);
        }

        public void Append(byte[] data)
        {
            _hash.AppendData(data ?? throw new ArgumentNullException(nameof(data)));
        }

        public byte[] GetValueAndReset()
        {
            return _hash.GetHashAndReset();
        }

        public void Dispose()
        {
            _hash.Dispose();
        }
    }

    internal sealed class AesCbcPkcs7Provider : ISymmetricKeyAlgorithmProvider
    {
        public int BlockLength
        {
            get
            {
                using (var aes = Aes.Create())
                {
                    return aes.BlockSize / 8;
                }
            }
        }

        public ICryptographicKey CreateSymmetricKey(byte[] keyMaterial)
        {
            if (keyMaterial == null)
            {
                throw new ArgumentNullException(nameof(keyMaterial));
            }

            using (var aes = Aes.Create())
            {
                if (!aes.ValidKeySize(keyMaterial.Length * 8))
                {
                    throw new ArgumentException($"{keyMaterial.Length} bytes is not a valid AES key length", nameof(keyMaterial));
                }
            }

            return new AesKey((byte[])keyMaterial.Clone());
        }
    }

    internal sealed class AesKey : ICryptographicKey
    {
        private readonly byte[] _key;

        public AesKey(byte[] key)
        {
            _key = key;
        }

        public static AesKey From(ICryptographicKey key)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }

            return key as AesKey ?? throw new ArgumentException("Key was not made by this AES provider", nameof(key));
        }

        public Aes Create()
        {
            var aes = Aes.Create();
            aes.Key = _key;
            return aes;
        }
    }

    internal sealed class HmacProvider : IMacAlgorithmProvider
    {
        private readonly HashAlgorithmName _algorithm;

        public HmacProvider(HashAlgorithmName algorithm)
        {
            _algorithm = algorithm;
        }

        public CryptographicHash CreateHash(byte[] keyMaterial)
        {
            return new CryptographicHash(_algorithm, keyMaterial ?? throw new ArgumentNullException(nameof(keyMaterial)));
        }
    }
}
