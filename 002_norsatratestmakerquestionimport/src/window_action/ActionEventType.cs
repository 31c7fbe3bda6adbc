/*
 * Sent to the page inside ActionEventResult through WindowAction.ActionEventCallBack.
 */
namespace norsatra.testmaker.question.import.window_action
{
    /// <summary>
    /// 通知页面的事件类型
    /// </summary>
    public enum ActionEventType
    {
        Question_Stem_Add,
        Answer_Add,
        Explanations_Add,
        Single_Question_Stem_Clean,
        Single_Answer_Clean,
        Single_Explanations_Clean
    }
}
