/*
 * Unit tests pinning LogDateTimeCorrelation's exact output: each builds a LogAudit whose Created
 * is a UTC DateTimeOffset, calls the method with isFrom true or false, and compares the returned
 * string. True moves six hours back and false six hours forward, and the result uses the 'u'
 * pattern ending in Z. Edge cases cover crossing midnight in both directions and inputs carrying
 * milliseconds or microseconds, which the pattern drops rather than rounds.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;

using Gallerel.Libraries.Model.Log;
using Gallerel.WebClientCore.Extensions;

using System;

namespace Gallerel.WebClientCore.Extensions.Tests
{
    [TestClass()]
    public class LogAuditExtensionTests
    {
        #region LogDateTimeCorrelation Tests

        /// <summary>
        /// 10:30:45 minus six hours gives 04:30:45 on the same day.
        /// </summary>
        [TestMethod()]
        public void LogDateTimeCorrelation_IsFromTrue_ReturnsSixHoursEarlier()
        {
            // Arrange
            var logAudit = new LogAudit
            {
                Created = new DateTimeOffset(2026, 3, 25, 10, 30, 45, TimeSpan.Zero)
            };

            // Act
            var actual = logAudit.LogDateTimeCorrelation(true);

            // Assert
            Assert.AreEqual("2026-03-25 04:30:45Z", actual);
        }

        /// <summary>
        /// 10:30:45 plus six hours gives 16:30:45 on the same day.
        /// </summary>
        [TestMethod()]
        public void LogDateTimeCorrelation_IsFromFalse_ReturnsSixHoursLater()
        {
            // Arrange
            var logAudit = new LogAudit
            {
                Created = new DateTimeOffset(2026, 3, 25, 10, 30, 45, TimeSpan.Zero)
            };

            // Act
            var actual = logAudit.LogDateTimeCorrelation(false);

            // Assert
            Assert.AreEqual("2026-03-25 16:30:45Z", actual);
        }

        /// <summary>
        /// Midnight minus six hours wraps to 18:00 of the previous day, so the date part of the
        /// string changes too.
        /// </summary>
        [TestMethod()]
        public void LogDateTimeCorrelation_IsFromTrueMidnight_ReturnsPreviousDayEvening()
        {
            // Arrange
            var logAudit = new LogAudit
            {
                Created = new DateTimeOffset(2026, 3, 25, 0, 0, 0, TimeSpan.Zero)
            };

            // Act
            var actual = logAudit.LogDateTimeCorrelation(true);

            // Assert
            Assert.AreEqual("2026-03-24 18:00:00Z", actual);
        }

        /// <summary>
        /// 18:00 plus six hours lands exactly on midnight of the next day, written as 00:00:00Z.
        /// </summary>
        [TestMethod()]
        public void LogDateTimeCorrelation_IsFromFalse18Hours_ReturnsNextDayMidnight()
        {
            // Arrange
            var logAudit = new LogAudit
            {
                Created = new DateTimeOffset(2026, 3, 25, 18, 0, 0, TimeSpan.Zero)
            };

            // Act
            var actual = logAudit.LogDateTimeCorrelation(false);

            // Assert
            Assert.AreEqual("2026-03-26 00:00:00Z", actual);
        }

        /// <summary>
        /// Shares its expected text with the first test, so the 123 milliseconds must change
        /// nothing else in the string.
        /// </summary>
        [TestMethod()]
        public void LogDateTimeCorrelation_WithFractionalSeconds_ReturnsCorrectFormat()
        {
            // Arrange
            var timestampWithMilliseconds = new DateTimeOffset(2026, 3, 25, 10, 30, 45, 123, TimeSpan.Zero);
            var logAudit = new LogAudit
            {
                Created = timestampWithMilliseconds
            };

            // Act
            var actual = logAudit.LogDateTimeCorrelation(true);

            // Assert
            // "u" format does not include milliseconds, just the time portion
            Assert.AreEqual("2026-03-25 04:30:45Z", actual);
        }

        /// <summary>
        /// This DateTimeOffset constructor also takes microseconds (456 after 123 ms); truncation
        /// still yields 16:30:45, not a rounded value.
        /// </summary>
        [TestMethod()]
        public void LogDateTimeCorrelation_IsFromFalseWithSlightlyOffsetTime_ReturnsTruncatedFormat()
        {
            // Arrange
            var logAudit = new LogAudit
            {
                Created = new DateTimeOffset(2026, 3, 25, 10, 30, 45, 123, 456, TimeSpan.Zero)
            };

            // Act
            var actual = logAudit.LogDateTimeCorrelation(false);

            // Assert
            Assert.AreEqual("2026-03-25 16:30:45Z", actual);
        }

        /// <summary>
        /// Same input and expectation as the first test, kept as a named check of the output
        /// pattern.
        /// </summary>
        [TestMethod()]
        public void LogDateTimeCorrelation_Uses_Universal_u_Format()
        {
            // Arrange
            var logAudit = new LogAudit
            {
                Created = new DateTimeOffset(2026, 3, 25, 10, 30, 45, TimeSpan.Zero)
            };

            // Act
            var actual = logAudit.LogDateTimeCorrelation(true);

            // Assert
            // "u" format produces: "yyyy-MM-dd HH:mm:ssZ" (without timezone offset, just the Z for UTC)
            Assert.AreEqual("2026-03-25 04:30:45Z", actual);
        }

        /// <summary>
        /// Again the first test's input and expectation; a UTC input makes the trailing Z match the
        /// value's own offset.
        /// </summary>
        [TestMethod()]
        public void LogDateTimeCorrelation_NoTimezoneInformation_InUsFormat()
        {
            // Arrange
            var utcTimestamp = new DateTimeOffset(2026, 3, 25, 10, 30, 45, TimeSpan.Zero);
            var logAudit = new LogAudit
            {
                Created = utcTimestamp
            };

            // Act
            var actual = logAudit.LogDateTimeCorrelation(true);

            // Assert
            // Should use "u" format which excludes timezone offset information and uses Z for UTC
            Assert.AreEqual("2026-03-25 04:30:45Z", actual);
        }

        #endregion
    }
}
