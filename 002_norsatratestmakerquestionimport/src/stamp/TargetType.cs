/*
 * Picks the stamp class WindowAction builds; any value other than Answer or Explanations gets a
 * stem stamp.
 */
namespace norsatra.testmaker.question.import.stamp
{
    /// <summary>
    /// 盖章的试题要素：题干、答案、解析
    /// </summary>
    public enum TargetType
    {
        QuestionStem,
        Answer,
        Explanations
    }
}
