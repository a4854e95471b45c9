using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Gallerel.Libraries.Utils;

public static class Cryptation
{
    /// <summary>
    ///     Encrypt a string
    /// </summary>
    /// <param name="password">Password to encrypt</param>
    /// <param name="passwordHash">Private key to use in cryptation</param>
    /// <param name="saltKey">Cryptation salt key 1</param>
    /// <param name="VIkey">Cryptation salt key 2</param>
    /// <returns>Base64 encoded string</returns>
    public static string Encrypt(string password, string passwordHash, string saltKey, string VIkey)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(password);
        byte[] key = new Rfc2898DeriveBytes(passwordHash, Encoding.ASCII.GetBytes(saltKey)).GetBytes(256 / 8);
        ICryptoTransform encryptor = new RijndaelManaged { Mode = CipherMode.CBC, Padding = PaddingMode.Zeros }.CreateEncryptor(key, Encoding.ASCII.GetBytes(VIkey));
        byte[] encryptedBytes;

        using (MemoryStream memoryStream = new())
        {
            using (CryptoStream cryptoStream = new(memoryStream, encryptor, CryptoStreamMode.Write))
            {
                cryptoStream.Write(bytes, 0, bytes.Length);
                cryptoStream.FlushFinalBlock();
                encryptedBytes = memoryStream.ToArray();
                cryptoStream.Close();
            }

            memoryStream.Close();
        }

        return Convert.ToBase64String(encryptedBytes);
    }

    /// <summary>
    ///     Decrypt a string
    /// </summary>
    /// <param name="passwordHash">Private key to use in cryptation</param>
    /// <param name="saltKey">Cryptation salt key 1</param>
    /// <param name="VIKey">Cryptation salt key 2</param>
    /// <returns>Plain text.</returns>
    public static string Decrypt(string encryptedPassword, string passwordHash, string saltKey, string VIKey)
    {
        byte[] encryptedBytes = Convert.FromBase64String(encryptedPassword);
        byte[] key = new Rfc2898DeriveBytes(passwordHash, Encoding.ASCII.GetBytes(saltKey)).GetBytes(256 / 8);
        ICryptoTransform decryptor = new RijndaelManaged { Mode = CipherMode.CBC, Padding = PaddingMode.None }.CreateDecryptor(key, Encoding.ASCII.GetBytes(VIKey));

        MemoryStream memoryStream = new(encryptedBytes);
        CryptoStream cryptoStream = new(memoryStream, decryptor, CryptoStreamMode.Read);

        byte[] decryptedBytes = new byte[encryptedBytes.Length];
        int decryptedByteCount = 0;
        int read;
        while ((read = cryptoStream.Read(decryptedBytes, decryptedByteCount, decryptedBytes.Length - decryptedByteCount)) > 0)
        {
            decryptedByteCount += read;
        }
        
        memoryStream.Close();
        cryptoStream.Close();

        return Encoding.UTF8.GetString(decryptedBytes, 0, decryptedByteCount).TrimEnd("\0".ToCharArray());
    }
}
