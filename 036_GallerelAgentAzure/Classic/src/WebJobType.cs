namespace Gallerel.Agent.Azure
{
    /// <summary>
    /// The kinds of Web Job, as the App Service API names them in a Web Job's type.
    /// </summary>
    public static class WebJobType
    {
        public const string Triggered = "triggered";
        public const string Continuous = "continuous";
    }
}
