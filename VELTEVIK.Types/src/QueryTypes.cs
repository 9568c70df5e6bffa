namespace VELTEVIK.Types
{
/// <summary>
/// Defines types of VELTEVIK queries.
/// </summary>
public enum QueryTypes { SQL };
}
