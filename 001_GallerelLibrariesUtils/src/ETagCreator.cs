/*
 * Turns objects into HTTP-style entity tags: each overload serializes its input, hashes the bytes
 * with SHA-1 and returns the Base64 digest wrapped in double quotes. ApiCollection goes through
 * Newtonsoft JSON and any other type goes through DataContractSerializer, so a tag changes
 * whenever the serialized form changes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Newtonsoft.Json;

namespace Gallerel.Libraries.Utils
{
    public static class ETagCreator
    {
        public static string CreateETag(ApiCollection apiCollection)
        {
            // Create JSON string from ApiCollection
            var json = JsonConvert.SerializeObject(apiCollection);
            var bytes = Encoding.UTF8.GetBytes(json);

            var sha = new SHA1CryptoServiceProvider();
            string checksum = string.Empty;

            using (sha)
            using (MemoryStream stream = new MemoryStream())
            {
                sha.ComputeHash(bytes);
                // SHA-1 yields 20 bytes, which Base64 renders as 28 characters, so the quoted tag
                // is 30 characters long.
                checksum = Convert.ToBase64String(sha.Hash);
            }

            checksum = "\"" + checksum + "\"";

            return checksum;
        }

        public static string CreateETag<T>(T item)
        {
            // string[] is always registered, and the runtime type and its generic arguments are
            // each added once, so a List<int> item registers List<int> and int.
            var knownTypes = new List<Type>() { typeof(string[]) };
            // A null item leaves object as the serializer's root type.
            var runtimeType = typeof(object);

            if (item != null)
            {
                runtimeType = item.GetType();
                if (!(knownTypes.Contains(runtimeType)))
                {
                    knownTypes.Add(runtimeType);
                }

                if (runtimeType.IsGenericType)
                {
                    var argumentTypes = runtimeType.GetGenericArguments();
                    foreach (var argument in argumentTypes)
                    {
                        if (!(knownTypes.Contains(argument)))
                        {
                            knownTypes.Add(argument);
                        }
                    }
                }
            }

            DataContractSerializer dc = new DataContractSerializer(runtimeType, knownTypes.ToArray());

            var sha = new SHA1CryptoServiceProvider();
            string checksum = string.Empty;

            using (sha)
            using (MemoryStream stream = new MemoryStream())
            {
                dc.WriteObject(stream, item);
                // ToArray returns the whole buffer whatever the stream position, so the entire
                // serialized output is hashed.
                sha.ComputeHash(stream.ToArray());
                checksum = Convert.ToBase64String(sha.Hash);
            }

            checksum = "\"" + checksum + "\"";

            return checksum;
        }
    }
}
