namespace Gallerel.Libraries.Common.Generic;

using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

/// <summary>
/// Class used when serializing data etc.
/// </summary>
[Serializable]
public sealed class Strings
{
    /// <summary>
    /// Calculates the length of the string after converting the 
    /// argument to a string.
    /// </summary>
    /// <param name="any">Any object whose string representation should 
    /// be found.</param>
    /// <returns>The length of the string representation of "any".</returns>
    public static int Length(object any)
    {
        //handle "Nothing" case before converting to a string
        return any is null ? 0 : Convert.ToString(any).Length;
    }

    /// <summary>
    /// Makes an HTML Link F rom URL.
    /// </summary>
    /// <param name="txt">The Url to convert to a link.</param>
    /// <returns>Returns a text with a HTML embedded</returns>
    public static string MakeHTMLLinkFromUrl(string txt)
    {
        if (string.IsNullOrEmpty(txt))
        {
            return txt;
        }

        var r = new Regex(@"http://([\w+?\.\w+])+([a-zA-Z0-9\~\!\@\#\$\%\^\&amp;\*\(\)_\-\=\+\\\/\?\.\:\;\'\,]*)?", RegexOptions.IgnoreCase);
        txt = r.Replace(txt, match => "<a href='" + match.Value + "'>" + match.Value + "</a>");

        return txt;
    }

    public static string Dec2String(string Value) =>
        Value.IndexOf(",", 0) > -1 ? Value.Replace(",", ".") : Value;

    private Strings()
    {
    }

    /// <summary>
    /// Returns the string representation of an object.
    /// </summary>
    /// <param name="value">An object, string or System.DBNull.</param>
    /// <returns>
    /// <para>If given a null reference, it returns the string "Nothing/null"</para>
    /// <para>If given System.DbNull, it returns the string "System.DBNull.Value"</para>
    /// <para>For all other input, it returns a string representation of the obect via "Convert.ToString"</para>
    /// </returns>
    public static string Value2String(object value)
    {
        if (value is null)
        {
            return "Nothing/null";
        }

        return value == DBNull.Value ? "System.DBNull.Value" : Convert.ToString(value);
    }

    /// <summary>
    /// Removes the password from an OLE Db connection string.
    /// </summary>
    /// <param name="ConnectionString">The String that you wish to be sanitized.</param>
    /// <returns>Returns the ConnectionString WITHOUT the password so that no sensitive data is included.</returns>
    public static string RemovePassword(string ConnectionString)
    {
        //Clean password
        if (ConnectionString != null && ConnectionString.ToLower().IndexOf("password=") > -1)
        {
            var arrCs = ConnectionString.Split(';');
            ConnectionString = "";

            foreach (string entry in arrCs)
            {
                if (entry.ToLower().IndexOf("password=") > -1)
                {
                    ConnectionString += "<PASSWORD=HIDDEN>;";
                }
                else
                {
                    ConnectionString += entry + ";";
                }
            }
        }

        return ConnectionString;
    }

    private static readonly char[] utf8Preamble = Encoding.UTF8.GetString(Encoding.UTF8.GetPreamble()).ToCharArray();

    /// <summary>
    /// Removes UTF-encoded bytes if string begins with it.
    /// </summary>
    /// <param name="str">Source string.</param>
    public static string RemoveBom(string str) => str.TrimStart(utf8Preamble);

    /// <summary>
    /// Determines whether the specified string is consists only digits.
    /// If the string begins with a minus sign (-) then the string will also match and return true!
    /// A plus sign (or any other "+"-like characters) are not valid and therefore not accepted, and if the number "+123" will not match.
    /// </summary>
    /// <param name="subject">String to check.</param>
    /// <returns>
    /// 	<c>true</c> if the specified subject is numeric; otherwise, <c>false</c>.
    /// </returns>
    public static bool IsNumeric(string subject) =>
        subject is null || subject.Trim().Length == 0
            ? false
            : subject.Length == 1 && subject == "-"
                ? false
                : Regex.IsMatch(subject, "^-?[0-9]*$") || IsDecimal(subject);

    /// <summary>
    /// Determines whether the specified character is consists only of digits.
    /// </summary>
    /// <param name="subject">Char to check.</param>
    /// <returns>
    /// 	<c>true</c> if the specified subject is numeric; otherwise, <c>false</c>.
    /// </returns>
    public static bool IsNumeric(char subject) => IsNumeric(subject.ToString());

    /// <summary>
    /// Determines whether the specified emailaddress is valid. NOTE: This method doesn't actually test for validity, it checks only
    /// that emailAddress matches a regex for email addresses.
    /// </summary>
    /// <param name="emailAddress">Emailaddress to check.</param>
    /// <returns>
    /// 	<c>true</c> if the specified emailAddress is valid; otherwise, <c>false</c>.
    /// </returns>
    public static bool IsValidEmailAddress(string emailAddress)
    {
        if (string.IsNullOrEmpty(emailAddress) || emailAddress.Trim().Length == 0)
        {
            return false;
        }

        return new Regex(@"^\w+([-+.]\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*$").IsMatch(emailAddress);
    }

    /// <summary>
    /// Determines whether the specified string is decimal.
    /// </summary>
    /// <param name="subject">String subject.</param>
    /// <returns>True or false.</returns>
    public static bool IsDecimal(string subject)
    {
        subject = subject.Replace(",", ".");
        return Regex.IsMatch(subject, @"^-?([0-9]+\.?[0-9]*|\.[0-9]+)$");
    }

    /// <summary>
    /// Prepares a _format_string_ that right-aligns the resulting string. Use with String.Format to create filled variables.
    /// </summary>
    /// <param name="c">The character to use for filling the string.</param>
    /// <param name="len">The total required length.</param>
    /// <returns>A string containing _format_string_ info.</returns>
    public static string SpaceWith(char c, int len)
    {
        var sb = new StringBuilder(len);
        sb.Insert(0, c.ToString(), len);
        return "{0:" + sb.ToString() + "}";
    }

    /// <summary>
    /// Makes sure that a null value isn't returned, instead an empty string.
    /// </summary>
    /// <param name="dr">The DataRow from which to get the data.</param>
    /// <param name="Column">The column of that row.</param>
    /// <returns>A string, even if NULL is in the database.</returns>
    public static string ConcatWithNull(DataRow dr, string Column) =>
        dr[Column] == DBNull.Value ? string.Empty : dr[Column].ToString();

    /// <summary>
    /// Compares the two strings, ignoring case.
    /// </summary>
    /// <param name="firstString">The first string.</param>
    /// <param name="secondString">The second string.</param>
    /// <returns> Return TRUE if the strigns equals each other, and FALSE if they differ.</returns>
    public static bool Compare(string firstString, string secondString) =>
        Compare(firstString, secondString, true);

    /// <summary>
    /// Compares the two strings.
    /// </summary>
    /// <param name="firstString">The first string.</param>
    /// <param name="secondString">The second string.</param>
    /// <param name="ignoreCase">set to true, to ignore the case.</param>
    /// <returns>
    /// 	<c>true</c> if the strings are equal; otherwise, <c>false</c>.
    /// </returns>
    public static bool Compare(string firstString, string secondString, bool ignoreCase) =>
        string.Compare(firstString, secondString, ignoreCase, CultureInfo.CurrentCulture) == 0;

    /// <summary>
    /// Makes sure that embedded Single Quotes will go through SQL.
    /// </summary>
    /// <param name="value">Gallerel message to make SQL-frienldy.</param>
    /// <returns>Return the value with doubled single quotes if needed.</returns>
    public static string EmbedSingleQuotes(string value)
    {
        if (value is null)
        {
            return null;
        }

        return value.IndexOf("'") > -1 ? value.Replace("'", "''") : value;
    }

    /// <summary>
    /// Finds "PASSWORD" or "PWD" in a string and replaces the parameter value with "<The Password>".
    /// </summary>
    /// <param name="connectionString">The connection string you wish to be sanitized.</param>
    /// <returns>Returns the sanitized connection string.</returns>
    public static string HidePasswordInConnectionString(string connectionString)
    {
        if (connectionString is null)
        {
            return null;
        }

        var cs = connectionString;

        //Clean password
        if (cs.Length > 1)
        {
            var UpperCaseCs = cs.ToUpper();

            var startPos = UpperCaseCs.IndexOf("PWD=");

            if (startPos == -1)
            {
                startPos = UpperCaseCs.IndexOf("PASSWORD=");
            }

            if (startPos > -1)
            {
                var endPos = cs.IndexOf(";", startPos);

                if (endPos == -1)
                {
                    //End of line and no more ";" 
                    return cs.Substring(0, startPos) + "<The Password>";
                }
                else
                {
                    //More after password? Then add it.
                    return cs.Substring(0, startPos) + "<The Password>" + cs.Substring(endPos);
                }
            }
        }

        return cs;
    }

    /// <summary>
    /// Determines whether the specified value is date.
    /// </summary>
    /// <param name="value">The value.</param>
    /// <returns>
    /// <c>true</c> if the specified value is date; otherwise, <c>false</c>.
    /// </returns>
    public static bool IsDate(string value) => DateTime.TryParse(value, out DateTime date);

    /// <summary>
    /// PAD the String
    /// Fills a string with "padchar" characters.
    /// </summary>
    /// <param name="theString">The string to pad.</param>
    /// <param name="length">Total size of the padded string.</param>
    /// <param name="padchar">The padding character (often a blank).</param>
    /// <param name="pad2Left">if true, pad to the left, otherwise pad to the right.</param>
    /// <returns>A string that is at least 'length' size.</returns>
    public static string SpacedString(string theString, int length, char padchar, bool pad2Left) =>
        theString != null && theString.Length > 0
            ? pad2Left
                ? theString.PadLeft(length, padchar).Substring(0, length)
                : theString.PadRight(length, padchar).Substring(0, length)
            : new string(' ', length);

    /// <summary>
    /// Counts the occurrences of a string in a set of strings.
    /// </summary>
    /// <param name="source">Set of strings to count in.</param>
    /// <param name="search">String to count occurences of.</param>
    /// <param name="ignoreCase">If case-sensitive search or not.</param>
    /// <returns>Number of occurences, zero if none.</returns>
    public static int CountOccurrences(string[] source, string search, bool ignoreCase)
    {
        var result = 0;

        for (var i = 0; i < source.Length; i++)
        {
            result += CountOccurrences(source[i], search, ignoreCase);
        }

        return result;
    }

    /// <summary>
    /// Counts the occurrences of a set of strings in another string.
    /// </summary>
    /// <param name="source">String to count in.</param>
    /// <param name="search">Set of strings to count occurences of.</param>
    /// <param name="ignoreCase">If case-sensitive search or not.</param>
    /// <returns>Number of occurences, zero if none.</returns>
    public static int CountOccurrences(string source, string[] search, bool ignoreCase)
    {
        var result = 0;

        for (var i = 0; i < search.Length; i++)
        {
            result += CountOccurrences(source, search[i], ignoreCase);
        }

        return result;
    }

    /// <summary>
    /// Counts the occurrences of a string in another string.
    /// </summary>
    /// <param name="source">String to count in.</param>
    /// <param name="search">String to count occurences of.</param>
    /// <param name="ignoreCase">If case-sensitive search or not.</param>
    /// <returns>Number of occurences, zero if none.</returns>
    public static int CountOccurrences(string source, string search, bool ignoreCase)
    {
        RegexOptions regOptions;

        if (ignoreCase)
        {
            regOptions = RegexOptions.IgnoreCase;
        }
        else
        {
            regOptions = RegexOptions.None;
        }

        var matches = Regex.Matches(source, Regex.Escape(search), regOptions);

        return matches.Count;
    }

    /// <summary>
    /// Tests if open and close characters within a string are balanced.
    /// </summary>
    /// <param name="leftChar">The open character.</param>
    /// <param name="rightChar">The close character.</param>
    /// <param name="daString">The string to be tested.</param>
    /// <param name="errorAt">Returns the index [first occurrence = 1] of first unbalanced character or -1 if balanced.</param>
    /// <returns>True if balanced or false if not.</returns>
    public static bool IsBalancedString(char leftChar, char rightChar, string daString, out int errorAt)
    {
        errorAt = -1;

        if (string.IsNullOrEmpty(daString))
        {
            return true;
        }

        //use a stack for best performance - stack is ideal for matching string tests
        var stack = new Stack<int>(daString.Length);

        for (int i = 0; i < daString.Length; i++)
        {
            char character = daString[i];

            // let's see if we need to push left character
            if (character == leftChar)
            {
                stack.Push(i);
            }
            else if (character == rightChar)// let's see if we need to pop for a right character
            {
                if (stack.Count == 0)
                {
                    errorAt = i + 1;
                    return false;//unbalanced!
                }
                else
                {
                    stack.Pop();
                }
            }
        }

        if (stack.Count > 0)//we've has unrequited left characters!
        {
            errorAt = stack.Peek() + 1;
            return false;
        }

        return true;
    }

    /// <summary>
    /// Counts the occurrences of a string in another string.
    /// </summary>
    /// <param name="source">String to count in.</param>
    /// <param name="startIndex">Index in source from where to start counting.</param>
    /// <param name="search">String to count occurences of.</param>
    /// <param name="ignoreCase">If case-sensitive search or not.</param>
    /// <returns>Number of occurences, zero if none.</returns>
    public static int CountOccurrences(string source, int startIndex, string search, bool ignoreCase) =>
        CountOccurrences(source.Substring(startIndex), search, ignoreCase);

    /// <summary>
    /// Reverse a string.
    /// </summary>
    /// <param name="source">Source string.</param>
    /// <returns>Reversed string.</returns>
    public static string ReverseString(string source)
    {
        char[] strChar = source.ToCharArray();
        Array.Reverse(strChar);
        return new string(strChar);
    }

    /// <summary>
    /// Determines whether a string consists only of lowercase characters.
    /// </summary>
    /// <param name="source">Source string.</param>
    /// <returns>True if lowercase.</returns>
    public static bool IsStringLowerCase(string source)
    {
        string myStr = source;

        for (int i = 0; i < myStr.Length; i++)
        {
            if (!char.IsLower(myStr[i]))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Determines whether a string consists only of uppercase characters.
    /// </summary>
    /// <param name="source">Source string.</param>
    /// <returns>True if uppercase.</returns>
    public static bool IsStringUpperCase(string source)
    {
        string myStr = source;

        for (int i = 0; i < myStr.Length; i++)
        {
            if (!char.IsUpper(myStr[i]))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Removes all instances of a character in a string.
    /// </summary>
    /// <param name="msg">Source string.</param>
    /// <param name="unwantedChar">The target Character.</param>
    /// <returns>String without target character.</returns>
    public static string RemoveAllInstancesOfCharFromString(string msg, char unwantedChar)
    {
        string sourceMsg = msg;

        try
        {
            int unwantedCharPosition = sourceMsg.IndexOf(unwantedChar);

            while (unwantedCharPosition > -1)
            {
                sourceMsg = sourceMsg.Remove(unwantedCharPosition, 1);
                unwantedCharPosition = sourceMsg.IndexOf(unwantedChar);
            }

            return sourceMsg;
        }
        catch
        {
            return sourceMsg;
        }
    }

    /// <summary>
    /// Returns an md5 checksum based on the provided source string
    /// </summary>
    /// <param name="StringToEncrypt">Thest string for which to create md5</param>
    /// <returns>The MD5</returns>
    public static string GetMd5Sum(string StringToEncrypt)
    {
        var UE = new UnicodeEncoding();
        byte[] HashValue, MessageBytes = UE.GetBytes(StringToEncrypt);
        var md5 = new MD5CryptoServiceProvider();
        var sb = new StringBuilder();
        HashValue = md5.ComputeHash(MessageBytes);

        for (int x = 0; x < HashValue.Length; x++)
        {
            sb.Append(HashValue[x].ToString("X2"));
        }

        return sb.ToString();
    }

    public static string GetPart(string partName, string source, char delimiter, bool caseSensitive)
    {
        string returnValue = "";

        if (partName == null)
        {
            throw new ArgumentNullException(nameof(partName));
        }

        if (!caseSensitive)
        {
            partName = partName.ToLower();
        }

        var comparison = caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;

        // Split source string
        string[] sourceSplitted = source.Split(delimiter);

        for (int i = 0; i <= sourceSplitted.GetUpperBound(0); i++)
        {
            string[] nameValue = sourceSplitted[i].Split(new[] { '=' }, 2);

            // Is on desired value?
            if (nameValue.Length > 1 && string.Equals(nameValue[0].Trim(), partName.Trim(), comparison))
            {
                returnValue = nameValue[1];
                break;
            }
        }

        return returnValue;
    }

    /// <summary>
    /// Gets the host name from URI.
    /// </summary>
    /// <param name="uri">The URI.</param>
    /// <returns></returns>
    public static string GetHostFromUri(string uri)
    {
        var destinationUri = new Uri(uri);
        return destinationUri.Host;
    }

    /// <summary>
    /// Adds the ending slash if not exists uri.
    /// </summary>
    /// <param name="uri">The URI.</param>
    /// <returns></returns>
    public static string AddEndingSlashIfNotExistsUri(string uri)
    {
        if (uri.EndsWith("/"))
        {
            return uri;
        }

        return uri + "/";
    }

    /// <summary>
    /// Return a Byte array based on a string.
    /// </summary>
    /// <param name="str">The string to create Byte Array from.</param>
    /// <returns>A Byte array.</returns>
    public static byte[] GetBytes(string str)
    {
        byte[] bytes = new byte[str.Length * sizeof(char)];
        System.Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
        return bytes;
    }

    /// <summary>
    /// Return a string based on a byte array.
    /// </summary>
    /// <param name="bytes">The byte array.</param>
    /// <returns></returns>
    public static string GetString(byte[] bytes)
    {
        char[] chars = new char[bytes.Length / sizeof(char)];
        System.Buffer.BlockCopy(bytes, 0, chars, 0, bytes.Length);
        return new string(chars);
    }

    /// <summary>
    /// Returns a hex strings from a byte array.
    /// </summary>
    /// <param name="bytes">The byte array.</param>
    /// <returns>A hexString.</returns>
    public static string ByteArrayToHexString(byte[] bytes)
    {
        var hexString = new StringBuilder(bytes.Length * 2);
        string hexValues = "0123456789ABCDEF";

        foreach (var b in bytes)
        {
            hexString.Append(hexValues[b >> (1 * 4)]);
            hexString.Append(hexValues[b & 0x0F]);
        }

        return hexString.ToString();
    }

    /// <summary>
    /// Return a byte array from a hex string.
    /// </summary>
    /// <param name="hex">A hexstring.</param>
    /// <returns>A byte array.</returns>
    public static byte[] HexStringToByteArray(string hex)
    {
        byte[] bytes = new byte[hex.Length / 2];
        int[] hexValue = new int[] { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x0A, 0x0B, 0x0C, 0x0D, 0x0E, 0x0F };

        int j = 0;

        for (int x = 0; x < hex.Length;)
        {
            byte by = (byte)((hexValue[Char.ToUpper(hex[x + 0]) - '0'] << 4) | (hexValue[Char.ToUpper(hex[x + 1]) - '0']));
            bytes[j] = by;
            x = x + 2;
            ++j;
        }

        return bytes;
    }

    /// <summary>
    /// Generates a stream from string.
    /// </summary>
    /// <param name="str">The STR.</param>
    /// <returns></returns>
    public static MemoryStream GenerateStreamFromString(string str)
    {
        if (!string.IsNullOrEmpty(str))
        {
            var stream = new MemoryStream();
            var writer = new StreamWriter(stream);
            writer.Write(str);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }
        else
        {
            return null;
        }
    }
}
