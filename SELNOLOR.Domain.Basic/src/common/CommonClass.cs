namespace SELNOLOR.Domain.Basic.common
{
    /// <summary>
    /// Shared helpers of the service; the service keeps one instance and uses none of its members yet.
    /// </summary>
    public class CommonClass
    {
    }
}
