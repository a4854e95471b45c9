/*
 * Computes the sample standard deviation of a sequence of doubles, dividing the squared deviations
 * by count minus one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Plugin.SearchField.JSON.Extensions
{
    public static class Extensions
    {
        public static double StdDev(this IEnumerable<double> values)
        {
            double ret = 0;
            int count = values.Count();
            // With fewer than two values the result stays 0, which avoids dividing by zero. For
            // example, {2, 4} gives avg 3, sum 2 and sqrt(2/1) ≈ 1.414.
            if (count > 1)
            {
                //Compute the Average
                double avg = values.Average();

                //Perform the Sum of (value-avg)^2
                var sum = values.Sum(d => (d - avg) * (d - avg));

                //Put it all together
                ret = Math.Sqrt((sum) / (count - 1));
            }
            return ret;
        }
    }
}
