using System.Globalization;

namespace System
{
    /// <summary>
    /// Date text in the gateway's format
    /// </summary>
    internal static class DateTimeExtension
    {
        private const string ISO_FORMAT = @"yyyy-MM-dd\THH:mm:ss\Z";

        /// <summary>
        /// Writes the date as yyyy-MM-ddTHH:mm:ssZ
        /// </summary>
        /// <param name="date">The date</param>
        /// <param name="toUniversalTime">Turns the date to UTC first; false keeps it as given</param>
        /// <returns>The date text</returns>
        public static string toISOString(this DateTime date, bool toUniversalTime = true)
        {
            if (toUniversalTime)
                date = date.ToUniversalTime();

            return date.ToString(ISO_FORMAT, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads what toISOString wrote
        /// </summary>
        /// <param name="date">Not used; it only carries the call</param>
        /// <param name="value">The date text</param>
        /// <param name="toUniversalTime">Reads the text as UTC; false keeps it as given</param>
        /// <returns>The date, or null for blank text</returns>
        public static DateTime? fromISOString(this DateTime date, string value, bool toUniversalTime = true)
        {
            if (string.IsNullOrWhiteSpace(value))
                return null;

            var styles = toUniversalTime ? DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal : DateTimeStyles.None;
            return DateTime.ParseExact(value, ISO_FORMAT, CultureInfo.InvariantCulture, styles);
        }
    }
}
