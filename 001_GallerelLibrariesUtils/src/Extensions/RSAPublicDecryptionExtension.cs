/*
 * Applies an RSA key's public exponent and modulus to a block by raw modular exponentiation, trims
 * high-order bytes and returns the rest in big-endian order. GetBig turns the key's big-endian
 * parameters into non-negative BigIntegers, and RemovePadding does the final cut.
 */
using System;
using System.Numerics;
using System.Security.Cryptography;

namespace Gallerel.Libraries.Utils.Extensions
{
    public static class RSAPublicDecryptionExtension
    {
        public static byte[] PublicDecryption(this RSACryptoServiceProvider rsa, byte[] cipherData)
        {
            if (cipherData == null)
                throw new ArgumentNullException(nameof(cipherData));

            // cipherData is read as a little-endian, two's-complement value.
            var bigEncrypted = new BigInteger(cipherData);
            var rsaInfo = rsa.ExportParameters(false);

            var exp = GetBig(rsaInfo.Exponent);
            var mod = GetBig(rsaInfo.Modulus);

            var bigDecrypted = BigInteger.ModPow(bigEncrypted, exp, mod);
            var rawDecrypted = bigDecrypted.ToByteArray();

            // ToByteArray is little-endian, so dropping this last byte and then RemovePadding's
            // last four removes the five highest-order bytes (12 bytes leave 7); fewer than five
            // bytes gives a negative array length, which throws.
            byte[] rawDecryptedKeepLength = new byte[rawDecrypted.Length - 1];
            Array.Copy(rawDecrypted, rawDecryptedKeepLength, rawDecryptedKeepLength.Length);

            byte[] rawDecryptedRemovePad = RemovePadding(rawDecryptedKeepLength);

            Array.Reverse(rawDecryptedRemovePad);
            return rawDecryptedRemovePad;
        }

        static BigInteger GetBig(byte[] data)
        {
            byte[] signedData = (byte[])data.Clone();

            Array.Reverse(signedData);

            // The extra trailing zero byte keeps the value positive when the top bit of the key
            // parameter is set.
            byte[] unsignedData = new byte[signedData.Length + 1];
            Array.Copy(signedData, unsignedData, signedData.Length);

            return new BigInteger(unsignedData);
        }

        static byte[] RemovePadding(byte[] data)
        {
            byte[] rawDecryptedRemovePad = new byte[data.Length - 4];
            Array.Copy(data, rawDecryptedRemovePad, rawDecryptedRemovePad.Length);
            return rawDecryptedRemovePad;
        }
    }
}
