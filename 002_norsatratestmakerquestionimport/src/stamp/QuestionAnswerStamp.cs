/*
 * Stamps the answer region of a question in two clicks. The first click, handled by
 * startStampAction, inserts a start badge image and records where it sits. The second click goes
 * through the base endStamp, which inserts the end badge and bookmarks the span under the answer
 * element's bookmark name, and then AddQuestionAnswerEvent is raised. In Global mode the target is
 * the first child matched by FindFirstAnswerNoHasRange, and stamping stops once every child passes
 * AnswerAllHasRange. In Single mode the target is paperQuestion itself.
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
     * 小题选项盖章动作
     */
    public class QuestionAnswerStamp : StampOperate
    {
        /// <summary>
        /// Handlers receive Answer_Add and the question whose answer was just bookmarked; in Global
        /// mode that is the child, not the parent.
        /// </summary>
        public delegate void AddQuestionAnswerEventHandler(ActionEventType actionEventType, PaperQuestion paperQuestion);

        public event AddQuestionAnswerEventHandler AddQuestionAnswerEvent;

        public QuestionAnswerStamp(PaperQuestion paperQuestion) : base(paperQuestion)
        {

        }

        /// <summary>
        /// The base startStampAction is empty in the shown code, so all the work is done here.
        /// </summary>
        public override void startStampAction()
        {
            base.startStampAction();
            if (StampType.Global.Equals(getStampType()))
            {
                //判断试题要素是否已经录入完毕，优先录入没有录入过要素的小题
                bool allHas = paperQuestion.children.TrueForAll(paperQuestion.AnswerAllHasRange);
                if (allHas)
                {
                    //所有的试题要素都盖章完毕
                    unlistening();
                    // Returning here skips the badge insertion, so no start badge is left behind
                    // when nothing remains to stamp.
                    return;
                }
            }

            Word.Selection selection = application.Selection;
            //以下为添加图片代码
            String indexName = "";
            if (StampType.Global.Equals(getStampType()))
            {
                //在父级下面查找还没有加盖试题要素的子级
                currentChild = paperQuestion.children.Find(paperQuestion.FindFirstAnswerNoHasRange);
                // currentChild is stored so that the base endStamp bookmarks this same child when
                // the end click arrives.
                indexName = currentChild.fullIndexName;
            }
            if (StampType.Single.Equals(getStampType()))
            {
                indexName = paperQuestion.fullIndexName;
            }
            // The badge file name is built from the target type, the start status and indexName.
            String imagePath = GenerateImage.getStampImagePath(TargetType.Answer, BadgeActionStatus.StartBadge, indexName);
            Word.InlineShape inlineShape = selection.InlineShapes.AddPicture(imagePath);
            // The alt text holds the badge file name so that unlistening(false) can later match
            // and delete an unfinished start badge by pattern.
            inlineShape.AlternativeText = Path.GetFileName(imagePath);

            int start = selection.Start;
            // The range is the one character just before the selection start; for example, Start
            // 120 gives range 119..120. endStamp then opens the bookmark at 119, and
            // validInsertPoint requires the end click at 121 or later.
            this.range = document.Range(start - 1, start);
        }

        public override void endStampAction()
        {
            PaperQuestion question = endStamp(TargetType.Answer, stem => stem.answer);
            // The event is raised only after the bookmark has been added, so handlers can rely on
            // it.
            AddQuestionAnswerEvent?.Invoke(ActionEventType.Answer_Add, question);
        }

        public override void cleanStamp()
        {
            base.cleanStamp();
            // Only the answer element's bookmark is removed; the question's own bookmark and its
            // explanations stay.
            paperQuestion.answer.deleteBookmark();
            WindowAction.ActionEventCallBack(new ActionEventResult(ActionEventType.Single_Answer_Clean, paperQuestion));
        }
    }
}
