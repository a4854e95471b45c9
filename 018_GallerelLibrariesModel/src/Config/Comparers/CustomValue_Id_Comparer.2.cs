/*
 * Defines three CustomValue comparers: one inheriting Standard_Id_Comparer unchanged, a data
 * comparer that ignores Id, and one that matches by Value only. The data comparer's constructor
 * flag switches between two modes. In type-aware mode the type ids must match and file content
 * counts only for attachments; in plain mode file content always counts. GetHashCode follows the
 * same switch, so equal values hash alike.
 */
namespace Gallerel.Libraries.Model.Config.Comparers
{
    public class CustomValue_Id_Comparer : Standard_Id_Comparer
    {
        // Nothing specific in here.
        // The default Standard_Id_Comparer is used to compare Id.
    }

    public class CustomValue_Data_Comparer : IEqualityComparer<CustomValue>
    {
        /// <summary>
        /// Set once in the constructor; Equals and GetHashCode both branch on it and must keep
        /// branching the same way.
        /// </summary>
        private readonly bool _includeCustomValueType;

        public CustomValue_Data_Comparer(bool includeCustomValueType)
        {
            _includeCustomValueType = includeCustomValueType;
        }

        public bool Equals(CustomValue x, CustomValue y)
        {
            if (Object.ReferenceEquals(x, y))
                return true;

            if (x is null || y is null)
                return false;

            // Ignore Id

            if (string.Compare(x.Value, y.Value, false) != 0)
                return false;

            // string.Compare with ignoreCase false is case-sensitive, treats two nulls as equal,
            // and orders null before any string.
            if (string.Compare(x.Description, y.Description, false) != 0)
                return false;

            if (string.Compare(x.WebSite, y.WebSite, false) != 0)
                return false;

            if (_includeCustomValueType && x.ValueType.CustomFieldTypeId != y.ValueType.CustomFieldTypeId)
                return false;

            // The type ids are known to be equal here, so checking x alone is enough; two
            // attachments with different FileBase64 are unequal, while non-attachment values
            // ignore it.
            if (_includeCustomValueType && x.ValueType.CustomFieldTypeId == (int)Enums.CustomFieldTypeEnum.Attachment)
                if (string.Compare(x.FileBase64, y.FileBase64, false) != 0)
                    return false;

            // In plain mode, file content is compared for every value regardless of its type.
            if (!_includeCustomValueType && string.Compare(x.FileBase64, y.FileBase64, false) != 0)
                return false;

            if (x.IsDeleted != y.IsDeleted)
                return false;

            if (x.IsActive != y.IsActive)
                return false;

            return true;
        }

        public int GetHashCode(CustomValue obj)
        {
            if (obj == null)
                return 0;

            unchecked
            {
                var hash = (int)2166136261;

                // Ignore Id

                hash = (hash * 16777619) ^ (obj.Value != null ? obj.Value.GetHashCode() : -1);
                // Each null field adds its own constant, -1, -2 or -3, so a null Value and a null
                // Description mix into the hash differently.
                hash = (hash * 16777619) ^ (obj.Description != null ? obj.Description.GetHashCode() : -2);
                hash = (hash * 16777619) ^ (obj.WebSite != null ? obj.WebSite.GetHashCode() : -3);
                hash = (hash * 16777619) ^ obj.IsDeleted.GetHashCode();
                hash = (hash * 16777619) ^ obj.IsActive.GetHashCode();

                if (_includeCustomValueType)
                {
                    hash = (hash * 16777619) ^ obj.ValueType.CustomFieldTypeId.GetHashCode();

                    if (obj.ValueType.CustomFieldTypeId == (int)Enums.CustomFieldTypeEnum.Attachment)
                        hash = (hash * 16777619) ^ (obj.FileBase64 != null ? obj.FileBase64.GetHashCode() : -1);

                    // Returning early keeps FileBase64 out of the hash for non-attachments in
                    // type-aware mode, matching Equals.
                    return hash;
                }

                hash = (hash * 16777619) ^ (obj.FileBase64 != null ? obj.FileBase64.GetHashCode() : -1);

                return hash;
            }
        }
    }

    public class CustomValue_SelectedValue_Comparer : IEqualityComparer<CustomValue>
    {
        public bool Equals(CustomValue x, CustomValue y)
        {
            if (Object.ReferenceEquals(x, y))
                return true;

            if (x is null || y is null)
                return false;

            // Only Value decides, case-sensitively; Id, description and flags are ignored.
            return string.Compare(x.Value, y.Value, false) == 0;
        }

        public int GetHashCode(CustomValue obj)
        {
            if (obj == null)
                return 0;

            if (obj.Value == null)
                return -1;

            return obj.Value.GetHashCode();
        }
    }
}
