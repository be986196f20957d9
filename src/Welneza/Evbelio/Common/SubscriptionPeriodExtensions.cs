/*
 * Computes the end of a subscription period that starts at a given date. Every period except the
 * week adds calendar units rather than a fixed count of days.
 */
using System;

namespace Welneza.Evbelio.Common
{
    public static class SubscriptionPeriodExtensions
    {
        /// <summary>
        /// Gets the subscription period until the specified date.
        /// </summary>
        /// <param name="subscriptionPeriod">The subscription period.</param>
        /// <param name="date">The date.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentOutOfRangeException">SubscriptionPeriodType</exception>
        public static DateTime GetDateSubscriptionPeriod(this SubscriptionPeriodType subscriptionPeriod, DateTime date)
        {
            switch (subscriptionPeriod)
            {
                case SubscriptionPeriodType.Week:
                    return date.AddDays(7);
                case SubscriptionPeriodType.Month:
                    return date.AddMonths(1);
                case SubscriptionPeriodType.Month3:
                    return date.AddMonths(3);
                case SubscriptionPeriodType.Month6:
                    return date.AddMonths(6);
                case SubscriptionPeriodType.Month12:
                    return date.AddYears(1);
                case SubscriptionPeriodType.Month18:
                    // Month arithmetic clamps to the month's last day, and here the yearly step
                    // clamps first: starting on a leap day, one year gives the 28th of February,
                    // so six more months give the 28th of August, not the 29th.
                    return date.AddYears(1).AddMonths(6);
                default:
                    throw new ArgumentOutOfRangeException("SubscriptionPeriodType");
            }
        }
    }
}
