/*
 * Static bridge between the EO.WebBrowser page and stamping in the Word document. Register stores
 * the view and exposes four script functions; each turns its arguments into ActionEventConfig,
 * finds the target question in the add-in's tree and builds the matching stamp. Start keeps that
 * stamp in runningStamp, stopping any earlier one, so at most one listens at a time; clean and
 * select use a throwaway stamp. Stamps report back through addEvent, which serializes the result
 * into a call to the page.
 */
using EO.WebBrowser;
using norsatra.testmaker.question.import.question;
using norsatra.testmaker.question.import.stamp;
using norsatra.testmaker.question.import.utils;

namespace norsatra.testmaker.question.import.window_action
{
    /// <summary>
    /// 向页面公开盖章操作，并把盖章结果通知页面的 window.WindowAction_callBack
    /// </summary>
    public static class WindowAction
    {
        private static WebView webView;
        /// <summary>
        /// 正在监听鼠标单击的盖章动作
        /// </summary>
        private static StampOperate runningStamp;

        /// <summary>
        /// Must run before ActionEventCallBack, which otherwise throws because webView is still
        /// null.
        /// </summary>
        public static void Register(WebView webView)
        {
            WindowAction.webView = webView;
            webView.RegisterJSExtensionFunction("WindowAction_startStamp", WindowAction_startStamp);
            webView.RegisterJSExtensionFunction("WindowAction_cancelStamp", WindowAction_cancelStamp);
            webView.RegisterJSExtensionFunction("WindowAction_cleanStamp", WindowAction_cleanStamp);
            webView.RegisterJSExtensionFunction("WindowAction_selected", WindowAction_selected);
        }

        private static void WindowAction_startStamp(object sender, JSExtInvokeArgs _event)
        {
            ActionEventConfig config = (ActionEventConfig)_event;
            // A null config ends the call without touching the running stamp.
            if (config == null)
            {
                return;
            }
            runningStamp?.unlistening(false);
            runningStamp = createStamp(config);
            runningStamp.setStampType(config.stampType);
            // Single leaves the stamp non-consecutive; only Global sets it.
            runningStamp.isConsecutive = StampType.Global.Equals(config.stampType);
            runningStamp.listening();
        }

        private static void WindowAction_cancelStamp(object sender, JSExtInvokeArgs _event)
        {
            runningStamp?.unlistening(false);
            runningStamp = null;
        }

        private static void WindowAction_cleanStamp(object sender, JSExtInvokeArgs _event)
        {
            ActionEventConfig config = (ActionEventConfig)_event;
            if (config != null)
            {
                // The throwaway stamp is not stored, so a stamp already listening keeps running.
                createStamp(config).cleanStamp();
            }
        }

        private static void WindowAction_selected(object sender, JSExtInvokeArgs _event)
        {
            ActionEventConfig config = (ActionEventConfig)_event;
            if (config != null)
            {
                createStamp(config).selected();
            }
        }

        public static void ActionEventCallBack(ActionEventResult result)
        {
            // The result is written as a JSON literal into the script text passed to
            // window.WindowAction_callBack.
            webView.QueueScriptCall(string.Format("window.WindowAction_callBack({0})", JsonHelper.SerializeObject(result)));
        }

        /// <summary>
        /// questionId 为空时对根节点盖章，否则对该试题盖章
        /// </summary>
        private static StampOperate createStamp(ActionEventConfig config)
        {
            PaperQuestion root = Globals.ThisAddIn.root;
            // An id missing from the tree leaves question null, and the stamp is built for null.
            PaperQuestion question = string.IsNullOrEmpty(config.questionId) ? root : findQuestion(root, config.questionId);
            StampOperate stamp;
            switch (config.targetType)
            {
                case TargetType.Answer:
                    QuestionAnswerStamp answerStamp = new QuestionAnswerStamp(question);
                    answerStamp.AddQuestionAnswerEvent += addEvent;
                    stamp = answerStamp;
                    break;
                case TargetType.Explanations:
                    QuestionExplanationsStamp explanationsStamp = new QuestionExplanationsStamp(question);
                    explanationsStamp.AddQuestionExplanationsEvent += addEvent;
                    stamp = explanationsStamp;
                    break;
                default:
                    // Any target other than Answer or Explanations, stems included, gets a stem
                    // stamp.
                    QuestionStemStamp stemStamp = new QuestionStemStamp(question);
                    stemStamp.AddQuestionEvent += addEvent;
                    stamp = stemStamp;
                    break;
            }
            stamp.document = Globals.ThisAddIn.document;
            stamp.application = Globals.ThisAddIn.Application;
            return stamp;
        }

        private static void addEvent(ActionEventType actionEventType, PaperQuestion paperQuestion)
        {
            ActionEventCallBack(new ActionEventResult(actionEventType, paperQuestion));
        }

        private static PaperQuestion findQuestion(PaperQuestion parent, string questionId)
        {
            foreach (PaperQuestion child in parent.children)
            {
                // Depth-first: with root children A (child A1) and B, a search for B checks A,
                // then A1, then B.
                PaperQuestion found = child.questionId == questionId ? child : findQuestion(child, questionId);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
