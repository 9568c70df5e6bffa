/*
 * Monthly day choice modes for the scheduler; none is 0, the default.
 */
namespace VELTEVIK.Types
{
    public enum TaskSchedulerMonthlyDaysChoiceTypes
    {
        none,
        manual,
        automatic
    }
}
