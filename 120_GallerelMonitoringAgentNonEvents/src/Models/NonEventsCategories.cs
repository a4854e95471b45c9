/*
 * Exposes fixed category numbers through read-only properties. All are powers of two from 1 to 64
 * except PartialIntervalSlidingWindow, which is 3.
 */
namespace Gallerel.MonitoringAgent.NonEvents.Models
{
    public static class NonEventsCategories
    {
        public static int Agent => 64;
        
        public static int FullInterval => 1;
        
        public static int PartialInterval => 2;
        
        public static int PartialIntervalSlidingWindow => 3;
        
        public static int MonthlyInterval => 4;
        
        public static int AckNak => 8;
        
        public static int PartialIntervalSlidingWindowMultipleDays => 16;
        
        public static int PartialIntervalMultipleDays => 32;
    }
}
