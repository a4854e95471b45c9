namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Provides constant names for Mapify.Domain MapifyField properties.
    /// Used by the filter system (ApplyMapifyFieldFilter, ApplyMapifyFieldSort) and
    /// the per-panel filter UI options endpoint to identify filterable/sortable fields.
    /// </summary>
    public static class MapifyFieldNames
    {
        /// <summary>
        /// ExactMatch is not one of the metadata fields below and stands apart from them.
        /// </summary>
        public const string ExactMatch = "ExactMatch";

        // Metadata fields (inherited from BaseEntity / BaseNameEntity)
        public const string Name = "Name";
        /// <summary>
        /// These values match the inherited entity property names, so a rename on either side needs
        /// the other.
        /// </summary>
        public const string Description = "Description";
        public const string Type = "Type";
        public const string CreatedBy = "CreatedBy";
        public const string Created = "Created";
        public const string ChangedBy = "ChangedBy";
        public const string Changed = "Changed";
    }
}
