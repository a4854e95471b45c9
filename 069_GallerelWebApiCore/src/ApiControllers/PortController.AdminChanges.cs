/*
 * Compares the contents of incoming parcels against what the role, user, custom field and custom
 * metadata managers already store, and turns each difference into an AffectedParcel marked
 * TYPE_ADD or TYPE_EDIT with an icon from GetIcon. Entries are built only for items present in the
 * parcel, so stored items missing from it produce nothing, and no other change type is created
 * here. A separate path takes a parcel list, fills supported parcel types with data returned by an
 * ExportHelper, and drops the rest. Several steps change objects in place: parcels get new Items,
 * merged groups reuse their first member, and stored records loaded for comparison get converted
 * or filtered CustomValues before they are returned as OldData.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

using Microsoft.Extensions.Logging;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Comparers;
using Gallerel.Libraries.Model.Parcels;
using Gallerel.Libraries.Model.Parcels.Types;
using Gallerel.WebAPICore.Helper;
using Gallerel.WebApiCore.Helper;

namespace Gallerel.WebApiCore.ApiControllers
{
    public partial class PortController : ControllerBase
    {
        /// <summary>
        /// Returns a new list holding only the parcel types it supports, each reused rather than
        /// copied. Users, Roles and ParcelWithError pass through untouched, and the other supported
        /// types have their Items replaced with the ExportHelper's completed objects. Certificate,
        /// Package, Templates, HeartBeatPing, CustomURLLink and any unlisted type are left out of
        /// the result.
        /// </summary>
        private List<Parcel> ComplemetDataToItems(ExportHelper exportHelper, List<Parcel> parcels)
        {
            List<Parcel> parcelsFound = new List<Parcel>();

            // The input is walked in the order set by the parcel type comparer, so the
            // ExportHelper calls run in that order; the result is re-sorted at the end anyway.
            foreach (var parcel in parcels.OrderBy(p => p, ParcelHelper.GetCompareParcelTypes()))
            {
                switch (parcel.ParcelTypeId)
                {
                    // These three types keep their Items exactly as received; no ExportHelper call
                    // is made for them.
                    case ParcelType.Users:
                        parcelsFound.Add(parcel);
                        break;

                    case ParcelType.Roles:
                        parcelsFound.Add(parcel);
                        break;

                    case ParcelType.ParcelWithError:
                        parcelsFound.Add(parcel);
                        break;

                    case ParcelType.Integration:
                        // Each completing case follows the same three steps: convert the parcel to
                        // a typed list first, then reset Items to a new empty list, then add what
                        // the matching Complement method yields. The conversion must run before
                        // the reset so it works on the parcel as it arrived.
                        List<Gallerel.Libraries.Model.Config.Integration> tempIntegrationsToComplete = parcel.ToObject<List<Gallerel.Libraries.Model.Config.Integration>>();
                        parcel.Items = new List<Object>();
                        foreach (var tempIntegration in exportHelper.ComplementIntegrations(tempIntegrationsToComplete))
                        {
                            parcel.Items.Add(tempIntegration);
                        }
                        parcelsFound.Add(parcel);
                        break;

                    case ParcelType.Service:
                        List<Gallerel.Libraries.Model.Config.Service> tempServicesToComplete = parcel.ToObject<List<Gallerel.Libraries.Model.Config.Service>>();
                        parcel.Items = new List<Object>();
                        foreach (var tempService in exportHelper.ComplementServices(tempServicesToComplete))
                        {
                            parcel.Items.Add(tempService);
                        }
                        parcelsFound.Add(parcel);
                        break;

                    case ParcelType.Contract:
                        List<Gallerel.Libraries.Model.Config.Contract> tempContractToComplete = parcel.ToObject<List<Gallerel.Libraries.Model.Config.Contract>>();
                        parcel.Items = new List<Object>();
                        foreach (var tempContract in exportHelper.ComplementContracts(tempContractToComplete))
                        {
                            parcel.Items.Add(tempContract);
                        }
                        parcelsFound.Add(parcel);
                        break;

                    case ParcelType.MessageType:
                        List<Gallerel.Libraries.Model.Config.MessageType> tempMessageTypesToComplete = parcel.ToObject<List<Gallerel.Libraries.Model.Config.MessageType>>();
                        parcel.Items = new List<Object>();
                        foreach (var tempMessageTypes in exportHelper.ComplementMessageTypes(tempMessageTypesToComplete))
                        {
                            parcel.Items.Add(tempMessageTypes);
                        }
                        parcelsFound.Add(parcel);
                        break;

                    case ParcelType.EndPoint:
                        List<Gallerel.Libraries.Model.Config.EndPoint> tempEndPointsToComplete = parcel.ToObject<List<Gallerel.Libraries.Model.Config.EndPoint>>();
                        parcel.Items = new List<Object>();
                        foreach (var tempEndPoints in exportHelper.ComplementEndPoints(tempEndPointsToComplete))
                        {
                            parcel.Items.Add(tempEndPoints);
                        }
                        parcelsFound.Add(parcel);
                        break;

                    case ParcelType.System:
                        List<Gallerel.Libraries.Model.Config.System> tempSystemToComplete = parcel.ToObject<List<Gallerel.Libraries.Model.Config.System>>();
                        parcel.Items = new List<Object>();
                        foreach (var tempSystems in exportHelper.ComplementSystems(tempSystemToComplete))
                        {
                            parcel.Items.Add(tempSystems);
                        }
                        parcelsFound.Add(parcel);
                        break;

                    case ParcelType.CustomField:
                        List<Gallerel.Libraries.Model.Config.CustomField> tempCustomFieldsToComplete = parcel.ToObject<List<Gallerel.Libraries.Model.Config.CustomField>>();
                        parcel.Items = new List<Object>();
                        foreach (var tempCustomField in exportHelper.ComplementCustomFields(tempCustomFieldsToComplete))
                        {
                            parcel.Items.Add(tempCustomField);
                        }
                        parcelsFound.Add(parcel);
                        break;

                    case ParcelType.CustomMetaData:
                        List<Gallerel.Libraries.Model.Config.CustomMetaData> tempCustomMetaDatasToComplete = parcel.ToObject<List<Gallerel.Libraries.Model.Config.CustomMetaData>>();
                        parcel.Items = new List<Object>();
                        foreach (var tempCustomMetaData in exportHelper.ComplementCustomMetaDatas(tempCustomMetaDatasToComplete))
                        {
                            parcel.Items.Add(tempCustomMetaData);
                        }
                        parcelsFound.Add(parcel);
                        break;

                    case ParcelType.Article:
                        List<Gallerel.Libraries.Model.Config.Article> tempArticlesToComplete = parcel.ToObject<List<Gallerel.Libraries.Model.Config.Article>>();
                        parcel.Items = new List<Object>();
                        foreach (var tempArtkicles in exportHelper.ComplementArticles(tempArticlesToComplete))
                        {
                            parcel.Items.Add(tempArtkicles);
                        }
                        parcelsFound.Add(parcel);
                        break;

                    case ParcelType.ArticleTag:
                        List<Gallerel.Libraries.Model.Config.ArticleTag> tempArticleTagToComplete = parcel.ToObject<List<Gallerel.Libraries.Model.Config.ArticleTag>>();
                        parcel.Items = new List<Object>();
                        foreach (var tempArticleTags in exportHelper.ComplementArticleTag(tempArticleTagToComplete))
                        {
                            parcel.Items.Add(tempArticleTags);
                        }
                        parcelsFound.Add(parcel);
                        break;
                    // An empty case only breaks without adding the parcel, so parcels of this type
                    // and the next four are missing from the returned list.
                    case ParcelType.Certificate:
                        break;

                    case ParcelType.Package:
                        break;

                    case ParcelType.Templates:
                        break;

                    case ParcelType.HeartBeatPing:
                        break;

                    case ParcelType.CustomURLLink:
                        break;

                    case ParcelType.LogView:
                        List<Gallerel.Libraries.Model.Config.LogView> tempLogViewsToComplete = parcel.ToObject<List<Gallerel.Libraries.Model.Config.LogView>>();
                        parcel.Items = new List<Object>();
                        foreach (var tempLogView in exportHelper.ComplementLogViews(tempLogViewsToComplete))
                        {
                            parcel.Items.Add(tempLogView);
                        }
                        parcelsFound.Add(parcel);
                        break;

                    case ParcelType.LogAgent:
                        List<Gallerel.Libraries.Model.Config.LogAgent> tempLogAgentsToComplete = parcel.ToObject<List<Gallerel.Libraries.Model.Config.LogAgent>>();
                        parcel.Items = new List<Object>();
                        foreach (var tempLogAgent in exportHelper.ComplementLogAgents(tempLogAgentsToComplete))
                        {
                            parcel.Items.Add(tempLogAgent);
                        }
                        parcelsFound.Add(parcel);
                        break;
                    // Unknown parcel types are dropped the same way as the explicitly skipped
                    // ones.
                    default:
                        break;
                }
            }

            // The final order comes from the parcel type id comparer in descending order, which is
            // separate from the comparer used for the loop above.
            parcelsFound = parcelsFound.OrderByDescending(c => c.ParcelTypeId, ParcelHelper.GetCompareParcelTypesId()).ToList();

            return parcelsFound;
        }

        /// <summary>
        /// Turns a Roles parcel into add or edit entries. Duplicate role names in the parcel are
        /// first collapsed into one role carrying the union of their users; each merged role is
        /// then looked up by name and yields an add entry if missing, or an edit entry if its data
        /// differs from the stored role.
        /// </summary>
        private List<AffectedParcel> GetRoleChanges(Parcel parcel)
        {
            List<AffectedParcel> affectedParcels = new List<AffectedParcel>();

            List<Role> importedRoles = parcel.ToObject<List<Role>>();

            Role_NameComparer roleNameComparer = new();
            Role_DataComparer roleDataComparer = new();

            // Grouping uses the name comparer, so two roles that the comparer judges equal by name
            // land in one group no matter what users they carry.
            var groupByRoles = importedRoles.GroupBy(u => u, roleNameComparer);

            List<Role> mergedRoles = new List<Role>();

            foreach (IGrouping<Role, Role> group in groupByRoles)
            {
                // LINQ GroupBy uses the first element of each group as its key, so that first role
                // object is the one updated and kept. For example, roles Admin with users [a] and
                // Admin with users [b, a] become one Admin role whose users are [a, b].
                Role roleToMerge = group.Key;
                foreach (Role member in group)
                {
                    // A null user list is treated as empty. The key also unions with itself,
                    // which is harmless because the union removes duplicates.
                    roleToMerge.Users = (roleToMerge.Users ?? Enumerable.Empty<User>()).Union(member.Users ?? Enumerable.Empty<User>(), new User_DomainUserNameComparer()).ToList();
                }
                // Because every group holds at least its key, the loop above always assigns a
                // list, so merged roles never have null Users.
                mergedRoles.Add(roleToMerge);
            }

            foreach (var impotedRole in mergedRoles)
            {
                var existRole = this._roleManager.GetByName(impotedRole.Name);

                // A name the role manager does not know becomes an add entry; OldData is an empty
                // anonymous object rather than null.
                if (existRole == null)
                {
                    affectedParcels.Add(
                        new()
                        {
                            Type = TYPE_ADD
                            ,
                            Icon = GetIcon(ParcelType.Roles)
                            ,
                            DisplayName = impotedRole.Name
                            ,
                            NewData = impotedRole
                            ,
                            OldData = new {}
                            ,
                            ParcelTypeId = ParcelType.Roles
                        });
                }
                else
                {
                    // An imported role that lists no users takes over the stored user list, so
                    // leaving users out of the parcel is not read as removing them and does not by
                    // itself cause an edit.
                    if (impotedRole.Users == null || impotedRole.Users.Count == 0)
                    {
                        impotedRole.Users = existRole.Users;
                    }

                    // The data comparer decides whether anything changed; matching roles produce
                    // no entry at all.
                    if (!roleDataComparer.Equals(existRole, impotedRole))
                    {
                        // Both user lists are sorted by domain user name only after the
                        // comparison, so the sort cannot affect whether an edit is reported; it
                        // only lines up the two sides of the entry. This replaces the Users lists
                        // on the stored and the imported role objects.
                        existRole.Users = existRole.Users.OrderBy(u => u.DomainUserName).ToList();
                        impotedRole.Users = impotedRole.Users.OrderBy(u => u.DomainUserName).ToList();

                        affectedParcels.Add(
                            new()
                            {
                                Type = TYPE_EDIT
                                ,
                                Icon = GetIcon(ParcelType.Roles)
                                ,
                                DisplayName = impotedRole.Name
                                ,
                                NewData = impotedRole
                                ,
                                OldData = existRole
                                ,
                                ParcelTypeId = ParcelType.Roles
                            });
                    }
                }
            }

            return affectedParcels;
        }

        /// <summary>
        /// Turns a Users parcel into add or edit entries in the same way roles are handled: merge
        /// duplicates by domain user name, look each one up, and report missing users as adds and
        /// differing ones as edits.
        /// </summary>
        private List<AffectedParcel> GetUserChanges(Parcel parcel)
        {
            List<AffectedParcel> affectedParcels = new List<AffectedParcel>();

            List<User> importedUsers = parcel.ToObject<List<User>>();

            User_DomainUserNameComparer userDomainUserNameComparer = new();
            User_DataComparer userDataComparer = new();

            // Users that the domain user name comparer treats as the same account are grouped, and
            // their role lists are merged with the role name comparer.
            var groupByUsers = importedUsers.GroupBy(u => u, userDomainUserNameComparer);

            List<User> mergedUsers = new List<User>();

            foreach (IGrouping<User, User> group in groupByUsers)
            {
                // The first user in each group is the key and is changed in place. For example,
                // user x with roles [R1] and user x with roles [R2, R1] give one user x with roles
                // [R1, R2].
                User userToMerge = group.Key;
                foreach (User member in group)
                {
                    // A null role list is treated as empty. The key unions with itself, which the
                    // comparer deduplicates.
                    userToMerge.Roles = (userToMerge.Roles ?? Enumerable.Empty<Role>()).Union(member.Roles ?? Enumerable.Empty<Role>(), new Role_NameComparer()).ToList();
                }
                mergedUsers.Add(userToMerge);
            }

            foreach (var importedUser in mergedUsers)
            {
                // The lookup is by the merged user's domain user name; a null result means the
                // user is new.
                var existUser = this._userManager.GetByFullName(importedUser.DomainUserName, false);

                if (existUser == null)
                {
                    affectedParcels.Add(
                     new()
                     {
                         Type = TYPE_ADD
                         ,
                         Icon = GetIcon(ParcelType.Users)
                         ,
                         DisplayName = importedUser.DomainUserName
                         ,
                         NewData = importedUser
                         ,
                         OldData = new {}
                         ,
                         ParcelTypeId = ParcelType.Users
                     });
                }
                else
                {
                    // An imported user without roles takes over the stored roles, so an edit is
                    // reported only for other differences. Unlike the role path, neither list is
                    // sorted before it goes into the entry.
                    if (importedUser.Roles == null || importedUser.Roles.Count == 0)
                    {
                        importedUser.Roles = existUser.Roles;
                    }

                    // OldData holds the stored user as returned by the manager, apart from the
                    // role list it may have lent to the imported user above.
                    if (!userDataComparer.Equals(existUser, importedUser))
                    {
                        affectedParcels.Add(
                            new()
                            {
                                Type = TYPE_EDIT
                                ,
                                Icon = GetIcon(ParcelType.Users)
                                ,
                                DisplayName = importedUser.DomainUserName
                                ,
                                NewData = importedUser
                                ,
                                OldData = existUser
                                ,
                                ParcelTypeId = ParcelType.Users
                            });
                    }
                }
            }

            return affectedParcels;
        }

        /// <summary>
        /// Builds add or edit entries for custom metadata matched by name. Before a stored item is
        /// compared, its values are brought into the same shape as the imported data: file contents
        /// become base64, deleted values are dropped unless the import selects them again, and for
        /// non-file types UpdateCustomMetaData may replace the values.
        /// </summary>
        private List<AffectedParcel> GetCustomMetaDataChanges(Parcel parcel)
        {
            List<CustomMetaData> importedCustomMetaData = parcel.ToObject<List<CustomMetaData>>();
            Standard_UniqueName_Comparer uniqueNameComparer = new();
            CustomMetaData_Data_Comparer customMetaDataDataComparer = new();

            // Find existing items in store.
            List<AffectedParcel> affectedParcels = new List<AffectedParcel>();

            // Duplicate names in the parcel are not merged here, so two imported items with the
            // same name each produce their own entry.
            foreach (var item in importedCustomMetaData)
            {
                var customMetaData = this._customMetaDataManager.GetByName(item.Name);

                if (customMetaData == null)
                {
                    affectedParcels.Add(
                        new()
                        {
                            Type = TYPE_ADD
                            ,
                            Icon = GetIcon(ParcelType.CustomMetaData)
                            ,
                            DisplayName = item.Name
                            ,
                            NewData = item
                            ,
                            OldData = new {}
                            ,
                            ParcelTypeId = ParcelType.CustomMetaData
                        });
                }
                else
                {
                    // This conversion mutates and returns the same stored object, which later
                    // becomes OldData of an edit entry.
                    customMetaData = ConvertCustomMetaDataToFileBase64AndRemoveDeleted(customMetaData, item);
                    // Skipped for File so the values just converted are kept; for Table and the
                    // other non-scalar types it replaces the stored values, while Boolean, Number
                    // and String keep them.
                    if (customMetaData.DataType != CustomMetaDataType.File)
                    {
                        customMetaData = UpdateCustomMetaData(customMetaData);
                    }
                    // An edit is reported only when the prepared stored item and the imported item
                    // differ under the metadata data comparer.
                    if (!customMetaDataDataComparer.Equals(customMetaData, item))
                    {
                        affectedParcels.Add(
                            new()
                            {
                                Type = TYPE_EDIT
                                ,
                                Icon = GetIcon(ParcelType.CustomMetaData)
                                ,
                                DisplayName = item.Name
                                ,
                                NewData = item
                                ,
                                OldData = customMetaData
                                ,
                                ParcelTypeId = ParcelType.CustomMetaData
                            });
                    }
                }
            }

            return affectedParcels;
        }

        /// <summary>
        /// Changes CustomValues in place by data type and returns the same instance. Boolean,
        /// Number and String keep their values; Table gets the default table values from the custom
        /// value manager; every other type ends up with an empty list.
        /// </summary>
        private CustomMetaData UpdateCustomMetaData(CustomMetaData oldCustomMetaData)
        {
            // The check is written as excluding the three scalar types, so any type not named
            // here, including ones added later, falls into the replacing branch.
            if (oldCustomMetaData.DataType != CustomMetaDataType.Boolean && oldCustomMetaData.DataType != CustomMetaDataType.Number && oldCustomMetaData.DataType != CustomMetaDataType.String)
            {
                if (oldCustomMetaData.DataType == CustomMetaDataType.Table)
                {
                    // Reading CustomMetaDataId.Value throws InvalidOperationException when the id
                    // is null, so this branch needs a stored item that has an id.
                    oldCustomMetaData.CustomValues = this._customValueManager.GetDefaultTableValueByCustomMetaDataId(oldCustomMetaData.CustomMetaDataId.Value);
                }
                else
                {
                    oldCustomMetaData.CustomValues = new();
                }
            }

            return oldCustomMetaData;
        }

        /// <summary>
        /// Prepares a stored item for comparison. For File types each value's file is reloaded by
        /// id and turned into base64 while its raw bytes are cleared. For every type, values
        /// flagged as deleted are removed unless the imported item selects an equal value.
        /// </summary>
        private CustomMetaData ConvertCustomMetaDataToFileBase64AndRemoveDeleted(CustomMetaData oldCustomMetaData, CustomMetaData newCustomMetaData)
        {
            if (oldCustomMetaData.DataType == CustomMetaDataType.File)
            {
                foreach (var customValue in oldCustomMetaData.CustomValues)
                {
                    // Every stored file value is flagged as changed, whether or not its file could
                    // be read.
                    customValue.FileChanged = true;
                    // The file content is read from the custom value manager by id rather than
                    // taken from the value already held, and CustomValueId.Value throws if the id
                    // is null.
                    var oldCustomValue = this._customValueManager.GetCustomValueById(customValue.CustomValueId.Value);
                    // A stored value without file bytes is logged as corrupt and gets a null
                    // FileBase64 instead of stopping the comparison.
                    if (oldCustomValue.File == null)
                    {
                        this._logger.LogWarning("The old Custom Metadata '{oldCustomMetaDataName}' with file '{cvValue}' is corrupt", oldCustomMetaData.Name, oldCustomValue.Value);
                        customValue.FileBase64 = null;
                    }
                    else
                    {
                        // Standard base64 encoding: for example, the bytes 1, 2, 3 become "AQID".
                        customValue.FileBase64 = Convert.ToBase64String(oldCustomValue.File);
                    }

                    // The byte array is cleared so only the base64 form remains on the object used
                    // for comparison and OldData.
                    customValue.File = null;
                }
            }

            // A value is kept when IsDeleted is anything other than true, or when the imported
            // values contain an equal one under the selected-value comparer. For example, a
            // deleted value that the import selects again stays, while a deleted value the import
            // leaves out is dropped. The imported list is only read when a deleted value is found.
            oldCustomMetaData.CustomValues = oldCustomMetaData.CustomValues.Where(cv => cv.IsDeleted != true || newCustomMetaData.CustomValues.Contains(cv, new CustomValue_SelectedValue_Comparer())).ToList();

            return oldCustomMetaData;
        }

        /// <summary>
        /// Builds add or edit entries for custom fields matched by name. It follows the metadata
        /// path but has no UpdateCustomMetaData step, so stored values stay as converted and
        /// filtered before the data comparer runs.
        /// </summary>
        private List<AffectedParcel> GetCustomFieldChanges(Parcel parcel)
        {
            List<CustomField> importedCustomFields = parcel.ToObject<List<CustomField>>();
            Standard_UniqueName_Comparer uniqueNameComparer = new();
            CustomField_Data_Comparer customFieldDataComparer = new();


            // Find existing items in store.
            List<AffectedParcel> affectedParcels = new List<AffectedParcel>();

            foreach (var item in importedCustomFields)
            {
                // A null result from the lookup by name means the field is new and becomes an add
                // entry.
                var customField = this._customFieldManager.GetByName(item.Name);

                if (customField == null)
                {
                    affectedParcels.Add(
                        new()
                        {
                            Type = TYPE_ADD
                            ,
                            Icon = GetIcon(ParcelType.CustomField)
                            ,
                            DisplayName = item.Name
                            ,
                            NewData = item
                            ,
                            OldData = new {}
                            ,
                            ParcelTypeId = ParcelType.CustomField
                        });
                }
                else
                {
                    // Mutates and returns the stored field, which then serves both for the
                    // comparison and as OldData.
                    customField = ConvertCustomFieldToFileBase64AndRemoveDeleted(customField, item);
                    // Only a difference under the field data comparer produces an edit entry;
                    // equal fields are skipped silently.
                    if (!customFieldDataComparer.Equals(customField, item))
                    {
                        affectedParcels.Add(
                            new()
                            {
                                Type = TYPE_EDIT
                                ,
                                Icon = GetIcon(ParcelType.CustomField)
                                ,
                                DisplayName = item.Name
                                ,
                                NewData = item
                                ,
                                OldData = customField
                                ,
                                ParcelTypeId = ParcelType.CustomField
                            });
                    }
                }
            }

            return affectedParcels;
        }

        /// <summary>
        /// Does the same preparation as the metadata version, but decides on the file conversion
        /// from the value type id instead of a data type enum.
        /// </summary>
        private CustomField ConvertCustomFieldToFileBase64AndRemoveDeleted(CustomField oldCustomField, CustomField newCustomField)
        {
            // GetValueOrDefault turns a null type id into 0, so such a field skips the file
            // conversion and only goes through the deleted-value filter.
            if (oldCustomField.ValueType.CustomFieldTypeId.GetValueOrDefault() == 2)
            {
                foreach (var customValue in oldCustomField.CustomValues)
                {
                    customValue.FileChanged = true;
                    var oldCustomValue = this._customValueManager.GetCustomValueById(customValue.CustomValueId.Value);
                    if (oldCustomValue.File == null)
                    {
                        this._logger.LogWarning("The old Custom Field '{oldCustomFieldName}' with file '{cvValue}' is corrupt", oldCustomField.Name, oldCustomValue.Value);
                        customValue.FileBase64 = null;
                    }
                    else
                    {
                        customValue.FileBase64 = Convert.ToBase64String(oldCustomValue.File);
                    }

                    customValue.File = null;
                }
            }

            // Same rule as for metadata: values not flagged as deleted stay, and deleted ones stay
            // only if the imported field selects an equal value under the selected-value comparer.
            oldCustomField.CustomValues = oldCustomField.CustomValues.Where(cv => cv.IsDeleted != true || newCustomField.CustomValues.Contains(cv, new CustomValue_SelectedValue_Comparer())).ToList();

            return oldCustomField;
        }
    }
}
