namespace Gallerel.Libraries.ProductKeysCore
{
    using System;
    using System.Collections.Generic;
    using System.Security.Cryptography;
    using System.Text;
    using System.Text.Json;

    public class ProductKeyAES
    {
        public ProductKeyAES()
        {
        }

        /// <summary>
        /// Gets or sets ProductName used to define a specific Gallerel Product.
        /// Can be used in an product enforcement to validate if a ProductKey is valid for a certain product.
        /// </summary>
        public string ProductName { get; set; }

        /// <summary>
        /// Gets or sets CustomerName used to define a ProductKey customer.
        /// Can be used in an product enforcement to validate if a ProductKey is valid for a certain product and customer.
        /// </summary>
        public string CustomerName { get; set; }

        public bool NeverExpires { get; set; }

        public ProductKeyType Type { get; set; }

        public bool IsValid(string productName, string customerName)
        {
            if (string.IsNullOrWhiteSpace(this.ProductName) ||
                string.IsNullOrWhiteSpace(this.CustomerName) ||
                string.IsNullOrWhiteSpace(productName) ||
                string.IsNullOrWhiteSpace(customerName))
            {
                return false;
            }

            if (this.NeverExpires)
            {
                return this.ProductName == productName && this.CustomerName == customerName;
            }

            return this.ProductName == productName &&
                   this.CustomerName == customerName &&
                   DateTime.Now < this.ExpiryDate;
        }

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

            return this.Data[feature] > numberOfExisting;
        }

        /// <summary>
        /// Stores a list of the special product key data
        /// {function, number}
        /// {user, 2}
        /// </summary>
        public Dictionary<string, int> Data { get; set; } = new Dictionary<string, int>();

        public DateTime ExpiryDate { get; set; }

        public string EncryptAES()
        {
            var payload = JsonSerializer.Serialize(this);
            using (var aes = Aes.Create())
            {
                aes.Key = _key;
                aes.IV = _iv;

                var encryptor = aes.CreateEncryptor(aes.Key, aes.IV);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(Encoding.UTF8.GetBytes(payload), 0, payload.Length));
            }
        }

        public static ProductKeyAES DecryptAES(string encryptedProductKey)
        {

            try
            {
                var key = _key;
                var iv = _iv;

                using (var aes = Aes.Create())
                {
                    aes.Key = key;
                    aes.IV = iv;

                    var decryptor = aes.CreateDecryptor(aes.Key, aes.IV);
                    var payloadAsByte = Convert.FromBase64String(encryptedProductKey);
                    var dataAsByte = decryptor.TransformFinalBlock(payloadAsByte, 0, payloadAsByte.Length);

                    var data = JsonSerializer.Deserialize<ProductKeyAES>(dataAsByte);
                    return data ?? new ProductKeyAES();
                }
            }
            catch (Exception)
            {
                return new ProductKeyAES();
            }
        }

        private static readonly byte[] _key = Convert.FromBase64String("<AES_KEY_BASE64>");
        private static readonly byte[] _iv = Convert.FromBase64String("<AES_IV_BASE64>");
    }
}
