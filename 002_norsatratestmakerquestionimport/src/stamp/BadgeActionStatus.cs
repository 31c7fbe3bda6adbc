/*
 * Two-valued state for stamping a region, which needs a start stamp and an end stamp.
 */
namespace norsatra.testmaker.question.import.stamp
{
    /// <summary>
    /// 下一次单击要盖的章：起始章或结束章
    /// </summary>
    public enum BadgeActionStatus
    {
        StartBadge,
        EndBadge
    }
}
