/*
 * Unit tests for SearchFieldsToJsonFriendlySelect2Array, comparing its whole output for one field,
 * two fields and none. The expected strings fix the object shape
 * {id:N,data:{Name:'...',Description:'...'}} with no spaces, and a bare comma between objects.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;

using Gallerel.Libraries.Model.Config;
using Gallerel.WebClientCore.Extensions;

using System.Collections.Generic;

namespace Gallerel.WebClientCore.Extensions.Tests
{
    [TestClass()]
    public class SearchFieldExtensionTests
    {
        /// <summary>
        /// Plain names with no quotes or backslashes, so JavaScriptStringEncode leaves them
        /// unchanged and the id is the bare number 1.
        /// </summary>
        [TestMethod()]
        public void SearchFieldsToJsonFriendlySelect2Array_WithOneSearchField_ReturnsStringifiedArray()
        {
            // Arrange
            var searchFields = new List<SearchField>
            {
                new SearchField { SearchFieldId = 1, Name = "Correlation", Description = "Correlation identifier" }
            };

            // Act
            var actual = searchFields.SearchFieldsToJsonFriendlySelect2Array();

            // Assert
            Assert.AreEqual("[{id:1,data:{Name:'Correlation',Description:'Correlation identifier'}}]", actual.ToString());
        }

        /// <summary>
        /// Objects keep list order; no sorting is applied, so id 1 precedes id 2 only because it is
        /// first in the list.
        /// </summary>
        [TestMethod()]
        public void SearchFieldsToJsonFriendlySelect2Array_WithMultipleSearchFields_ReturnsCommaSeparatedArray()
        {
            // Arrange
            var searchFields = new List<SearchField>
            {
                new SearchField { SearchFieldId = 1, Name = "OrderId", Description = "Order number" },
                new SearchField { SearchFieldId = 2, Name = "InvoiceId", Description = "Invoice number" }
            };

            // Act
            var actual = searchFields.SearchFieldsToJsonFriendlySelect2Array();

            // Assert
            Assert.AreEqual("[{id:1,data:{Name:'OrderId',Description:'Order number'}},{id:2,data:{Name:'InvoiceId',Description:'Invoice number'}}]", actual.ToString());
        }

        /// <summary>
        /// An empty list skips Aggregate, which would throw on no elements, and yields [].
        /// </summary>
        [TestMethod()]
        public void SearchFieldsToJsonFriendlySelect2Array_WithEmptyList_ReturnsEmptyArray()
        {
            // Arrange
            var searchFields = new List<SearchField>();

            // Act
            var actual = searchFields.SearchFieldsToJsonFriendlySelect2Array();

            // Assert
            Assert.AreEqual("[]", actual.ToString());
        }
    }
}
