/*
 * Data service outcomes; None is 0, the default, and Failed is 3.
 */
namespace VELTEVIK.Types
{
    public enum VeltevikDataServiceResultTypes
    {
        None,
        Cancelled,
        Success,
        Failed
    }
}
