/*
 * Two string helpers: LowerFirstChar lowercases only the first character and returns null or empty
 * input unchanged, while FormatSourceCode parses text as C# and rewrites it with normalized
 * whitespace.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

namespace Gallerel.SourceGenerators.ActionControllerBase.Extensions
{
    public static class StringExtensions
    {
        public static string LowerFirstChar(this string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }

            var chars = input.ToCharArray();

            // Uses the current culture's rules, so "Orders" becomes "orders".
            chars[0] = char.ToLower(chars[0]);

            return new string(chars);
        }

        public static string FormatSourceCode(this string sourceCode)
        { 
            return CSharpSyntaxTree.ParseText(sourceCode)
            .GetRoot()
            .NormalizeWhitespace()
            .ToFullString();
        }
    }
}
