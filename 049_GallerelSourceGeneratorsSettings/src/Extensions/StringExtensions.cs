namespace Gallerel.SourceGenerators.SettingsProtection.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// "AgentSettings" gives "agentSettings", the variable name the generated code uses.
        /// </summary>
        public static string LowerFirstChar(this string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }

            var chars = input.ToCharArray();

            chars[0] = char.ToLower(chars[0]);

            return new string(chars);
        }
    }
}
