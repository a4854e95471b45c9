/*
 * Decides which required custom metadata values are missing for an item, as a set of static rules
 * without state. FindMissing first groups the submitted values by definition id into a lookup. It
 * then keeps the definitions that are required for the repository type, have an enforced data
 * type, are not a selectable list without options, and have no value according to HasValue. The
 * result is sorted by name. For some repository types a null submission counts as nothing missing,
 * because the omitted values are kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core
{
    /// <summary>
    /// The rule for a required custom metadata value, shared between a single repository form and a list view.
    /// </summary>
    public static class CustomMetaDataRequiredValues
    {
        /// <summary>
        /// The data types whose required values are enforced.
        /// </summary>
        public static IReadOnlyCollection<CustomMetaDataType> EnforcedDataTypes { get; } = new HashSet<CustomMetaDataType>
        {
            CustomMetaDataType.FreeText,
            CustomMetaDataType.Number,
            CustomMetaDataType.IsActive,
            CustomMetaDataType.SelectableList,
            CustomMetaDataType.ListOfValues,
            CustomMetaDataType.UniqueIdentity,
            CustomMetaDataType.URL,
            CustomMetaDataType.LinkToDocument
        };

        /// <summary>
        /// True when submitted items of the repository type may omit the custom metadata values and the
        /// omitted ones are kept in place on save.
        /// </summary>
        public static bool OmittedValuesAreKept(CustomMetaDataRepositoryTypes repositoryType)
        {
            // Only Resources, C4Diagrams and Articles keep omitted values; for any other type a
            // null submission leaves every required value missing.
            return repositoryType switch
            {
                CustomMetaDataRepositoryTypes.Resources => true,
                CustomMetaDataRepositoryTypes.C4Diagrams => true,
                CustomMetaDataRepositoryTypes.Articles => true,
                _ => false
            };
        }

        /// <summary>
        /// True when the definition has a value: a picked option for a selectable list, a picked option for a
        /// list of values whose definition has options, any list of values whose definition has no options,
        /// or otherwise a non-blank entered value.
        /// </summary>
        public static bool HasValue(CustomMetaData definition, IEnumerable<CustomValue> submittedValues)
        {
            // A null sequence becomes empty and null entries are dropped, so the tests below never
            // see null.
            IEnumerable<CustomValue> values = (submittedValues ?? []).Where(value => value != null);

            // Examples: a selectable list with one value whose id is 0 and whose text is x has no
            // value; a list of values whose definition has no option with an id above 0 always
            // counts as having a value; free text of only spaces has none.
            return definition.DataType switch
            {
                CustomMetaDataType.SelectableList => values.Any(IsPickedOption),
                CustomMetaDataType.ListOfValues
                    => (definition.CustomValues ?? []).Any(IsPickedOption) ? values.Any(IsPickedOption) : true,
                _ => values.Any(value => !string.IsNullOrWhiteSpace(value.Value))
            };
        }

        /// <summary>
        /// True when the definition is a simple selectable list without active options to pick. There is
        /// nothing one can submit for it, so it cannot be enforced and it stays out of a required list.
        /// </summary>
        public static bool IsSelectWithoutValues(CustomMetaData definition)
        {
            // A null definition gives false; a deleted option does not count as pickable, so a
            // select whose options are all deleted is left out of enforcement.
            return definition != null && definition.DataType == CustomMetaDataType.SelectableList
                && !(definition.CustomValues ?? []).Any(value => IsPickedOption(value) && !value.IsDeleted);
        }

        /// <summary>
        /// Gets every required definition whose value is missing, ordered by name. The submitted values are
        /// joined to the definitions once, so the check stays linear in the number of definitions and the
        /// submitted values instead of repeating the comparison for each.
        /// </summary>
        public static List<CustomMetaData> FindMissing(IEnumerable<CustomMetaData> definitions, CustomMetaDataRepositoryTypes repositoryType, IReadOnlyCollection<CustomMetaData>? submitted)
        {
            // The same short circuit the manager makes, kept here for callers that pass
            // definitions directly.
            if (submitted == null && OmittedValuesAreKept(repositoryType))
            {
                return [];
            }

            // The values of the submitted custom metadatas that have a definition id, keyed by that id.
            var submittedValues = (submitted ?? [])
                .Where(customMetaData => customMetaData != null && customMetaData.CustomMetaDataId.HasValue)
                .SelectMany(customMetaData => (customMetaData.CustomValues ?? []).Select(value => (CustomMetaDataId: customMetaData.CustomMetaDataId!.Value, Value: value)))
                .ToLookup(pair => pair.CustomMetaDataId, pair => pair.Value);

            // Example: definition 7 is required for Integrations and the submission holds id 7
            // with a picked value, so it is left out; a definition absent from the submission gets
            // an empty sequence from the lookup and is reported. Definitions without an id are
            // skipped.
            List<CustomMetaData> missing = (definitions ?? [])
                .Where(definition => definition.CustomMetaDataId.HasValue
                    && (definition.RepositoryTypesRequired & repositoryType) != CustomMetaDataRepositoryTypes.None
                    && EnforcedDataTypes.Contains(definition.DataType)
                    && !IsSelectWithoutValues(definition)
                    && !HasValue(definition, submittedValues[definition.CustomMetaDataId!.Value]))
                .OrderBy(definition => definition.Name, StringComparer.CurrentCultureIgnoreCase)
                .ToList();

            // Returns an empty list, never null, when nothing is missing.
            return missing;
        }

        /// <summary>
        /// A value counts as a picked option only when it is not null and its id is above zero.
        /// </summary>
        private static bool IsPickedOption(CustomValue? value)
        {
            return value != null && value.CustomValueId > 0;
        }
    }
}
