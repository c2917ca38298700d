namespace Fendalia.Nop.Shipping.Helpers
{
    /// <summary>
    /// Calculates the next working day (skips Saturday and Sunday).
    /// </summary>
    public static class DateHelper
    {
        /// <summary>
        /// Returns the next working day (Mon–Fri) after the given base date, at midnight UTC.
        /// </summary>
        /// <param name="baseDateUtc">
        /// Base date in UTC. If null, uses current UTC time.
        /// </param>
        public static DateTime GetNextWorkingDayPickupDateUtc(DateTime? baseDateUtc = null)
        {
            // The result is always strictly after the base date and carries no time part. A Friday
            // base gives Monday; Saturday and Sunday also give Monday. Holidays are not skipped.
            var next = (baseDateUtc ?? DateTime.UtcNow).Date.AddDays(1);

            while (next.DayOfWeek == DayOfWeek.Saturday || next.DayOfWeek == DayOfWeek.Sunday)
                next = next.AddDays(1);

            return next;
        }
    }
}
