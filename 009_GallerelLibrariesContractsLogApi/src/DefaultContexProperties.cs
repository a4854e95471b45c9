/*
 * Holds string keys for message properties, each written as a namespace, a hash sign and a
 * property name. Every key except two uses the IM.DefaultProperties/1.0 namespace. The two whose
 * names end in FromBizTalk use the BizTalk system-properties namespace instead. All members are
 * static, so callers read them through the type name without an instance.
 */
namespace Gallerel.Libraries.Contracts.LogApi.Data
{
    /// <summary>
    /// A struct with no instance fields: a default instance carries no data, and the keys are
    /// reached only as static members.
    /// </summary>
    public struct DefaultContexProperties
    {
        public static string InterchangeID = "IM.DefaultProperties/1.0#InterchangeID";
        /// <summary>
        /// This has the same property name, InterchangeID, as the key above but a different
        /// namespace, so the two key strings never compare equal.
        /// </summary>
        public static string InterchangeIDFromBizTalk = "http://schemas.microsoft.com/BizTalk/2003/system-properties#InterchangeID";
        public static string MessageTypeName = "IM.DefaultProperties/1.0#MessageTypeName";
        /// <summary>
        /// Ends in MessageType rather than MessageTypeName, so this key cannot be derived from
        /// MessageTypeName by swapping the namespace alone.
        /// </summary>
        public static string MessageTypeNameFromBizTalk = "http://schemas.microsoft.com/BizTalk/2003/system-properties#MessageType";
        public static string MessageTypeExtractFromBody = "IM.DefaultProperties/1.0#MessageTypeExtractFromBody";
        public static string RepositoryBinding = "IM.DefaultProperties/1.0#RepositoryBinding";
        public static string IntegrationName = "IM.DefaultProperties/1.0#IntegrationName";
        public static string ServiceName = "IM.DefaultProperties/1.0#ServiceName";
        public static string ServiceSystemName = "IM.DefaultProperties/1.0#ServiceSystemName";
        public static string ServiceDirection = "IM.DefaultProperties/1.0#ServiceDirection";
        public static string ExternalServiceRelationName = "IM.DefaultProperties/1.0#ExternalServiceRelationName";
        public static string ExternalServiceRelationSystemName = "IM.DefaultProperties/1.0#ExternalServiceRelationSystemName";
        public static string InternalServiceRelationName = "IM.DefaultProperties/1.0#InternalServiceRelationName";
        public static string InternalServiceRelationDirection = "IM.DefaultProperties/1.0#InternalServiceRelationDirection";
        public static string ContractName = "IM.DefaultProperties/1.0#ContractName";
        public static string ContractSystemName = "IM.DefaultProperties/1.0#ContractSystemName";
        public static string LogText = "IM.DefaultProperties/1.0#LogText";
        public static string LogStatusId = "IM.DefaultProperties/1.0#LogStatusId";
        public static string SourceName = "IM.DefaultProperties/1.0#SourceName";
        public static string DestinationName = "IM.DefaultProperties/1.0#DestinationName";
        public static string ApplicationInterchangeId = "IM.DefaultProperties/1.0#ApplicationInterchangeId";
        public static string ProcessingServerName = "IM.DefaultProperties/1.0#ProcessingServerName";
        public static string Filename = "IM.DefaultProperties/1.0#Filename";
        public static string FullFilePath = "IM.DefaultProperties/1.0#FullFilePath";
    }
}
