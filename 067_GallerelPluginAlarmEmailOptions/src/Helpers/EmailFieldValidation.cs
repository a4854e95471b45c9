namespace Gallerel.Plugin.Alarm.EmailOptions.Helpers
{
    internal static class EmailFieldValidation
    {
        /// <summary>
        /// Validation pattern to be used in frontend.
        /// </summary>
        public const string BasicEmailPattern = @"^[^\s@]+@[^\s@]+\.[^\s@]+$";
    }
}
