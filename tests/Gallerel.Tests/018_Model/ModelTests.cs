/*
 * Checks rules of the model layer with no database: the C4 repository-rights check and its
 * message, parsing of a relay suffix setting, reading stored landscape positions, data comparers
 * used with Distinct, culture-independent SQL for a search default, and conditional required-field
 * validation. Each test builds its objects in memory and asserts on one result.
 */
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Comparers;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Model.Config.SystemParameters;
using Gallerel.Libraries.Model.Log;

namespace Gallerel.Tests.Model;

public class ModelTests
{
    [Fact]
    public void DesignWithoutRightsNamesEveryMissingRepositoryRight()
    {
        // The predicate is asked about each needed right, and answering false makes all of them
        // missing; without contracts that is 6 read + 4 create + 4 modify = 14, grouped by access
        // kind in the message.
        var missing = C4RepositoryAccessRule.GetMissing(C4RepositoryUse.Design, _ => false, useContracts: false, isAdmin: false);

        Assert.Equal(14, missing.Count);
        Assert.Equal(
            "C4 needs more Repository rights. You need read access to: Systems, Services, Integrations, Message Types, End Points, Domains. " +
            "You need create access to: Systems, Services, Integrations, Domains. You need modify access to: Systems, Services, Integrations, Domains. " +
            "Ask an Administrator to add them to one of your Roles.",
            C4RepositoryAccessRule.Message(missing));
    }

    [Fact]
    public void ContractRightsCountOnlyWhenTheRepositoryUsesContracts()
    {
        // Every right except contract modify is granted, so with contracts in use exactly that one
        // is missing.
        var missing = C4RepositoryAccessRule.GetMissing(C4RepositoryUse.Design, p => p != PermissionObjectTypes.Repository_Contract_Modify, useContracts: true, isAdmin: false);

        Assert.Equal(PermissionObjectTypes.Repository_Contract_Modify, Assert.Single(missing).Permission);
        // An administrator lacks nothing even when the predicate grants nothing.
        Assert.Empty(C4RepositoryAccessRule.GetMissing(C4RepositoryUse.Design, _ => false, useContracts: true, isAdmin: true));
    }

    [Fact]
    public void RelayHostSuffixSettingIsNormalizedAndChecked()
    {
        // Entries are trimmed and lower-cased, and the two now equal entries collapse into one.
        Assert.Equal(["servicebus.sovcloud-api.fr"], ServiceBusRelayHostSuffixes.Parse("[\" ServiceBus.Sovcloud-API.fr \", \"servicebus.sovcloud-api.fr\"]"));
        Assert.Throws<ArgumentException>(() => ServiceBusRelayHostSuffixes.Parse("[\"example.com\"]"));
    }

    [Fact]
    public void OldLandscapePositionsKeepTheirWidthAndHeight()
    {
        // Positions holds JSON with lower-case keys, and TryGetPositions must read back width and
        // height along with the id.
        var landscape = new IntegrationLandscape { Positions = """[{"id":7,"type":16,"x":10,"y":20,"width":300,"height":200}]""" };

        Assert.True(landscape.TryGetPositions(out var positions));
        Assert.Equal((7, 300, 200), (positions[0].Id, positions[0].Width, positions[0].Height));
    }

    [Fact]
    public void PluginFieldWithoutGuidEqualsItsUnchangedCopy()
    {
        // Two separately built fields with no Guid and empty CustomValues compare equal under the
        // data comparer.
        CustomField Field() => new() { Name = "Owner", ValueType = new CustomFieldType { CustomFieldTypeId = 100 }, CustomValues = [] };

        Assert.True(new CustomField_Data_Comparer().Equals(Field(), Field()));
    }

    [Fact]
    public void PermissionComparedWithNullIsUnequal()
    {
        Assert.False(new Permission_Data_Comparer().Equals(new Permission { RoleId = 1 }, null));
    }

    [Fact]
    public void FieldsWithTheSameValuesInAnotherOrderAreOneDistinctField()
    {
        CustomField Field(params string[] values) => new() { Name = "Colour", CustomValues = values.Select(v => new CustomValue { Value = v }).ToList() };

        // The in-item comparer ignores the order of values, so Red, Blue and Blue, Red count as
        // one field.
        Assert.Single(new[] { Field("Red", "Blue"), Field("Blue", "Red") }.Distinct(new CustomField_InItem_Comparer()));
    }

    [Fact]
    public void RealNumberSearchDefaultIsWrittenWithADotUnderACommaCulture()
    {
        var culture = CultureInfo.CurrentCulture;
        // de-DE writes decimals with a comma, yet the SQL default must still use a dot.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            var field = new SearchField { SearchFieldId = 5, SearchFieldDataType = new SearchFieldDataType { Name = "Real number with 2 decimals" } };
            var search = new SearchData { SearchFields = [new SearchFieldConfiguration(field, false) { Operator = ">", SearchValue = "1,5" }] };

            Assert.Contains("ISNULL(UDFV5.[Value], 0.5)", search.FilterWherePart);
        }
        finally
        {
            // Restoring the culture in finally keeps later code on this thread unaffected even
            // when the assertion fails.
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void UsersWithTheSameDataInAnotherDomainAndRoleOrderAreOne()
    {
        var ann = new User { Domain = "CORP", Name = "ann", Roles = [new Role { Name = "Operators" }, new Role { Name = "Admins" }] };
        var annElsewhere = new User { Domain = "corp.example", Name = "ann", Roles = [new Role { Name = "Admins" }, new Role { Name = "Operators" }] };

        // The comparer ignores the domain and the order of roles, so both users count as one.
        Assert.Single(new[] { ann, annElsewhere }.Distinct(new User_DataComparer()));
    }

    [Fact]
    public void SearchFieldValuesWithoutValueAreOne()
    {
        Assert.Single(new[] { new SearchFieldValue(), new SearchFieldValue() }.Distinct(new SearchFieldValueComparer()));
    }

    [Fact]
    public void RequiredIfNamesTheMissingProperty()
    {
        // FileChanged set to true makes FileBase64 required, and it is left unset here.
        var value = new CustomValue { FileChanged = true };
        var results = new List<ValidationResult>();

        // Passing true validates every property attribute, not only Required ones, so the
        // RequiredIf check runs.
        Validator.TryValidateObject(value, new ValidationContext(value), results, true);

        Assert.Contains(results, r => r.ErrorMessage == "'FileBase64' is required.");
    }
}
