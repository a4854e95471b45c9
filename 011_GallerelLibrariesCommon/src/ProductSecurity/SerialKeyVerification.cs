/*
 * Checks a product key made of a base64 hash and a base64 signature separated by a colon.
 * VerifyKey has ProgramRSA verify the signature, decrypts the hash into a dash-separated plain
 * key, and fills a SerialKey step by step. The checks run in a fixed order: blocked names, owner
 * match against TruncateName, product salt, CRC from GetCRC, then type-specific regex and expiry
 * tests. Only a key still valid after all of them gets its options. TruncateName and GetCRC share
 * one scheme: fold a SHA-512 digest into a few bytes, then map each byte onto a 61-character
 * alphabet. KeyIsValid wraps VerifyKey and turns any exception into false.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Models.Generic.ProductSecurity;

namespace Gallerel.Libraries.Common.ProductSecurity;

/// <summary>
/// Used for SerialKey Verification 
/// </summary>
public class SerialKeyVerification
{
    /// <summary>
    /// Seven dash segments. The first holds the type letter at index 3 and the option flag at index
    /// 4. The second holds the PQ product salt, the third the expiry digits, the fourth the
    /// 18-character owner name and the fifth the 4-character CRC. The sixth starts with A, so its
    /// characters 1 and 2 are option data.
    /// </summary>
    private const string regexPattern = "^I[a-zA-Z0-9]{2}[FDTR]{1}[D123]{1}[a-zA-Z]{2}-PQ[0-9]{6}S-(\\d{1,})-([a-zA-Z0-9]{18})-([a-zA-Z0-9]{4})-A[a-zA-Z0-9]{2}3[0-9]-[a-zA-Z0-9]S$";

    /// <summary>
    /// For full keys, the third key segment must equal the decimal text of one of these values
    /// exactly.
    /// </summary>
    private static readonly List<long> importantDates = new List<long>
    {
        11411767877510000, 21632698841670000, 30687732859070000, 26728914421970000
    };

    /// <summary>
    /// Encodes the name as UTF-16, converts those bytes to UTF-8 and decodes them again, so a
    /// well-formed string comes back with the same characters.
    /// </summary>
    public static string CustomerNameInUTF8(string customerName)
    {
        var utf8Encoding = Encoding.UTF8;
        var utf16Encoding = Encoding.Unicode;

        // Convert to UTF8 from UTF16 (original encoding)
        var encodedBytes =
            Encoding.Convert(
                utf16Encoding,
                utf8Encoding,
                utf16Encoding.GetBytes(customerName));

        var chars = new char[utf8Encoding.GetCharCount(encodedBytes, 0, encodedBytes.Length)];
        utf8Encoding.GetChars(encodedBytes, 0, encodedBytes.Length, chars, 0);

        return new string(chars);
    }

    /// <summary>
    ///     Check if key is valid
    /// </summary>
    /// <param name="productId"></param>
    /// <param name="customerName"></param>
    /// <param name="key"></param>
    /// <returns></returns>
    public static bool KeyIsValid(int productId, string customerName, string key)
    {
        // Any exception from VerifyKey is reported as an invalid key, for example malformed
        // base64, too few dash segments, or an expiry that cannot be turned into a date.
        try
        {
            return VerifyKey(productId, customerName, key).IsValid;
        }
        catch
        {
            return false;
        }
    }

    public static SerialKey VerifyKey(int productId, string customerName, string key)
    {
        // Digits start at 1, so the combined alphabet has 52 + 9 = 61 characters, and TruncateName
        // and GetCRC index it with byte % 61.
        var alphabet = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
        var numbers = "123456789";
        var alphabetAndNumber = alphabet + numbers;

        var programRsa = new ProgramRSA();
        // With no colon, First and Last return the same part, so the whole text serves as both
        // hash and signature.
        var parts = key.Split(':');
        var hash = Convert.FromBase64String(parts.First());
        var signature = Convert.FromBase64String(parts.Last());
        // Verify
        if (programRsa.VerifyHash(hash, signature))
        {
            // Decrypt
            key = programRsa.DecryptData(hash);

            var serialKey = new SerialKey(key);

            // Segment indices below follow regexPattern; the segment accesses run before the regex
            // check, so a short key throws here rather than failing the pattern.
            var subKey = key.Split('-');

            // Get it truncated (we only save the truncated form in the key)
            var truncatedName = TruncateName(customerName, alphabetAndNumber);

            // Explicitly blocked false keys
            if (IsTruncatedNameBlocked(truncatedName, (ProductName)productId))
            {
                // Blocked names are rejected before the owner, salt and CRC checks and are
                // reported as an invalid trial key with minimum expiration.
                var serialKeyBlocked = new SerialKey(key)
                {
                    CustomerName = customerName,
                    Type = SerialKeyType.Trial,
                    ExpirationDate = DateTime.MinValue,
                    IsValid = false,
                    Product = (ProductName)productId
                };

                return serialKeyBlocked;
            }

            // Check if we have the same owner
            if (string.Compare(truncatedName, subKey[3]) != 0)
            {
                // Not the same owner - reject the product
                serialKey.IsValid = false;
                return serialKey;
            }

            // Example: productId 12 gives "PQ0012", which must equal the first six characters of
            // the second segment.
            var salt = $"PQ{productId:D4}";
            var productSalt = subKey[1].Substring(0, 6);

            serialKey.CustomerName = customerName;
            

            // Now check if the keys salt matches the product
            if (string.Compare(salt, productSalt) != 0)
            {
                // Uh oh, not the same product - reject the key
                serialKey.IsValid = false;
                return serialKey;
            }

            try
            {
                serialKey.Product = (ProductName)productId;
            }
            catch
            {
                // ignored
            }

            // CRC
            var crc = string.Empty;
            // Rebuilds the key with the CRC segment emptied, so the CRC covers every other
            // segment: segments a,b,c,d,e,f become "a-b-c-d--f".
            for (var i = 0; i < subKey.Length; i++)
                if (i != 4)
                {
                    if (crc.Length == 0)
                        crc = subKey[i];
                    else
                        crc = crc + "-" + subKey[i];
                }
                else
                {
                    crc = crc + "-";
                }

            var vizProductCrc = new StringBuilder().Append(GetCRC(crc, alphabetAndNumber)).ToString();

            // Now check if the CRC is still valid
            var customerProductKeyCrc = subKey[4];
            // A non-zero result means the recomputed four characters differ from the fifth
            // segment.
            if (string.Compare(vizProductCrc, customerProductKeyCrc) != 0)
            {
                // Keys are different, reject
                serialKey.IsValid = false;
                return serialKey;
            }

            // Now check for the type of user
            if (key[3] == 'F')
            {
                // ReSharper disable once PossibleNullReferenceException

                // Explicitly blocked false keys
                if (IsFullkeyTruncatedNameBlocked(truncatedName, (ProductName)productId, vizProductCrc))
                {
                    var serialKeyBlocked = new SerialKey(key)
                    {
                        CustomerName = customerName,
                        Type = SerialKeyType.Trial,
                        ExpirationDate = DateTime.MinValue,
                        IsValid = false,
                        Product = (ProductName)productId
                    };

                    return serialKeyBlocked;
                }

                // A full key becomes valid only if it matches the pattern and its expiry segment
                // is listed; if the pattern fails, this branch leaves IsValid untouched.
                var regex = new Regex(regexPattern);
                if (regex.Match(key).Success)
                {
                    serialKey.Type = SerialKeyType.Full;
                    var expireDate = subKey[2];
                    // Check if the date is either one of our "miss-labeled" dates
                    var valid = false;
                    // Compared as text, so a segment with leading zeros does not match the same
                    // number.
                    foreach (var date in importantDates)
                        if (date.ToString() == expireDate.ToString())
                        {
                            valid = true;
                            break;
                        }

                    serialKey.IsValid = valid;
                }
            }
            else if (key[3] == 'T' || key[3] == 'R' || key[3] == 'D')
            {
                // Trial, rental and developer keys read the third segment as DateTime ticks and
                // stay valid only while those ticks exceed the current UTC ticks.
                var regex = new Regex(regexPattern);
                if (regex.Match(key).Success)
                {
                    if (key[3] == 'T')
                        serialKey.Type = SerialKeyType.Trial;
                    else if (key[3] == 'R')
                        serialKey.Type = SerialKeyType.Rental;
                    else if (key[3] == 'D')
                        serialKey.Type = SerialKeyType.Developer;

                    var expireDate = subKey[2];
                    // A digit string beyond long range makes Parse throw, and ticks past
                    // DateTime.MaxValue make the constructor throw; KeyIsValid reports either as
                    // false.
                    var date = new DateTime(long.Parse(expireDate));
                    serialKey.IsValid = long.Parse(expireDate) > DateTime.UtcNow.Ticks;
                    serialKey.ExpirationDate = date;
                }
            }

            // Now check the options, we skip the API option since we dont want anything changed there
            // ReSharper disable once PossibleNullReferenceException
            if (serialKey.IsValid && key[4] != 'D')
                if (key[4] == '3')
                {
                    // Flag 3 copies option characters from both the first and sixth segments, flag
                    // 1 only from the first, and flag 2 only from the sixth; flag D sets neither.
                    serialKey.Options1 = $"{subKey[0][1]}{subKey[0][2]}";
                    serialKey.Options2 = $"{subKey[5][1]}{subKey[5][2]}";
                }
                else if (key[4] == '1')
                {
                    serialKey.Options1 = $"{subKey[0][1]}{subKey[0][2]}";
                }
                else if (key[4] == '2')
                {
                    serialKey.Options2 = $"{subKey[5][1]}{subKey[5][2]}";
                }

            return serialKey;
        }

        // Reached only when signature verification fails; the returned key is built from an empty
        // string.
        Trace.WriteLine($"Gallerel got an invalid product key for product {productId}, customer '{customerName}'");
        return new SerialKey("");
    }

    /// <summary>
    /// Applies only to full keys after the CRC passes: both the name and the CRC must match listed
    /// values.
    /// </summary>
    private static bool IsFullkeyTruncatedNameBlocked(string truncatedName, ProductName productId, string crc)
    {
        if (productId == ProductName.BTSLogFarm || productId == ProductName.Gallerel)
            if (string.Equals(truncatedName, "yezwufAo7eLiByu5RW"))
                if (string.Equals(crc, "lvRK") || string.Equals(crc, "VPEr"))
                    return true;

        return false;
    }

    private static bool IsTruncatedNameBlocked(string truncatedName, ProductName productId)
    {
        if (productId == ProductName.BTSLogFarm || productId == ProductName.Gallerel)
            if (string.Equals(truncatedName, "3MVkqToOHWaZvNrF4M") ||
                string.Equals(truncatedName, "AofiNg79XUNX5oIAT4"))
                return true;

        return false;
    }

    /// <summary>
    /// Folds a SHA-512 digest into 18 slots. Of its 64 bytes, bytes 5 to 22 seed the slots, then
    /// bytes 23 to 63 and 0 to 4 are XORed in round-robin, byte index i going to slot i % 18.
    /// </summary>
    private static string TruncateName(string customerName, string alphabetAndNumber)
    {
        var sha = new System.Security.Cryptography.SHA512CryptoServiceProvider();
        var hash = sha.ComputeHash(Strings.GetBytes(customerName));
        var name = new byte[18];
        var hashLength = hash.Length;

        for (var i = 0; i < hashLength; i++)
            if (i < 18)
                name[i] = hash[i + 5];
            else
                name[i % 18] = (byte)(name[i % 18] ^ hash[(i + 5) % hashLength]);

        const int oLen = 18;
        var outString = new char[oLen];
        hashLength = alphabetAndNumber.Length;
        // Each slot picks one character by byte % 61; a byte of 200 gives index 17, the letter
        // 'r'.
        for (var j = 0; j < oLen; j++) outString[j] = alphabetAndNumber[name[j % 18] % hashLength];

        return new string(outString);
    }

    /// <summary>
    /// Same fold as TruncateName but over 4 slots starting at byte 0, each byte i being XORed into
    /// slot i % 4, then mapped by byte % 61.
    /// </summary>
    private static char[] GetCRC(string key, string alphabetAndNumber)
    {
        var sha = new System.Security.Cryptography.SHA512CryptoServiceProvider();
        var hash = sha.ComputeHash(Strings.GetBytes(key));
        var name = new byte[4];
        var hashLength = hash.Length;

        for (var i = 0; i < hashLength; i++)
            if (i < 4)
                name[i] = hash[i];
            else
                name[i % 4] = (byte)(name[i % 4] ^ hash[i % hashLength]);

        const int oLen = 4;
        var outString = new char[oLen];
        hashLength = alphabetAndNumber.Length;
        for (var j = 0; j < oLen; j++) outString[j] = alphabetAndNumber[name[j % 4] % hashLength];

        return outString;
    }
}
