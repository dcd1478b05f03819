/*
 * Extension methods that report whether a date, or a nullable date, lies in the last year that
 * DateTime can represent.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;

namespace VelneLio.CommonRuntime.Helper
{
    /// <summary>
    /// A helper class with extensions/functions for <see cref="System.DateTime"/>.
    /// </summary>
    [ComVisible( true )]
    public static class DateTimeHelper
    {
        /// <summary>
        /// Checks whether or not the specified <see cref="System.DateTime"/> is nearly
        /// on its max value.
        /// </summary>
        public static bool IsNearlyMaxValue( this DateTime? dt )
        {
            // A null value becomes default(DateTime), year 1, so it returns false.
            return dt.GetValueOrDefault().IsNearlyMaxValue();
        }

        /// <summary>
        /// Checks whether or not the specified <see cref="System.DateTime"/> is nearly
        /// on its max value.
        /// </summary>
        public static bool IsNearlyMaxValue( this DateTime dt )
        {
            // Only years are compared, so any value in the year of DateTime.MaxValue returns true,
            // however early in that year.
            return dt.Date.Year >= DateTime.MaxValue.Year;
        }
    }
}
