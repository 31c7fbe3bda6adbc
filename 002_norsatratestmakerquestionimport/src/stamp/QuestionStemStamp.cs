/*
 * Stamps question stems, which define the question regions themselves. In Global mode each start
 * click creates a new child of paperQuestion at the next question level, names it from
 * QuestionLevelMark, and gives it a "q_" bookmark name. The end click bookmarks the stamped span
 * and only then appends the child to paperQuestion.children. In Single mode the existing
 * paperQuestion is re-stamped. AddQuestionEvent reports each finished stem, cleanStamp removes the
 * question's bookmark, and selected highlights the question.
 */
using norsatra.testmaker.question.import.question;
using norsatra.testmaker.question.import.utils;
using norsatra.testmaker.question.import.window_action;
using System;
using System.Linq;
using Word = Microsoft.Office.Interop.Word;
using System.IO;

namespace norsatra.testmaker.question.import.stamp
{
    /**
     * 小题题干盖章动作
     */
    public class QuestionStemStamp : StampOperate
    {
        public delegate void AddQuestionEventHandler(ActionEventType actionEventType, PaperQuestion paperQuestion);

        public event AddQuestionEventHandler AddQuestionEvent;

        public QuestionStemStamp(PaperQuestion paperQuestion) : base(paperQuestion)
        {

        }

        public override void startStampAction()
        {
            base.startStampAction();
            // Stamping stops once the number of children reaches the number of marks available for
            // the next level, so no child is created past the last mark.
            if (StampType.Global.Equals(type) && paperQuestion.children.Count >= QuestionLevelMark.getQuestionLevelMarkCount(paperQuestion.nextQuestionLevel()))
            {
                unlistening();
            }
            else
            {
                Word.Selection selection = application.Selection;
                //以下为添加图片代码
                String stemString = "";
                if (StampType.Global.Equals(getStampType()))
                {
                    // The new child exists only in currentChild until endStampAction adds it, so a
                    // start click that is never finished leaves children unchanged.
                    currentChild = new PaperQuestion(paperQuestion);
                    currentChild.questionLevel = paperQuestion.nextQuestionLevel();
                    // The mark index is the current child count; for example, with 2 existing
                    // children the new child gets the mark at index 2.
                    currentChild.name = QuestionLevelMark.getQuestionLevelMark(currentChild.questionLevel, paperQuestion.children.Count);
                    currentChild.fullIndexName = paperQuestion.getChildFullIndexString(1);
                    // The "q_" prefix is one of the three prefixes that the base class's bookmark
                    // regex recognises when it checks click positions against existing questions.
                    currentChild.setBookmarkName("q_" + currentChild.questionId);
                    stemString = currentChild.fullIndexName;
                }
                if (StampType.Single.Equals(getStampType()))
                {
                    stemString = paperQuestion.fullIndexName;
                }
                // The stem badge is labelled with the new child's full index in Global mode, or
                // with the existing question's full index in Single mode.
                String imagePath = GenerateImage.getStampImagePath(TargetType.QuestionStem, BadgeActionStatus.StartBadge, stemString);
                Word.InlineShape inlineShape = selection.InlineShapes.AddPicture(imagePath);
                inlineShape.AlternativeText = Path.GetFileName(imagePath);

                int start = selection.Start;
                this.range = document.Range(start - 1, start);
            }
        }

        public override void endStampAction()
        {
            // The selector returns the question itself, so the bookmark takes the question's own
            // name, the "q_" name set above in Global mode.
            PaperQuestion question = endStamp(TargetType.QuestionStem, stem => stem);
            if (StampType.Global.Equals(getStampType()))
            {
                // The child is appended only here, after its bookmark exists, so the next start
                // click computes the mark and count from an updated list.
                paperQuestion.children.Add(question);
            }
            AddQuestionEvent?.Invoke(ActionEventType.Question_Stem_Add, question);
        }

        public override void cleanStamp()
        {
            base.cleanStamp();
            // The question's own bookmark is deleted rather than an element's bookmark, because
            // the stem bookmark is the question region.
            paperQuestion.deleteBookmark();
            WindowAction.ActionEventCallBack(new ActionEventResult(ActionEventType.Single_Question_Stem_Clean, paperQuestion));
        }

        public override void selected()
        {
            this.paperQuestion.hightLight();
        }
    }
}
