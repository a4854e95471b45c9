/*
 * Holds a product key's product, customer, type, expiry and feature limits, and checks them
 * against a caller's product and customer. EncryptRSA serializes the key to JSON and returns it as
 * Base64 ciphertext made with RSA-OAEP-SHA256 and the embedded public key. DecryptRSA reverses
 * this with the embedded private key, but reads the JSON into a ProductKeyAES, whose property
 * names match and so receive the values.
 */
namespace Gallerel.Libraries.ProductKeysCore
{
    using System;
    using System.Collections.Generic;
    using System.Security.Cryptography;
    using System.Text;
    using System.Text.Json;

    public class ProductKeyRSA
    {
        public ProductKeyRSA()
        {
        }

        private static string publicKey = "MIICCgKCAgEAsB5aW/rhRBqyRO2KWN8BrWKgqqwLf/gTGXK2eN8KxjvRdP5aL2S2wCwcwKKNZZrl51RIpWztVQHy8N5vQyfr6ADEGmA9kkAcOjI0E5JcUat4evrCku3BioV9rtoD/zrja2fRGZ0uM+YsAENeY9fOXYEKqs0icqPLb2083HXQQsMEC1rxAgxtIYyCpz+Oxww3W63K4zQl4m/vS35kaHPyHrEuVOsHg67KAjXHdY4GErDMuDAUpwUX1sG7/NnjqGCcXOI+lh2vDz2ShX69olVVaTgxuU9qjIcc/Zq9Z2YBJeh3vGrZroKaA2+QyMBWl+J75mQFRExUmr4LVXEU/FwEVGlnHccgD3zQtyPdcckmqqNtnVrWHrYFmBOi1h5opNJrpeXv1wRaGTXssWZ6ec+N0TK70+6toOQ+xSnAhVMctXvRiGDZP1ihUhYdmoCB3Mto4RsrVxUvztgnUGRZfhd9wg9vWz824ZNN39e4EmSws8QdGLgj9yVkaQX/vpOnKP46TVjQWCIV5uXbruEuk8Bt7tjJxPZO52FJtIrjIBcDYVm290mhn9K/moleoE3m0xidvRckp1qFk5m01bXiSonqeCjg343g81OWDJqDhTHnNhmx0eN0IXUyWSjfMR2g817Nuk3GXL6HVncYZiOSSLq1hqnMeBWg8n3EJFIs9ADagcUCAwEAAQ==";

        private static string privateKey = "<RSA_PRIVATE_KEY_BASE64>";

        public string ProductName { get; set; }

        public string CustomerName { get; set; }

        public ProductKeyType Type { get; set; }

        /// <summary>
        /// Names compare case-sensitively with ==. Trial, Rental and Developer also need the local
        /// clock to be before ExpiryDate, so an unset ExpiryDate (DateTime.MinValue) never passes.
        /// Full ignores expiry, and any other Type value fails.
        /// </summary>
        public bool IsValid(string productName, string customerName)
        {
            switch (this.Type)
            {
                case ProductKeyType.Trial:
                case ProductKeyType.Rental:
                case ProductKeyType.Developer:
                    return this.ProductName == productName && this.CustomerName == customerName && DateTime.Now < this.ExpiryDate;
                case ProductKeyType.Full:
                    return this.ProductName == productName && this.CustomerName == customerName;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Stores a list of special product key data
        /// {function, number}
        /// {user, 2}
        /// </summary>
        public Dictionary<string, int> Data { get; set; }

        /// <summary>
        /// Search for the value using a <paramref name="feature"/>
        /// </summary>
        public bool HasAccessTo(string feature)
        {
            return this.Data.ContainsKey(feature);
        }

        /// <summary>
        /// Tells you if you have access to create something.
        /// </summary>
        public bool CanCreate(string feature, int numberOfExisting)
        {
            if (!this.HasAccessTo(feature))
            {
                return false;
            }

            // The stored number is a cap. With {user, 2}, 1 existing gives true and 2 existing
            // gives false.
            return this.Data[feature] > numberOfExisting;
        }

        public DateTime ExpiryDate { get; set; }

        public string EncryptRSA()
        {
            var rsa = RSA.Create();
            rsa.ImportRSAPublicKey(Convert.FromBase64String(publicKey), out _);

            var serializedPayload = JsonSerializer.Serialize(this);
            // One RSA operation can hold only a bounded payload: the modulus size in bytes minus
            // 66 for OAEP-SHA256. A longer JSON string makes Encrypt throw.
            var encryptedPayload = Convert.ToBase64String(rsa.Encrypt(Encoding.UTF8.GetBytes(serializedPayload), RSAEncryptionPadding.OaepSHA256));
            return encryptedPayload;
        }

        public static ProductKeyAES DecryptRSA(string encryptedProductKey)
        {

            var data = Convert.FromBase64String(encryptedProductKey);

            var rsa = RSA.Create();
            // Unlike the AES path, nothing is caught here, so bad Base64 or a failed decrypt
            // throws to the caller.
            rsa.ImportRSAPrivateKey(Convert.FromBase64String(privateKey), out _);

            var dataAsByte = rsa.Decrypt(data, RSAEncryptionPadding.OaepSHA256);
            // Properties absent from this JSON, such as NeverExpires, keep their defaults in the
            // result.
            var product = JsonSerializer.Deserialize<ProductKeyAES>(Encoding.UTF8.GetString(dataAsByte));

            return product ?? new ProductKeyAES();
        }
    }
}
