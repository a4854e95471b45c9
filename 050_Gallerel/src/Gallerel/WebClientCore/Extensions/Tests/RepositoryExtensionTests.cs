/*
 * Unit tests for ArtifactRenamingOrNameAsString, using an EndPoint as the IRepositoryItem. They
 * check that a non-blank ArtifactRenaming wins, that null, empty and whitespace-only renamings
 * fall back to Name, and that the chosen text comes back HTML-encoded.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Gallerel.Libraries.Model.Config;
using Gallerel.WebClientCore.Extensions;

namespace Gallerel.WebClientCore.Extensions.Tests
{
    [TestClass()]
    public class RepositoryExtensionTests
    {
        #region ArtifactRenamingOrNameAsString Tests

        /// <summary>
        /// Both values set: the renaming is returned, and plain letters pass through encoding
        /// unchanged.
        /// </summary>
        [TestMethod()]
        public void ArtifactRenamingOrNameAsString_ArtifactRenamingExists_ReturnsArtifactRenaming()
        {
            // Arrange
            var endPoint = new EndPoint
            {
                Name = "OriginalName",
                ArtifactRenaming = "RenamedArtifact"
            };

            // Act
            var actual = endPoint.ArtifactRenamingOrNameAsString();

            // Assert
            Assert.AreEqual("RenamedArtifact", actual);
        }

        /// <summary>
        /// A null renaming falls back to Name.
        /// </summary>
        [TestMethod()]
        public void ArtifactRenamingOrNameAsString_ArtifactRenamingNull_ReturnsName()
        {
            // Arrange
            var endPoint = new EndPoint
            {
                Name = "OriginalName",
                ArtifactRenaming = null
            };

            // Act
            var actual = endPoint.ArtifactRenamingOrNameAsString();

            // Assert
            Assert.AreEqual("OriginalName", actual);
        }

        /// <summary>
        /// An empty renaming also falls back, the simplest case of the blank test.
        /// </summary>
        [TestMethod()]
        public void ArtifactRenamingOrNameAsString_ArtifactRenamingEmpty_ReturnsName()
        {
            // Arrange
            var endPoint = new EndPoint
            {
                Name = "OriginalName",
                ArtifactRenaming = ""
            };

            // Act
            var actual = endPoint.ArtifactRenamingOrNameAsString();

            // Assert
            Assert.AreEqual("OriginalName", actual);
        }

        /// <summary>
        /// Three spaces count as blank because the check is IsNullOrWhiteSpace, not IsNullOrEmpty.
        /// </summary>
        [TestMethod()]
        public void ArtifactRenamingOrNameAsString_ArtifactRenamingWhitespace_ReturnsName()
        {
            // Arrange
            var endPoint = new EndPoint
            {
                Name = "OriginalName",
                ArtifactRenaming = "   "
            };

            // Act
            var actual = endPoint.ArtifactRenamingOrNameAsString();

            // Assert
            Assert.AreEqual("OriginalName", actual);
        }

        /// <summary>
        /// Original&lt;Name&gt; must come back as Original&amp;lt;Name&amp;gt;, showing the
        /// fallback name is encoded too.
        /// </summary>
        [TestMethod()]
        public void ArtifactRenamingOrNameAsString_WithSpecialCharacters_EscapesHtml()
        {
            // Arrange
            var endPoint = new EndPoint
            {
                Name = "Original<Name>",
                ArtifactRenaming = null
            };

            // Act
            var actual = endPoint.ArtifactRenamingOrNameAsString();

            // Assert
            Assert.AreEqual("Original&lt;Name&gt;", actual);
        }

        #endregion
    }
}
