/*
 * Chooses which comparison operators each kind of display field offers in a search and records the
 * field's data type. ApplyKnownSearchFieldDataTypes is the entry point. It takes the full operator
 * list, or loads it from the five-minute cache through GetAll when none is passed, and hands the
 * field's one populated part to a private Apply method. Each Apply method keeps the operators
 * whose SearchFieldDataTypeId equals that part's known data type, narrows them with the fixed name
 * lists for special field names, and writes the operator list and a new SearchFieldDataType onto
 * the object in place. Search fields also get their active links loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.Common.Extensions;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core
{
    public class MathematicalOperatorsManager : BaseManager
    {
        /// <summary>
        /// Used only by ApplySearchField, which loads the active links for each search field it
        /// handles.
        /// </summary>
        readonly SearchFieldLinkManager _searchFieldLinkManager;

        /// <summary>
        /// Equality and membership operators only. These are the operators offered for the
        /// EndPointDirection, EventDirection and ProcessingState event details, alongside any
        /// post-group operator of the same data type.
        /// </summary>
        readonly List<string> operatorsForDirectionAndState =
            new List<string>
                {
                    "=",
                    "<>",
                    "In",
                    "Not In"
                };

        /// <summary>
        /// Static because ApplyCustomMetaData is static. Picked custom metadata keeps only these
        /// names, which adds the emptiness checks to the equality and membership operators.
        /// </summary>
        static readonly List<string> operatorsForPickedCustomMetaData =
            new List<string>
                {
                    "=",
                    "<>",
                    "In",
                    "Not In",
                    "Empty",
                    "Not Empty"
                };

        /// <summary>
        /// A list of names to exclude, not to keep. Filtering with it removes the emptiness checks
        /// from LogDateTime event details, Created comments and DateTime Mapify fields.
        /// </summary>
        readonly List<string> notOperatorsForLogDateTime =
            new List<string>
                {
                    "Not Empty",
                    "Empty"
                };

        public MathematicalOperatorsManager(string connectionString, string domainUser) : base(connectionString, domainUser)
        {
            this._searchFieldLinkManager = new SearchFieldLinkManager(connectionString, domainUser);
        }

        /// <summary>
        /// Get all MathematicalOperators.
        /// </summary>
        /// <returns>A List with MathematicalOperators.</returns>
        public List<MathematicalOperator> GetAll()
        {
            const string cacheKey = "MathematicalOperatorsManager_GetAll";

            // The cached list is shared by every caller for five minutes from when it is loaded,
            // because the expiry is an absolute time. Operator changes in the database show up
            // only after that entry expires.
            return _cache.GetOrAdd(cacheKey,
                () =>
                {
                    var dal = new MathematicalOperators(_connectionString);
                    return dal.SelectAll();
                },
                DateTimeOffset.Now.AddMinutes(5));
        }

        /// <summary>
        /// Applies the known SearchFieldDataType and the matching MathematicalOperators to the Display Field.
        /// </summary>
        /// <param name="displayField">The Display Field to apply known SearchFieldDataTypes to.</param>
        public void ApplyKnownSearchFieldDataTypes(DisplayField displayField, IList<MathematicalOperator> mathematicalOperators = null)
        {
            // Callers that apply many fields can pass one list to avoid a cache lookup for each
            // field.
            if (mathematicalOperators is null)
                mathematicalOperators = this.GetAll();

            // Checks run in this order and the first match returns. A field whose type has no
            // matching populated part, or matches none of these types, is left unchanged.
            if (displayField.DisplayFieldType == DisplayFieldType.EventDetail && displayField.EventDetail is not null)
            {
                this.ApplyEventDetail(displayField.EventDetail, mathematicalOperators);
                return;
            }

            if (displayField.DisplayFieldType == DisplayFieldType.SearchField && displayField.SearchField is not null)
            {
                this.ApplySearchField(displayField.SearchField, mathematicalOperators);
                return;
            }

            if (displayField.DisplayFieldType == DisplayFieldType.EventComment && displayField.EventComment is not null)
            {
                this.ApplyEventComment(displayField.EventComment, mathematicalOperators);
                return;
            }

            if (displayField.DisplayFieldType == DisplayFieldType.MapifyField && displayField.MapifyField is not null)
            {
                this.ApplyMapifyField(displayField.MapifyField, mathematicalOperators);
                return;
            }

            if (displayField.DisplayFieldType == DisplayFieldType.CustomMetaData && displayField.CustomMetaData is not null)
            {
                ApplyCustomMetaData(displayField.CustomMetaData, mathematicalOperators);
                return;
            }
        }

        private void ApplyEventDetail(
            EventDetail eventDetail,
            IList<MathematicalOperator> mathematicalOperators)
        {
            // The data type drives every filter below, so an operator is never offered for a
            // different data type, even in the special cases.
            var dataType = eventDetail.GetKnownSearchFieldDataType();

            // Special Cases.
            if (eventDetail.Name == "EndPointDirection" ||
                eventDetail.Name == "EventDirection" ||
                eventDetail.Name == "ProcessingState")
            {
                // Keeps an operator if its name matches one of the four direction and state names,
                // or if it is a post-group operator. For example, with the same data type, "In" is
                // kept and a non-post-group "Like" is dropped.
                eventDetail.MathematicalOperators = mathematicalOperators.Where(mo =>
                                         mo.SearchFieldDataTypeId == (int)dataType &&
                                         (
                                            operatorsForDirectionAndState.Any(o => Strings.Compare(o, mo.DisplayName, true))
                                            || mo.IsPostGroup
                                         )
                                    ).ToList();
                
            }
            else if (eventDetail.Name == "LogDateTime")
            {
                // The full set for the data type, minus "Empty" and "Not Empty".
                eventDetail.MathematicalOperators = mathematicalOperators.Where(mo =>
                                         mo.SearchFieldDataTypeId == (int)dataType &&
                                         !notOperatorsForLogDateTime.Any(o => Strings.Compare(o, mo.DisplayName, true))
                                    ).ToList();
            }
            else
            {
                eventDetail.MathematicalOperators = mathematicalOperators.Where(mo =>
                                        mo.SearchFieldDataTypeId == (int)dataType
                                    ).ToList();
            }


            // A new object carrying only the id replaces any data type the detail already had.
            eventDetail.SearchFieldDataType = new SearchFieldDataType
            {
                SearchFieldDataTypeId = (int)dataType
            };
        }

        private void ApplySearchField(
            SearchField searchField,
            IList<MathematicalOperator> mathematicalOperators)
        {
            var dataType = searchField.GetKnownSearchFieldDataType();

            // Search fields get every operator of their data type, with no name-based narrowing.
            searchField.MathematicalOperators = mathematicalOperators.Where(mo =>
                                            mo.SearchFieldDataTypeId == (int)dataType
                                        ).ToList();

            // The link lookup that follows reads SearchFieldId.Value, so the field must have its
            // id set.
            searchField.SearchFieldDataType = new SearchFieldDataType
            {
                SearchFieldDataTypeId = (int)dataType
            };

            // Fetch Available Search Field Links For this Search Field.
            searchField.SearchFieldLinks = _searchFieldLinkManager.GetAllActiveBySearchFieldId(searchField.SearchFieldId.Value);
        }

        private void ApplyEventComment(
            EventComment eventComment,
            IList<MathematicalOperator> mathematicalOperators)
        {
            var dataType = eventComment.GetKnownSearchFieldDataType();

            // Special Cases.
            if (eventComment.Name == "Created")
            {
                // Created is filtered the same way as the LogDateTime event detail.
                eventComment.MathematicalOperators = mathematicalOperators.Where(mo =>
                                         mo.SearchFieldDataTypeId == (int)dataType &&
                                         !notOperatorsForLogDateTime.Any(o => Strings.Compare(o, mo.DisplayName, true))
                                    ).ToList();
            }
            else
            {
                eventComment.MathematicalOperators = mathematicalOperators.Where(mo =>
                                        mo.SearchFieldDataTypeId == (int)dataType
                                    ).ToList();
            }


            eventComment.SearchFieldDataType = new SearchFieldDataType
            {
                SearchFieldDataTypeId = (int)dataType
            };
        }

        private void ApplyMapifyField(
            MapifyField mapifyField,
            IList<MathematicalOperator> mathematicalOperators)
        {
            // MapifyFields LocationList and JourneyList are not applicable as OutputFields or Filters so only need to fetch data types for ExactMatch
            var dataType = mapifyField.GetKnownSearchFieldDataType();
            // The data type is set before the name checks so that every return path below leaves
            // it assigned.
            mapifyField.SearchFieldDataType = new SearchFieldDataType
            {
                SearchFieldDataTypeId = (int)dataType
            };

            // The ExactMatch check comes first, so ExactMatch gets only the four equality and
            // membership operators even when its data type is DateTime. These names are compared
            // with ==, so only exact spellings match, unlike the Strings.Compare checks used
            // elsewhere.
            if (mapifyField.Name == "ExactMatch")
            {
                mapifyField.MathematicalOperators = mathematicalOperators.Where(mo =>
                                         mo.SearchFieldDataTypeId == (int)dataType &&
                                        (
                                            mo.DisplayName == "="
                                            || mo.DisplayName == "<>"
                                            || mo.DisplayName == "In"
                                            || mo.DisplayName == "Not In"
                                        )
                                        ).ToList();
                return;
            }

            // Any other DateTime Mapify field loses the emptiness operators, as LogDateTime does.
            if (dataType == KnownSearchFieldDataTypes.DateTime)
            {
                mapifyField.MathematicalOperators = mathematicalOperators.Where(mo =>
                                         mo.SearchFieldDataTypeId == (int)dataType &&
                                         !notOperatorsForLogDateTime.Any(o => Strings.Compare(o, mo.DisplayName, true))
                                    ).ToList();
                return;
            }

            mapifyField.MathematicalOperators = mathematicalOperators.Where(mo =>
                                    mo.SearchFieldDataTypeId == (int)dataType
                                ).ToList();
        }

        private static void ApplyCustomMetaData(
             CustomMetaData customMetaData,
             IList<MathematicalOperator> mathematicalOperators)
        {
            // Both the data type and the picked flag come from the metadata's DataType value
            // alone.
            var dataType = CustomMetaData.GetKnownSearchFieldDataType(customMetaData.DataType);

            var isPicked = CustomMetaData.IsPickedInMapify(customMetaData.DataType);

            customMetaData.SearchFieldDataType = new SearchFieldDataType
            {
                SearchFieldDataTypeId = (int)dataType
            };

            // If its a picked, then no point in offering operators for partial/fuzzy search since all data is available as-is
            // PickedOption(s) Only get 'equalish' operators
            customMetaData.MathematicalOperators = mathematicalOperators.Where(mo =>
                                    mo.SearchFieldDataTypeId == (int)dataType
                                    &&
                                    (
                                        isPicked == false 
                                        || 
                                        operatorsForPickedCustomMetaData.Any(o => Strings.Compare(o, mo.DisplayName, true))
                                    )
                                ).ToList();
        }
    }
}
