namespace Gallerel.Plugin.SearchField.XPath.XPathTools
{
    /// <summary>
    /// Names an attribute to write as a predicate in a suggested XPath; an empty name stands for
    /// every attribute, written with an empty value for the user to fill in.
    /// </summary>
    public class XPathSetting
    {
        public string AttributeName { get; set; }
    }
}
