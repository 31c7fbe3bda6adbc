/*
 * Lookup of question numbering: three levels of twenty marks each, with level counted from 1 and
 * index from 0.
 */
using System.Linq;

namespace norsatra.testmaker.question.import.question
{
    /// <summary>
    /// 各级题号：一级 一…二十，二级 1、2、3…，三级 (1)、(2)…
    /// </summary>
    public class QuestionLevelMark
    {
        private static readonly string[][] marks =
        {
            new[] { "一", "二", "三", "四", "五", "六", "七", "八", "九", "十", "十一", "十二", "十三", "十四", "十五", "十六", "十七", "十八", "十九", "二十" },
            Enumerable.Range(1, 20).Select(i => i.ToString()).ToArray(),
            Enumerable.Range(1, 20).Select(i => "(" + i + ")").ToArray()
        };

        /// <summary>
        /// level 级的第 index 个题号（index 从0开始）
        /// </summary>
        public static string getQuestionLevelMark(int level, int index)
        {
            // Example: level 3, index 0 gives "(1)"; level 1, index 10 gives "十一". A level outside
            // 1 to 3 or an index above 19 throws IndexOutOfRangeException.
            return marks[level - 1][index];
        }

        public static int getQuestionLevelMarkCount(int level)
        {
            return marks[level - 1].Length;
        }
    }
}
