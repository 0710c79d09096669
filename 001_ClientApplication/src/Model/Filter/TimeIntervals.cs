/*
 * Filter time windows from shortest to AllTime, with implicit values zero through six.
 */
namespace ClientApplication.Model.Filter
{
    public enum TimeIntervals
    {
        LastHour,
        LastDay,
        LastWeek,
        LastMonth,
        LastThreeMonths,
        LastSixMonths,
        AllTime
    }
}
