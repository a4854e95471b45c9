namespace Gallerel.Libraries.Common.Time
{
    public static class TimeHelper
    {
        /// <summary>
        /// Work item intervals are in milliseconds.
        /// </summary>
        public static double SecondsToMilliseconds(this double seconds)
        {
            return seconds * 1000;
        }
    }
}
