/*
 * Unit tests for TimeIntervalsToJsonFriendlyArray, each building a LogView with an inline
 * TimeIntervalConfig and comparing the full returned string. They fix the literal's exact shape,
 * including the space after each comma inside an object and none between objects, and the order
 * produced by sorting on Unit then Quantity. Two tests cover the empty outputs: an empty interval
 * list and a null config both give [].
 */
using System.Collections.Generic;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Gallerel.Libraries.Model.Config;
using Gallerel.WebClientCore.Extensions;

namespace Gallerel.WebClientCore.Extensions.Tests
{
    [TestClass()]
    public class MessageViewExtensionTests
    {
        #region TimeIntervalsToJsonFriendlyArray Tests

        /// <summary>
        /// One interval renders as {TimeIntervalId:1, Quantity:5, Unit:'Minutes'}: keys unquoted,
        /// the unit's name in single quotes.
        /// </summary>
        [TestMethod()]
        public void TimeIntervalsToJsonFriendlyArray_WithOneTimeInterval_ReturnsStringifiedArray()
        {
            // Arrange
            var logView = new LogView
            {
                TimeIntervalConfig = new TimeIntervalConfig
                {
                    TimeIntervals = new List<TimeInterval>
                    {
                        new TimeInterval { TimeIntervalId = 1, Quantity = 5, Unit = TimeUnit.Minutes }
                    }
                }
            };

            // Act
            var actual = logView.TimeIntervalsToJsonFriendlyArray();

            // Assert
            Assert.IsNotNull(actual);
            // ToString on the HtmlString returns the raw text, so the comparison covers every
            // character, spaces included.
            Assert.AreEqual("[{TimeIntervalId:1, Quantity:5, Unit:'Minutes'}]", actual.ToString());
        }

        /// <summary>
        /// Two Hours entries test the secondary sort: quantity 2 (id 3) must come before quantity
        /// 10 (id 2), even though the list holds them the other way round.
        /// </summary>
        [TestMethod()]
        public void TimeIntervalsToJsonFriendlyArray_WithMultipleTimeIntervals_ReturnsSortedByUnitThenByQuantity()
        {
            // Arrange
            var logView = new LogView
            {
                TimeIntervalConfig = new TimeIntervalConfig
                {
                    TimeIntervals = new List<TimeInterval>
                    {
                        new TimeInterval { TimeIntervalId = 2, Quantity = 10, Unit = TimeUnit.Hours },
                        new TimeInterval { TimeIntervalId = 1, Quantity = 5, Unit = TimeUnit.Minutes },
                        new TimeInterval { TimeIntervalId = 3, Quantity = 2, Unit = TimeUnit.Hours },
                        new TimeInterval { TimeIntervalId = 4, Quantity = 1, Unit = TimeUnit.Days }
                    }
                }
            };

            // Act
            var actual = logView.TimeIntervalsToJsonFriendlyArray();

            // Assert
            Assert.IsNotNull(actual);
            // Should be sorted: Minutes(5), then Hours(2), then Hours(10), then Days(1)
            Assert.AreEqual("[{TimeIntervalId:1, Quantity:5, Unit:'Minutes'},{TimeIntervalId:3, Quantity:2, Unit:'Hours'},{TimeIntervalId:2, Quantity:10, Unit:'Hours'},{TimeIntervalId:4, Quantity:1, Unit:'Days'}]", actual.ToString());
        }

        /// <summary>
        /// An empty list fails the Count &gt; 0 guard, so Aggregate, which would throw on an empty
        /// sequence, is never reached.
        /// </summary>
        [TestMethod()]
        public void TimeIntervalsToJsonFriendlyArray_WithEmptyTimeIntervals_ReturnsEmptyArray()
        {
            // Arrange
            var logView = new LogView
            {
                TimeIntervalConfig = new TimeIntervalConfig
                {
                    TimeIntervals = new List<TimeInterval>()
                }
            };

            // Act
            var actual = logView.TimeIntervalsToJsonFriendlyArray();

            // Assert
            Assert.IsNotNull(actual);
            // The brackets are added outside the guard, so an empty items string still yields a
            // valid empty array.
            Assert.AreEqual("[]", actual.ToString());
        }

        /// <summary>
        /// A null config is caught by the null check before TimeIntervals is touched.
        /// </summary>
        [TestMethod()]
        public void TimeIntervalsToJsonFriendlyArray_WithNullTimeIntervalConfig_ReturnsEmptyArray()
        {
            // Arrange
            var logView = new LogView
            {
                TimeIntervalConfig = null
            };

            // Act
            var actual = logView.TimeIntervalsToJsonFriendlyArray();

            // Assert
            Assert.IsNotNull(actual);
            // The null config yields the same [] as an empty list, so the script side cannot tell
            // the two apart.
            Assert.AreEqual("[]", actual.ToString());
        }

        /// <summary>
        /// The input lists Weeks before Months but the expected output swaps them, so the test pins
        /// the ordering OrderBy derives from TimeUnit itself, not the list order.
        /// </summary>
        [TestMethod()]
        public void TimeIntervalsToJsonFriendlyArray_WithDifferentTimeUnits_SortsCorrectly()
        {
            // Arrange
            var logView = new LogView
            {
                TimeIntervalConfig = new TimeIntervalConfig
                {
                    TimeIntervals = new List<TimeInterval>
                    {
                        new TimeInterval { TimeIntervalId = 1, Quantity = 1, Unit = TimeUnit.Days },
                        new TimeInterval { TimeIntervalId = 2, Quantity = 2, Unit = TimeUnit.Weeks },
                        new TimeInterval { TimeIntervalId = 3, Quantity = 3, Unit = TimeUnit.Months }
                    }
                }
            };

            // Act
            var actual = logView.TimeIntervalsToJsonFriendlyArray();

            // Assert
            var expected = "[{TimeIntervalId:1, Quantity:1, Unit:'Days'},{TimeIntervalId:3, Quantity:3, Unit:'Months'},{TimeIntervalId:2, Quantity:2, Unit:'Weeks'}]";
            // Ids in the expected text go 1, 3, 2, showing that entries are reordered while each
            // keeps its own id and quantity.
            Assert.AreEqual(expected, actual.ToString());
        }
        #endregion
    }
}
