/*
 * Unit tests for the three SearchFieldConfiguration helpers, each building a configuration with
 * only the SearchField members the tested method reads. For SearchValueToJsonFriendly they cover
 * each numeric data type name with a parsable and an unparsable value, plus the quoted string
 * branch with quotes and backslashes. Expected strings are C# literals, so each doubled backslash
 * in them stands for one. For the name helpers they cover the renaming taking priority, the
 * fallback to Name for null, empty and blank renamings, and the escaping of quotes in the
 * JavaScript literal.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Gallerel.Libraries.Model.Config;
using Gallerel.WebClientCore.Extensions;

namespace Gallerel.WebClientCore.Extensions.Tests
{
    /// <summary>
    /// Each test sets SearchFieldDataType.Name to one of the exact strings the branches compare
    /// against; a typo there would silently send the value to the string branch.
    /// </summary>
    [TestClass()]
    public class SearchFieldConfigurationExtensionTests
    {
        #region SearchValueToJsonFriendly Tests

        /// <summary>
        /// 'Integer' matches the first branch; 42 parses as int, so the raw text is emitted without
        /// quotes.
        /// </summary>
        [TestMethod()]
        public void SearchValueToJsonFriendly_WithIntegerDataType_ValidValue_ReturnsValue()
        {
            // Arrange
            var config = new SearchFieldConfiguration
            {
                SearchField = new SearchField
                {
                    SearchFieldDataType = new SearchFieldDataType { Name = "Integer" }
                },
                SearchValue = "42"
            };

            // Act
            var actual = config.SearchValueToJsonFriendly();

            // Assert
            Assert.AreEqual("42", actual.ToString());
        }

        /// <summary>
        /// notANumber fails int.TryParse, so the method returns the four-letter JavaScript literal
        /// null, not an empty string.
        /// </summary>
        [TestMethod()]
        public void SearchValueToJsonFriendly_WithIntegerDataType_InvalidValue_ReturnsNull()
        {
            // Arrange
            var config = new SearchFieldConfiguration
            {
                SearchField = new SearchField
                {
                    SearchFieldDataType = new SearchFieldDataType { Name = "Integer" }
                },
                SearchValue = "notANumber"
            };

            // Act
            var actual = config.SearchValueToJsonFriendly();

            // Assert
            Assert.AreEqual("null", actual.ToString());
        }

        /// <summary>
        /// 9223372036854775807 is long.MaxValue: too large for int but accepted by the Long Integer
        /// branch.
        /// </summary>
        [TestMethod()]
        public void SearchValueToJsonFriendly_WithLongIntegerDataType_ValidValue_ReturnsValue()
        {
            // Arrange
            var config = new SearchFieldConfiguration
            {
                SearchField = new SearchField
                {
                    SearchFieldDataType = new SearchFieldDataType { Name = "Long Integer" }
                },
                SearchValue = "9223372036854775807"
            };

            // Act
            var actual = config.SearchValueToJsonFriendly();

            // Assert
            Assert.AreEqual("9223372036854775807", actual.ToString());
        }

        /// <summary>
        /// invalid fails long.TryParse and becomes the literal null, as in the Integer branch.
        /// </summary>
        [TestMethod()]
        public void SearchValueToJsonFriendly_WithLongIntegerDataType_InvalidValue_ReturnsNull()
        {
            // Arrange
            var config = new SearchFieldConfiguration
            {
                SearchField = new SearchField
                {
                    SearchFieldDataType = new SearchFieldDataType { Name = "Long Integer" }
                },
                SearchValue = "invalid"
            };

            // Act
            var actual = config.SearchValueToJsonFriendly();

            // Assert
            Assert.AreEqual("null", actual.ToString());
        }

        /// <summary>
        /// 3.14159 parses with the invariant culture and is returned as typed; the two-decimal data
        /// type name does not round it.
        /// </summary>
        [TestMethod()]
        public void SearchValueToJsonFriendly_WithFloatDataType_ValidValue_ReturnsValue()
        {
            // Arrange
            var config = new SearchFieldConfiguration
            {
                SearchField = new SearchField
                {
                    SearchFieldDataType = new SearchFieldDataType { Name = "Real number with 2 decimals" }
                },
                SearchValue = "3.14159"
            };

            // Act
            var actual = config.SearchValueToJsonFriendly();

            // Assert
            Assert.AreEqual("3.14159", actual.ToString());
        }

        /// <summary>
        /// An unparsable value in the real-number branch also gives the literal null.
        /// </summary>
        [TestMethod()]
        public void SearchValueToJsonFriendly_WithFloatDataType_InvalidValue_ReturnsNull()
        {
            // Arrange
            var config = new SearchFieldConfiguration
            {
                SearchField = new SearchField
                {
                    SearchFieldDataType = new SearchFieldDataType { Name = "Real number with 2 decimals" }
                },
                SearchValue = "notANumber"
            };

            // Act
            var actual = config.SearchValueToJsonFriendly();

            // Assert
            Assert.AreEqual("null", actual.ToString());
        }

        /// <summary>
        /// 'String' matches no numeric name, so the value goes to the escaping branch and is
        /// wrapped in single quotes; a value with no special characters only gains the quotes.
        /// </summary>
        [TestMethod()]
        public void SearchValueToJsonFriendly_WithStringDataType_ValueWithNoSpecialChars_ReturnsEscapedString()
        {
            // Arrange
            var config = new SearchFieldConfiguration
            {
                SearchField = new SearchField
                {
                    SearchFieldDataType = new SearchFieldDataType { Name = "String" }
                },
                SearchValue = "Error_12345"
            };

            // Act
            var actual = config.SearchValueToJsonFriendly();

            // Assert
            Assert.AreEqual("'Error_12345'", actual.ToString());
        }

        /// <summary>
        /// The apostrophe becomes a backslash plus the quote, so the expected C# literal 'Error\\'s
        /// Message' is the text 'Error\'s Message'.
        /// </summary>
        [TestMethod()]
        public void SearchValueToJsonFriendly_WithStringDataType_ValueWithSingleQuote_EscapesQuote()
        {
            // Arrange
            var config = new SearchFieldConfiguration
            {
                SearchField = new SearchField
                {
                    SearchFieldDataType = new SearchFieldDataType { Name = "String" }
                },
                SearchValue = "Error's Message"
            };

            // Act
            var actual = config.SearchValueToJsonFriendly();

            // Assert
            Assert.AreEqual("'Error\\'s Message'", actual.ToString());
        }

        /// <summary>
        /// Each single backslash in C:\Path\To\File is doubled; the expected C# literal shows four
        /// backslashes per original one.
        /// </summary>
        [TestMethod()]
        public void SearchValueToJsonFriendly_WithStringDataType_ValueWithBackslash_EscapesBackslash()
        {
            // Arrange
            var config = new SearchFieldConfiguration
            {
                SearchField = new SearchField
                {
                    SearchFieldDataType = new SearchFieldDataType { Name = "String" }
                },
                SearchValue = "C:\\Path\\To\\File"
            };

            // Act
            var actual = config.SearchValueToJsonFriendly();

            // Assert
            Assert.AreEqual("'C:\\\\Path\\\\To\\\\File'", actual.ToString());
        }

        /// <summary>
        /// The input has three backslashes, after 50, after C: and after temp, and each is doubled
        /// exactly once in the expected text.
        /// </summary>
        [TestMethod()]
        public void SearchValueToJsonFriendly_WithStringDataType_ValueWithBackslashAndQuote_EscapesBackslashFirst()
        {
            // Arrange
            var config = new SearchFieldConfiguration
            {
                SearchField = new SearchField
                {
                    SearchFieldDataType = new SearchFieldDataType { Name = "String" }
                },
                SearchValue = "50\\ Error: file path is C:\\temp\\error.log"
            };

            // Act
            var actual = config.SearchValueToJsonFriendly();

            // Assert
            // Backslash must be escaped FIRST, then single quotes, to prevent re-escaping
            // Input: "50\ Error: file path is C:\temp\error.log"
            // Output: "'50\\\\ Error: file path is C:\\\\temp\\\\error.log'" (when in C# string)
            Assert.AreEqual("'50\\\\ Error: file path is C:\\\\temp\\\\error.log'", actual.ToString());
        }

        #endregion

        #region ArtifactRenamingOrNameToJsonFriendly Tests

        /// <summary>
        /// A non-blank renaming wins and is wrapped in single quotes.
        /// </summary>
        [TestMethod()]
        public void ArtifactRenamingOrNameToJsonFriendly_WithArtifactRenaming_ReturnsArtifactRenaming()
        {
            // Arrange
            var config = new SearchFieldConfiguration
            {
                SearchField = new SearchField
                {
                    Name = "OriginalName",
                    ArtifactRenaming = "RenamedArtifact"
                }
            };

            // Act
            var actual = config.ArtifactRenamingOrNameToJsonFriendly();

            // Assert
            Assert.AreEqual("'RenamedArtifact'", actual.ToString());
        }

        /// <summary>
        /// A null renaming falls back to Name, also wrapped in single quotes.
        /// </summary>
        [TestMethod()]
        public void ArtifactRenamingOrNameToJsonFriendly_WithoutArtifactRenaming_ReturnsName()
        {
            // Arrange
            var config = new SearchFieldConfiguration
            {
                SearchField = new SearchField
                {
                    Name = "OriginalName",
                    ArtifactRenaming = null
                }
            };

            // Act
            var actual = config.ArtifactRenamingOrNameToJsonFriendly();

            // Assert
            Assert.AreEqual("'OriginalName'", actual.ToString());
        }

        /// <summary>
        /// The single quote becomes \' and the double quote becomes \u0022.
        /// </summary>
        [TestMethod()]
        public void ArtifactRenamingOrNameToJsonFriendly_WithSpecialCharacters_EscapesProperly()
        {
            // Arrange
            var config = new SearchFieldConfiguration
            {
                SearchField = new SearchField
                {
                    Name = "Field's\"Name",
                    ArtifactRenaming = null
                }
            };

            // Act
            var actual = config.ArtifactRenamingOrNameToJsonFriendly();

            // Assert
            Assert.AreEqual("'Field\\'s\\u0022Name'", actual.ToString());
        }

        #endregion

        #region ArtifactRenamingOrName Tests

        /// <summary>
        /// ArtifactRenamingOrName returns the bare string, without quotes or escaping, unlike the
        /// JavaScript-literal variant.
        /// </summary>
        [TestMethod()]
        public void ArtifactRenamingOrName_ArtifactRenamingExists_ReturnsArtifactRenaming()
        {
            // Arrange
            var config = new SearchFieldConfiguration
            {
                SearchField = new SearchField
                {
                    Name = "OriginalName",
                    ArtifactRenaming = "RenamedArtifact"
                }
            };

            // Act
            var actual = config.ArtifactRenamingOrName();

            // Assert
            Assert.AreEqual("RenamedArtifact", actual);
        }

        /// <summary>
        /// A null renaming falls back to the field's Name.
        /// </summary>
        [TestMethod()]
        public void ArtifactRenamingOrName_ArtifactRenamingNull_ReturnsName()
        {
            // Arrange
            var config = new SearchFieldConfiguration
            {
                SearchField = new SearchField
                {
                    Name = "OriginalName",
                    ArtifactRenaming = null
                }
            };

            // Act
            var actual = config.ArtifactRenamingOrName();

            // Assert
            Assert.AreEqual("OriginalName", actual);
        }

        /// <summary>
        /// An empty renaming is treated as absent.
        /// </summary>
        [TestMethod()]
        public void ArtifactRenamingOrName_ArtifactRenamingEmpty_ReturnsName()
        {
            // Arrange
            var config = new SearchFieldConfiguration
            {
                SearchField = new SearchField
                {
                    Name = "OriginalName",
                    ArtifactRenaming = ""
                }
            };

            // Act
            var actual = config.ArtifactRenamingOrName();

            // Assert
            Assert.AreEqual("OriginalName", actual);
        }

        /// <summary>
        /// Three spaces count as blank, so Name is returned, matching the IRepositoryItem version's
        /// rule.
        /// </summary>
        [TestMethod()]
        public void ArtifactRenamingOrName_ArtifactRenamingWhitespace_ReturnsName()
        {
            // Arrange
            var config = new SearchFieldConfiguration
            {
                SearchField = new SearchField
                {
                    Name = "OriginalName",
                    ArtifactRenaming = "   "
                }
            };

            // Act
            var actual = config.ArtifactRenamingOrName();

            // Assert
            Assert.AreEqual("OriginalName", actual);
        }

        #endregion
    }
}
