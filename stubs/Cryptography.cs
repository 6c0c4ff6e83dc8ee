// Stand-in for the Windows Runtime's cryptography API (Windows.Security.Cryptography), not
// available off Windows: hashing and Base64 through System.Security.Cryptography.
using System;
using System.Security.Cryptography;
using System.Text;
using Windows.Storage.Streams;

namespace Windows.Security.Cryptography
{
    public enum BinaryStringEncoding { Utf8, Utf16LE, Utf16BE }

    public static class CryptographicBuffer
    {
        public static IBuffer ConvertStringToBinary(string _value, BinaryStringEncoding _encoding)
        {
            Encoding encoding = _encoding == BinaryStringEncoding.Utf8 ? Encoding.UTF8
                : new global::System.Text.UnicodeEncoding(_encoding == BinaryStringEncoding.Utf16BE, false);
            return new Storage.Streams.Buffer(encoding.GetBytes(_value));
        }

        public static string EncodeToBase64String(IBuffer _buffer)
        {
            return Convert.ToBase64String(((Storage.Streams.Buffer)_buffer).Bytes);
        }
    }
}

namespace Windows.Security.Cryptography.Core
{
    public static class HashAlgorithmNames
    {
        public static string Sha1
        {
            get { return "SHA1"; }
        }
    }

    public sealed class HashAlgorithmProvider
    {
        private readonly string m_algorithm;

        private HashAlgorithmProvider(string _algorithm)
        {
            m_algorithm = _algorithm;
        }

        public static HashAlgorithmProvider OpenAlgorithm(string _algorithm)
        {
            // Any name is accepted and nothing is checked until CreateHash, whereas the Windows
            // Runtime rejects an unsupported algorithm name when it is opened.
            return new HashAlgorithmProvider(_algorithm);
        }

        public CryptographicHash CreateHash()
        {
            return new CryptographicHash(IncrementalHash.CreateHash(new HashAlgorithmName(m_algorithm)));
        }
    }

    public sealed class CryptographicHash
    {
        private readonly IncrementalHash m_hash;

        internal CryptographicHash(IncrementalHash _hash)
        {
            m_hash = _hash;
        }

        public void Append(IBuffer _data)
        {
            m_hash.AppendData(((Storage.Streams.Buffer)_data).Bytes);
        }

        public IBuffer GetValueAndReset()
        {
            return new Storage.Streams.Buffer(m_hash.GetHashAndReset());
        }
    }
}
