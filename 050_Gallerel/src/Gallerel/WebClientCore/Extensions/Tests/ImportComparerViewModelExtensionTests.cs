/*
 * Unit tests for the two ng-class builders of ImportComparerViewModelExtension, driving each with
 * an ImportComparerViewModel set through its Type, ThisName and OtherName properties. Each test
 * builds a fresh model, calls one builder with a property name and checks substrings of the
 * returned HtmlString's Value rather than the whole markup, so spacing in the builders can change
 * without breaking them. The Edit cases check the comparison expressions and, for NewData only,
 * the extra modified clause; the Add and Delete cases check that only the constant 'diff':true
 * class comes back. No state is shared between tests.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;

using Gallerel.WebClientCore.Extensions;
using Gallerel.WebClientCore.Models;

using System;

namespace Gallerel.WebClientCore.Extensions.Tests
{
    /// <summary>
    /// MSTest finds the class through this attribute; every method below is independent and creates
    /// its own model.
    /// </summary>
    [TestClass()]
    public class ImportComparerViewModelExtensionTests
    {
        #region AddNgClassDiffString Tests

        /// <summary>
        /// With Type Edit and ThisName NewData the builder appends the modified clause, so the full
        /// output is ng-class="{'diff':item.NewData.Name != item.CurrentData.Name,
        /// 'modified':item['NewDataCopy'].Name != item.NewData.Name}" and the four asserts check
        /// pieces of that string.
        /// </summary>
        [TestMethod()]
        public void AddNgClassDiffString_Edit_NewDataAsThis_ReturnsAngularClassWithCopy()
        {
            // Arrange
            var model = new ImportComparerViewModel
            {
                Type = "Edit",
                ThisName = "NewData",
                OtherName = "CurrentData"
            };
            
            // The property fills placeholder {2} in both the diff and the modified expressions, so
            // Name appears four times in the result.
            var property = "Name";

            // Act
            var result = model.AddNgClassDiffString(property);

            // Assert
            Assert.IsNotNull(result);
            // Every builder result starts with a leading space and ng-class=, which lets callers
            // append it directly after another attribute.
            Assert.IsTrue(result.Value.Contains("ng-class="));
            // ThisName fills {0} and OtherName fills {1}, so the comparison reads from this side
            // first; swapping the two names in the model would swap the operands.
            Assert.IsTrue(result.Value.Contains("item.NewData.Name != item.CurrentData.Name"));
            Assert.IsTrue(result.Value.Contains("modified"));
            // The Copy suffix is attached to ThisName inside bracket notation, which is why the
            // expected text uses item['NewDataCopy'] rather than a dotted path.
            Assert.IsTrue(result.Value.Contains("item['NewDataCopy'].Name != item.NewData.Name"));
        }

        /// <summary>
        /// OldData is not exactly NewData, so the modified fragment is the empty string and only
        /// the diff comparison appears in the output.
        /// </summary>
        [TestMethod()]
        public void AddNgClassDiffString_Edit_OldDataAsThis_ReturnsAngularClassWithoutCopy()
        {
            // Arrange
            var model = new ImportComparerViewModel
            {
                Type = "Edit",
                ThisName = "OldData",
                OtherName = "NewData"
            };
            
            var property = "Description";

            // Act
            var result = model.AddNgClassDiffString(property);

            // Assert
            Assert.IsNotNull(result);
            Assert.IsTrue(result.Value.Contains("ng-class="));
            // Description lands in {2} on both sides: item.OldData.Description !=
            // item.NewData.Description.
            Assert.IsTrue(result.Value.Contains("item.OldData.Description != item.NewData.Description"));
            // The absence of the word modified proves the empty fragment was chosen for a side
            // other than NewData.
            Assert.IsFalse(result.Value.Contains("modified"));
        }

        /// <summary>
        /// Same rule with CurrentData as this side: any ThisName other than exactly NewData drops
        /// the modified clause, even when OtherName is NewData.
        /// </summary>
        [TestMethod()]
        public void AddNgClassDiffString_Edit_CurrentDataAsThis_ReturnsAngularClassWithoutCopy()
        {
            // Arrange
            var model = new ImportComparerViewModel
            {
                Type = "Edit",
                ThisName = "CurrentData",
                OtherName = "NewData"
            };
            
            var property = "Enabled";

            // Act
            var result = model.AddNgClassDiffString(property);

            // Assert
            Assert.IsNotNull(result);
            Assert.IsTrue(result.Value.Contains("ng-class="));
            // Enabled is compared as item.CurrentData.Enabled != item.NewData.Enabled, showing the
            // property name is used verbatim whatever its type.
            Assert.IsTrue(result.Value.Contains("item.CurrentData.Enabled != item.NewData.Enabled"));
            Assert.IsFalse(result.Value.Contains("modified"));
        }

        /// <summary>
        /// Type Add skips the Edit branch entirely, so ThisName, OtherName and the property are
        /// ignored and the constant ng-class="{'diff':true}" is returned.
        /// </summary>
        [TestMethod()]
        public void AddNgClassDiffString_Add_NewDataAsThis_ReturnsDiffClassOnly()
        {
            // Arrange
            var model = new ImportComparerViewModel
            {
                Type = "Add",
                ThisName = "NewData",
                OtherName = "CurrentData"
            };
            
            var property = "Name";

            // Act
            var result = model.AddNgClassDiffString(property);

            // Assert
            Assert.IsNotNull(result);
            Assert.IsTrue(result.Value.Contains("ng-class="));
            Assert.IsTrue(result.Value.Contains("'diff':true"));
            // The absence of item.NewData.Name confirms no comparison expression leaks into the
            // Add output.
            Assert.IsFalse(result.Value.Contains("item.NewData.Name"));
        }

        /// <summary>
        /// Add with OldData as this side gives the same constant result, showing the side name has
        /// no effect outside Edit.
        /// </summary>
        [TestMethod()]
        public void AddNgClassDiffString_Add_OldDataAsThis_ReturnsDiffClassOnly()
        {
            // Arrange
            var model = new ImportComparerViewModel
            {
                Type = "Add",
                ThisName = "OldData",
                OtherName = "NewData"
            };
            
            var property = "Description";

            // Act
            var result = model.AddNgClassDiffString(property);

            // Assert
            Assert.IsNotNull(result);
            Assert.IsTrue(result.Value.Contains("ng-class="));
            Assert.IsTrue(result.Value.Contains("'diff':true"));
        }

        /// <summary>
        /// Add with CurrentData as this side, completing the three side names for Add; the output
        /// is again the constant diff class.
        /// </summary>
        [TestMethod()]
        public void AddNgClassDiffString_Add_CurrentDataAsThis_ReturnsDiffClassOnly()
        {
            // Arrange
            var model = new ImportComparerViewModel
            {
                Type = "Add",
                ThisName = "CurrentData",
                OtherName = "NewData"
            };
            
            var property = "Enabled";

            // Act
            var result = model.AddNgClassDiffString(property);

            // Assert
            Assert.IsNotNull(result);
            Assert.IsTrue(result.Value.Contains("ng-class="));
            Assert.IsTrue(result.Value.Contains("'diff':true"));
        }

        /// <summary>
        /// Type Delete also fails the Edit check, so NewData as this side no longer triggers the
        /// modified clause.
        /// </summary>
        [TestMethod()]
        public void AddNgClassDiffString_Delete_NewDataAsThis_ReturnsDiffClassOnly()
        {
            // Arrange
            var model = new ImportComparerViewModel
            {
                Type = "Delete",
                ThisName = "NewData",
                OtherName = "CurrentData"
            };
            
            var property = "Name";

            // Act
            var result = model.AddNgClassDiffString(property);

            // Assert
            Assert.IsNotNull(result);
            Assert.IsTrue(result.Value.Contains("ng-class="));
            Assert.IsTrue(result.Value.Contains("'diff':true"));
        }

        /// <summary>
        /// Delete with OldData as this side returns the constant diff class.
        /// </summary>
        [TestMethod()]
        public void AddNgClassDiffString_Delete_OldDataAsThis_ReturnsDiffClassOnly()
        {
            // Arrange
            var model = new ImportComparerViewModel
            {
                Type = "Delete",
                ThisName = "OldData",
                OtherName = "NewData"
            };
            
            var property = "Description";

            // Act
            var result = model.AddNgClassDiffString(property);

            // Assert
            Assert.IsNotNull(result);
            Assert.IsTrue(result.Value.Contains("ng-class="));
            Assert.IsTrue(result.Value.Contains("'diff':true"));
        }

        /// <summary>
        /// Delete with CurrentData as this side returns the constant diff class, completing the
        /// three side names for Delete.
        /// </summary>
        [TestMethod()]
        public void AddNgClassDiffString_Delete_CurrentDataAsThis_ReturnsDiffClassOnly()
        {
            // Arrange
            var model = new ImportComparerViewModel
            {
                Type = "Delete",
                ThisName = "CurrentData",
                OtherName = "NewData"
            };
            
            var property = "Enabled";

            // Act
            var result = model.AddNgClassDiffString(property);

            // Assert
            Assert.IsNotNull(result);
            Assert.IsTrue(result.Value.Contains("ng-class="));
            Assert.IsTrue(result.Value.Contains("'diff':true"));
        }

        /// <summary>
        /// string.Format writes a null argument as an empty string, so the Edit branch still
        /// returns markup such as item.NewData. != item.CurrentData. instead of throwing.
        /// </summary>
        [TestMethod()]
        public void AddNgClassDiffString_NullProperty_ReturnsValidHtmlString()
        {
            // Arrange
            var model = new ImportComparerViewModel
            {
                Type = "Edit",
                ThisName = "NewData",
                OtherName = "CurrentData"
            };
            
            // The null-forgiving operator at the call only silences the nullable warning; the
            // builder receives a real null.
            string? property = null;

            // Act
            var result = model.AddNgClassDiffString(property!);

            // Assert
            Assert.IsNotNull(result);
            // Only the result type is asserted; the expression text is not checked.
            Assert.IsInstanceOfType(result, typeof(Microsoft.AspNetCore.Html.HtmlString));
        }

        /// <summary>
        /// An empty property produces the same text as a null one, since both format to nothing in
        /// {2}.
        /// </summary>
        [TestMethod()]
        public void AddNgClassDiffString_EmptyProperty_ReturnsValidHtmlString()
        {
            // Arrange
            var model = new ImportComparerViewModel
            {
                Type = "Edit",
                ThisName = "NewData",
                OtherName = "CurrentData"
            };
            
            var property = string.Empty;

            // Act
            var result = model.AddNgClassDiffString(property);

            // Assert
            Assert.IsNotNull(result);
            Assert.IsInstanceOfType(result, typeof(Microsoft.AspNetCore.Html.HtmlString));
        }

        /// <summary>
        /// The property holds letters and a digit; the test checks that it is copied verbatim into
        /// the output.
        /// </summary>
        [TestMethod()]
        public void AddNgClassDiffString_PropertyWithSpecialChars_ReturnsValidHtmlString()
        {
            // Arrange
            var model = new ImportComparerViewModel
            {
                Type = "Edit",
                ThisName = "NewData",
                OtherName = "CurrentData"
            };
            
            var property = "MessageProcessObjectName1";

            // Act
            var result = model.AddNgClassDiffString(property);

            // Assert
            Assert.IsNotNull(result);
            Assert.IsTrue(result.Value.Contains("MessageProcessObjectName1"));
        }

        #endregion

        #region AddNgClassDiffMultiSelect2 Tests

        /// <summary>
        /// Edit output here is ng-class="{'diff':diffmultiselect2(item.SearchFieldsNewData ,
        /// item.SearchFieldsCurrentData)}", and no modified clause is ever added by this builder.
        /// </summary>
        [TestMethod()]
        public void AddNgClassDiffMultiSelect2_Edit_ReturnsDiffmultiselect2Function()
        {
            // Arrange
            var model = new ImportComparerViewModel
            {
                Type = "Edit",
                ThisName = "NewData",
                OtherName = "CurrentData"
            };
            
            var property = "SearchFields";

            // Act
            var result = model.AddNgClassDiffMultiSelect2(property);

            // Assert
            Assert.IsNotNull(result);
            Assert.IsTrue(result.Value.Contains("ng-class="));
            Assert.IsTrue(result.Value.Contains("diffmultiselect2"));
            // The property comes first and the side name second, the reverse of the dotted
            // item.NewData.Name form used by AddNgClassDiffString.
            Assert.IsTrue(result.Value.Contains("item.SearchFieldsNewData"));
            Assert.IsTrue(result.Value.Contains("item.SearchFieldsCurrentData"));
        }

        /// <summary>
        /// Type Add returns the same constant diff class as AddNgClassDiffString does outside Edit.
        /// </summary>
        [TestMethod()]
        public void AddNgClassDiffMultiSelect2_AddType_ReturnsDiffClassOnly()
        {
            // Arrange
            var model = new ImportComparerViewModel
            {
                Type = "Add",
                ThisName = "NewData",
                OtherName = "CurrentData"
            };
            
            var property = "SearchFields";

            // Act
            var result = model.AddNgClassDiffMultiSelect2(property);

            // Assert
            Assert.IsNotNull(result);
            Assert.IsTrue(result.Value.Contains("ng-class="));
            Assert.IsTrue(result.Value.Contains("'diff':true"));
            // The function name must be absent, proving the Edit expression was not built.
            Assert.IsFalse(result.Value.Contains("diffmultiselect2"));
        }

        /// <summary>
        /// Type Delete also gets the constant diff class.
        /// </summary>
        [TestMethod()]
        public void AddNgClassDiffMultiSelect2_DeleteType_ReturnsDiffClassOnly()
        {
            // Arrange
            var model = new ImportComparerViewModel
            {
                Type = "Delete",
                ThisName = "NewData",
                OtherName = "CurrentData"
            };
            
            var property = "SearchFields";

            // Act
            var result = model.AddNgClassDiffMultiSelect2(property);

            // Assert
            Assert.IsNotNull(result);
            Assert.IsTrue(result.Value.Contains("ng-class="));
            Assert.IsTrue(result.Value.Contains("'diff':true"));
        }

        /// <summary>
        /// With OldData as this side the first argument becomes item.SearchFieldsOldData and the
        /// second item.SearchFieldsNewData.
        /// </summary>
        [TestMethod()]
        public void AddNgClassDiffMultiSelect2_OldDataAsThis_ReturnsCorrectFormat()
        {
            // Arrange
            var model = new ImportComparerViewModel
            {
                Type = "Edit",
                ThisName = "OldData",
                OtherName = "NewData"
            };
            
            var property = "SearchFields";

            // Act
            var result = model.AddNgClassDiffMultiSelect2(property);

            // Assert
            Assert.IsNotNull(result);
            Assert.IsTrue(result.Value.Contains("item.SearchFieldsOldData"));
            Assert.IsTrue(result.Value.Contains("item.SearchFieldsNewData"));
        }

        /// <summary>
        /// With CurrentData as this side the arguments are item.SearchFieldsCurrentData then
        /// item.SearchFieldsNewData.
        /// </summary>
        [TestMethod()]
        public void AddNgClassDiffMultiSelect2_CurrentDataAsThis_ReturnsCorrectFormat()
        {
            // Arrange
            var model = new ImportComparerViewModel
            {
                Type = "Edit",
                ThisName = "CurrentData",
                OtherName = "NewData"
            };
            
            var property = "SearchFields";

            // Act
            var result = model.AddNgClassDiffMultiSelect2(property);

            // Assert
            Assert.IsNotNull(result);
            Assert.IsTrue(result.Value.Contains("item.SearchFieldsCurrentData"));
            Assert.IsTrue(result.Value.Contains("item.SearchFieldsNewData"));
        }

        /// <summary>
        /// Uses the same plain SearchFields value as the other tests, so it checks only that the
        /// property text is copied into the output.
        /// </summary>
        [TestMethod()]
        public void AddNgClassDiffMultiSelect2_PropertyWithSpecialChars_ReturnsValidOutput()
        {
            // Arrange
            var model = new ImportComparerViewModel
            {
                Type = "Edit",
                ThisName = "NewData",
                OtherName = "CurrentData"
            };
            
            var property = "SearchFields";

            // Act
            var result = model.AddNgClassDiffMultiSelect2(property);

            // Assert
            Assert.IsNotNull(result);
            Assert.IsTrue(result.Value.Contains("SearchFields"));
        }

        #endregion
    }
}
