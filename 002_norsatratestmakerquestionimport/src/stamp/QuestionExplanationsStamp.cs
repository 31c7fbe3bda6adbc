/*
 * Stamps the explanation region of a question. It runs the same two-click flow as the answer
 * stamp, but uses explanation predicates, the explanation badge images and the explanations
 * element's bookmark. The start click in startStampAction places the badge and remembers its
 * one-character range. The end click in endStampAction lets the base endStamp bookmark from that
 * range to the click, then raises AddQuestionExplanationsEvent. Global mode walks the parent's
 * children in the order chosen by FindFirstExplanationsNoHasRange and stops listening when
 * ExplanationsAllHasRange holds for all of them. Single mode stamps paperQuestion directly.
 */
using norsatra.testmaker.question.import.question;
using norsatra.testmaker.question.import.utils;
using norsatra.testmaker.question.import.window_action;
using System;
using Word = Microsoft.Office.Interop.Word;
using System.IO;

namespace norsatra.testmaker.question.import.stamp
{
    /**
     * 小题解析盖章动作
     */
    public class QuestionExplanationsStamp : StampOperate
    {
        /// <summary>
        /// The question passed is the one whose explanations were bookmarked: the picked child in
        /// Global mode, or paperQuestion in Single mode.
        /// </summary>
        public delegate void AddQuestionExplanationsEventHandler(ActionEventType actionEventType, PaperQuestion paperQuestion);

        public event AddQuestionExplanationsEventHandler AddQuestionExplanationsEvent;

        public QuestionExplanationsStamp(PaperQuestion paperQuestion) : base(paperQuestion)
        {

        }

        public override void startStampAction()
        {
            base.startStampAction();
            if (StampType.Global.Equals(getStampType()))
            {
                //判断试题要素是否已经录入完毕，优先录入没有录入过要素的小题
                bool allHas = paperQuestion.children.TrueForAll(paperQuestion.ExplanationsAllHasRange);
                if (allHas)
                {
                    //所有的试题要素都盖章完毕
                    unlistening();
                    return;
                }
            }
            Word.Selection selection = application.Selection;
            //以下为添加图片代码
            String indexName = "";
            if (StampType.Global.Equals(getStampType()))
            {
                //在父级下面查找还没有加盖试题要素的子级
                currentChild = paperQuestion.children.Find(paperQuestion.FindFirstExplanationsNoHasRange);
                indexName = currentChild.fullIndexName;
            }
            if (StampType.Single.Equals(getStampType()))
            {
                indexName = paperQuestion.fullIndexName;
            }
            // TargetType.Explanations selects the explanation badge for the start image, and
            // indexName labels it with the target question's full index.
            String imagePath = GenerateImage.getStampImagePath(TargetType.Explanations, BadgeActionStatus.StartBadge, indexName);
            Word.InlineShape inlineShape = selection.InlineShapes.AddPicture(imagePath);
            inlineShape.AlternativeText = Path.GetFileName(imagePath);

            int start = selection.Start;
            // The single character before the selection start becomes range; endStamp uses
            // range.Start as the bookmark start, and validInsertPoint uses range.End to reject end
            // clicks that are too close.
            this.range = document.Range(start - 1, start);
        }

        public override void endStampAction()
        {
            PaperQuestion question = endStamp(TargetType.Explanations, stem => stem.explanations);
            AddQuestionExplanationsEvent?.Invoke(ActionEventType.Explanations_Add, question);
        }

        public override void cleanStamp()
        {
            base.cleanStamp();
            // Only the explanations bookmark is dropped, and WindowAction is told with
            // Single_Explanations_Clean so the UI can react.
            paperQuestion.explanations.deleteBookmark();
            WindowAction.ActionEventCallBack(new ActionEventResult(ActionEventType.Single_Explanations_Clean, paperQuestion));
        }
    }
}
