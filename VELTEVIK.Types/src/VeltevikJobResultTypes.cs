/*
 * Job outcomes, from None at 0, the default, to Repeat at 6.
 */
namespace VELTEVIK.Types
{
    public enum VeltevikJobResultTypes
    {
        None,
        Cancelled,
        Skipped,
        Success,
        Warnings,
        Failed,
        Repeat
    }
}
