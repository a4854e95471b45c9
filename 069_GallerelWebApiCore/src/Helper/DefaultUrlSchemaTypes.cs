namespace Gallerel.WebAPICore.Helper
{
    /// <summary>
    /// BizTalk's generic message type names: a message logged under one of them has its real type
    /// read from its body.
    /// </summary>
    internal static class DefaultUrlSchemaTypes
    {
        internal const string Unparsed = "Unparsed Interchange";
        internal const string Serialized = "Serialized Interchange";
        internal const string BizTalkEnvelopeSchema = "http://schemas.microsoft.com/BizTalk/2003/Any#Root";
    }
}
