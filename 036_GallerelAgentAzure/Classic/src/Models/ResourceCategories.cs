/*
 * Names each resource category twice, as display strings in a static class and as integer ids in
 * an enum.
 */
namespace Gallerel.Agent.Azure.Models
{    
    public static class ResourceCategories
    {
        /// <summary>
        /// These are compile-time constants, so their values are baked into any assembly that uses
        /// them, and a change here takes effect there only after that assembly is rebuilt.
        /// </summary>
        public const string WEBJOBTRIGGERED   = "Web Job - Triggered";
        public const string WEBJOBCONTINUOUS  = "Web Job - Continuous";
        public const string STORAGEFILESHARE  = "Storage - File Share";
        public const string STORAGEBLOB       = "Storage - Blob Container";
        public const string STORAGEQUEUE      = "Storage - Queue";
        public const string STORAGE           = "Storage";        
        public const string AZURESUBSCRIPTION = "Azure Subscription";
        public const string AZURERESOURCEGROUP = "Azure Resource Group";
    }

    /// <summary>
    /// Ids start at 1, so the default value 0 matches no member. The member order and the
    /// subscription and resource group names differ from the string constants, and nothing here
    /// maps one set to the other.
    /// </summary>
    public enum ResourceCategoriesId : int
    {
        STORAGE           = 1,
        WEBJOBTRIGGERED   = 2,
        WEBJOBCONTINUOUS  = 3,
        STORAGEFILESHARE  = 4,
        STORAGEBLOB       = 5,
        STORAGEQUEUE      = 6,
        SUBSCRIPTION      = 7,
        RESOURCEGROUP     = 8,       
    }
}
