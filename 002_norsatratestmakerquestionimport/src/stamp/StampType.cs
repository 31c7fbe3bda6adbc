/*
 * WindowAction makes a stamp consecutive only for Global.
 */
namespace norsatra.testmaker.question.import.stamp
{
    /// <summary>
    /// Global：依次标记父级下的所有子题；Single：只标记指定的一道题
    /// </summary>
    public enum StampType
    {
        Global,
        Single
    }
}
