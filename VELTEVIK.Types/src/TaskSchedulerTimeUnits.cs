/*
 * Scheduler time units; none is 0, then minute 1 through month 5.
 */
namespace VELTEVIK.Types
{
    public enum TaskSchedulerTimeUnits
    {
        none,
        minute,
        hour,
        day,
        week,
        month
    }
}
