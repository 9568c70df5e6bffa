/*
 * Day counters for the task scheduler; first is 0 and last is 4.
 */
namespace VELTEVIK.Types
{
    public enum VeltevikTaskSchedulerDayCounters
    {
        first,
        second,
        third,
        forth,
        last
    }
}
