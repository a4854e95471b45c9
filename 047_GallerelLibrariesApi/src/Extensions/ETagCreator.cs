/*
 * Produces HTTP-style ETag strings. An object is serialized to JSON, its UTF-8 bytes are hashed
 * with SHA-1, and the Base64 digest is wrapped in double quotes. Equal JSON always gives the same
 * tag, so any change to a serialized property changes the tag. The two-argument overload also
 * hashes header names and values, so the same object with different headers gets a different tag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

using Newtonsoft.Json;

namespace Gallerel.Libraries.Api.Extensions
{
    public static class ETagCreator
    {
        /// <summary>
        /// Calculates an ETag value based on the returObject <returns>ETag value</returns>
        /// </summary>
        /// <param name="returObject"></param>
        /// <returns></returns>
        public static string CreateETag(this object returObject)
        {
            // Fetch the stored object
            string objJson = JsonConvert.SerializeObject(returObject);

            byte[] objJsonBytes = Encoding.UTF8.GetBytes(objJson);

            var sha1 = new SHA1CryptoServiceProvider();

            string fEtagBase64String = string.Empty;

            using (sha1)
            using (var memoryStream = new MemoryStream())
            {
                sha1.ComputeHash(objJsonBytes);

                // SHA-1 yields 20 bytes, which gives 28 Base64 characters and a 30-character
                // quoted tag.
                fEtagBase64String = Convert.ToBase64String(sha1.Hash);
            }

            fEtagBase64String = "\"" + fEtagBase64String + "\"";
            
            return fEtagBase64String;
        }

        /// <summary>
        /// Calculates an ETag value based on the returObject and appended Http Headers <returns>ETag value</returns>
        /// </summary>
        /// <param name="returObject"></param>
        /// <returns></returns>
        public static string CreateETag(object returObject, Dictionary<string, string> headers)
        {
            string objJson = JsonConvert.SerializeObject(returObject);

            byte[] objJsonBytes = Encoding.UTF8.GetBytes(objJson);

            // For each header, the key bytes and then the value bytes are appended with no
            // separator, in the dictionary's enumeration order. A null dictionary hashes the JSON
            // alone and gives the same tag as the one-argument overload.
            if (headers != null)
            {
                foreach (var keyValuePair in headers)
                {
                    AppendBytes(ref objJsonBytes, Encoding.UTF8.GetBytes(keyValuePair.Key));
                    AppendBytes(ref objJsonBytes, Encoding.UTF8.GetBytes(keyValuePair.Value));
                }
            }
            
            return CreateEtag(objJsonBytes);
        }

        /// <summary>
        /// Array.Resize replaces the array, so dst must be passed by ref. With a 10-byte dst and a
        /// 3-byte src, dst becomes 13 bytes and src fills indexes 10 to 12.
        /// </summary>
        private static void AppendBytes(ref byte[] dst, byte[] src)
        {
            int index = dst.Length;
            Array.Resize(ref dst, dst.Length + src.Length);
            for (int i = 0; i < src.Length; i++)
            {
                dst[index] = src[i];
                index++;
            }
        }

        /// <summary>
        /// The same hashing and quoting as the extension method, applied to bytes that already
        /// include the headers.
        /// </summary>
        private static string CreateEtag(byte[] objJsonBytes)
        {
            var sha1 = new SHA1CryptoServiceProvider();

            string fEtagBase64String = string.Empty;

            using (sha1)
            using (var memoryStream = new MemoryStream())
            {
                sha1.ComputeHash(objJsonBytes);

                fEtagBase64String = Convert.ToBase64String(sha1.Hash);
            }

            fEtagBase64String = "\"" + fEtagBase64String + "\"";

            return fEtagBase64String;
        }
    }
}
