/*
 * Scheduler trigger kinds; none is 0, so an unset trigger reads none.
 */
namespace VELTEVIK.Types
{
    public enum TaskSchedulerTriggerTypes
    {
        none,
        once,
        daily,
        weekly,
        monthly
    }
}
