/*
 * Checks how stamps mark questions in the document: global and single stamps for stems, answers
 * and explanations, the refusal of bad insert points, child stems, the cancel, clean and select
 * page actions, and level numbering. Each fact starts from WithTwoStems, which marks two top-level
 * stems, then drives page actions and clicks. Results are read back from bookmarks named with a
 * prefix (q_, a_, e_) plus the questionId, from the badge pictures listed in document order, and
 * from the callback scripts queued for the page.
 */
using System.Linq;
using norsatra.testmaker.question.import.question;
using norsatra.testmaker.question.import.stamp;
using Xunit;

namespace tests
{
    public class MarkingTests
    {
        [Fact]
        public void GlobalStemsAddOneQuestionPerClickPair()
        {
            ImportPart part = ImportPart.WithTwoStems();

            PaperQuestion[] questions = part.addIn.root.children.ToArray();
            Assert.Equal(new[] { "一", "二" }, questions.Select(question => question.name));
            Assert.Equal(new[] { "1", "2" }, questions.Select(question => question.fullIndexName));
            // The figure lies inside the first stem, between its start and end badges.
            Assert.Equal(new[] { "stem_start_1.png", "figure", "stem_end_1.png", "stem_start_2.png", "stem_end_2.png" }, part.Badges);
            // Each "/" in the range text is an inline shape: the start badge, the figure and the
            // end badge.
            Assert.Equal("/一、计算 1 + 1 = ？//", part.document.Bookmarks["q_" + questions[0].questionId].Range.Text);
            // One Question_Stem_Add callback is sent per marked stem.
            Assert.Equal(2, part.webView.QueuedScripts.Count(script => script.StartsWith("window.WindowAction_callBack({\"type\":\"Question_Stem_Add\"")));
        }

        [Fact]
        public void GlobalAnswersAndExplanationsGoToTheFirstQuestionWithoutOne()
        {
            ImportPart part = ImportPart.WithTwoStems();
            PaperQuestion[] questions = part.addIn.root.children.ToArray();

            part.Page("WindowAction_startStamp", "{'stampType':'Global','targetType':'Answer'}");
            part.ClickAround("答案：2");
            // The second answer pair goes to the second question, the next one without an answer.
            part.ClickAround("答案：4");
            // With both questions answered, further answer-mode clicks have no target and add no
            // badge, so the second explanation text stays unmarked.
            part.document.Click(part.Text.Length - 1);
            part.ClickAround("解析：二加二等于四。");
            // Switching to explanations gives the first question its explanation, since it is the
            // first without one.
            part.Page("WindowAction_startStamp", "{'stampType':'Global','targetType':'Explanations'}");
            part.ClickAround("解析：一加一等于二。");

            Assert.Equal("/答案：2/", part.document.Bookmarks["a_" + questions[0].questionId].Range.Text);
            Assert.Equal("/答案：4/", part.document.Bookmarks["a_" + questions[1].questionId].Range.Text);
            Assert.Equal("/解析：一加一等于二。/", part.document.Bookmarks["e_" + questions[0].questionId].Range.Text);
            Assert.False(questions[1].explanations.bookmarkExists());
            // Badges follow document order and carry the question's number, not the order of
            // marking: answer 1, explanation 1, then answer 2.
            Assert.Equal(new[] { "answer_start_1.png", "answer_end_1.png", "explanations_start_1.png", "explanations_end_1.png", "answer_start_2.png", "answer_end_2.png" },
                part.Badges.Where(badge => !badge.StartsWith("stem_") && badge != "figure"));
        }

        [Fact]
        public void SingleMarksOnlyTheQuestionWithThatId()
        {
            ImportPart part = ImportPart.WithTwoStems();
            PaperQuestion second = part.addIn.root.children[1];

            // A single stamp carries a questionId and marks only that question, so the later
            // clicks around 答案：2 leave the first question unanswered.
            part.Page("WindowAction_startStamp", "{'stampType':'Single','targetType':'Answer','questionId':'" + second.questionId + "'}");
            part.ClickAround("答案：4");
            part.ClickAround("答案：2");

            Assert.Equal("/答案：4/", second.answer.getBookmark().Range.Text);
            Assert.False(part.addIn.root.children[0].answer.bookmarkExists());
            Assert.Contains("\"type\":\"Answer_Add\"", part.webView.QueuedScripts.Last());
        }

        [Fact]
        public void ClicksInsideAMarkedRegionOrBeforeTheStartBadgeAreRefused()
        {
            ImportPart part = ImportPart.WithTwoStems();
            // Cancelling first stops the page's own stamp, so the stamp built below is the only
            // one reacting to clicks.
            part.Page("WindowAction_cancelStamp", "{}");
            QuestionAnswerStamp stamp = new QuestionAnswerStamp(part.addIn.root) { document = part.document, application = part.addIn.Application };
            stamp.setStampType(StampType.Global);

            Assert.False(stamp.validInsertPoint(part.Text.IndexOf("计算 1")));
            // Position 0 lies before the first stem's start badge and is refused, like a point
            // inside the stem text.
            Assert.False(stamp.validInsertPoint(0));
            int answer = part.Text.IndexOf("答案：2");
            Assert.True(stamp.validInsertPoint(answer));

            stamp.listening();
            // The click inserts a start badge at the answer position; that position and the one
            // right after the badge are then refused, while one character further is accepted.
            part.document.Click(answer);
            Assert.False(stamp.validInsertPoint(answer));
            Assert.False(stamp.validInsertPoint(answer + 1));
            Assert.True(stamp.validInsertPoint(answer + 2));
        }

        [Fact]
        public void ChildStemsAreMarkedInsideTheirParentsRegionOnly()
        {
            ImportPart part = ImportPart.WithTwoStems();
            PaperQuestion first = part.addIn.root.children[0];

            part.Page("WindowAction_startStamp", "{'stampType':'Global','targetType':'QuestionStem','questionId':'" + first.questionId + "'}");
            // The child stem lies inside its parent's region, so no warning box appears and
            // DismissMessageBox returns null.
            Assert.Null(ImportPart.DismissMessageBox(() => part.ClickAround("计算 1 + 1 = ？")));

            PaperQuestion child = Assert.Single(first.children);
            Assert.Equal("/计算 1 + 1 = ？/", child.getBookmark().Range.Text);
            // The child's badges, numbered 1.1, sit inside the parent's start and end badges.
            Assert.Equal(new[] { "stem_start_1.png", "stem_start_1.1.png", "stem_end_1.1.png", "figure", "stem_end_1.png" }, part.Badges.Take(5));
            QuestionStemStamp stamp = new QuestionStemStamp(first) { document = part.document, application = part.addIn.Application };
            stamp.setStampType(StampType.Global);
            // A stamp for the first question refuses points inside the second question's text.
            Assert.False(stamp.validInsertPoint(part.Text.IndexOf("计算 2")));
        }

        [Fact]
        public void CancelCleanAndSelect()
        {
            ImportPart part = ImportPart.WithTwoStems();
            PaperQuestion first = part.addIn.root.children[0];
            PaperQuestion second = part.addIn.root.children[1];

            part.Page("WindowAction_startStamp", "{'stampType':'Global','targetType':'Answer'}");
            // A single click places only the start badge; cancelling removes that half-made mark.
            part.document.Click(part.Text.IndexOf("答案：2"));
            Assert.Contains("answer_start_1.png", part.Badges);
            part.Page("WindowAction_cancelStamp", "{}");
            Assert.DoesNotContain("answer_start_1.png", part.Badges);

            // Cleaning the first stem removes its bookmark and both its badges but keeps the
            // figure.
            part.Page("WindowAction_cleanStamp", "{'targetType':'QuestionStem','questionId':'" + first.questionId + "'}");
            Assert.False(first.bookmarkExists());
            Assert.Equal(new[] { "figure", "stem_start_2.png", "stem_end_2.png" }, part.Badges);
            Assert.StartsWith("window.WindowAction_callBack({\"type\":\"Single_Question_Stem_Clean\"", part.webView.QueuedScripts.Last());

            part.Page("WindowAction_selected", "{'targetType':'QuestionStem','questionId':'" + second.questionId + "'}");
            // Selecting a question puts its bookmark range into Word's selection.
            Assert.Equal(second.getBookmark().Range.Text, part.addIn.Application.Selection.Range.Text);
        }

        [Fact]
        public void LevelMarksAndChildIndexes()
        {
            // The index is zero-based and the level picks the style: level 1 gives Chinese
            // numerals (0 gives 一, 19 gives 二十), level 2 plain digits, level 3 digits in
            // parentheses.
            Assert.Equal(new[] { "一", "二十", "1", "20", "(1)", "(20)" }, new[]
            {
                QuestionLevelMark.getQuestionLevelMark(1, 0), QuestionLevelMark.getQuestionLevelMark(1, 19),
                QuestionLevelMark.getQuestionLevelMark(2, 0), QuestionLevelMark.getQuestionLevelMark(2, 19),
                QuestionLevelMark.getQuestionLevelMark(3, 0), QuestionLevelMark.getQuestionLevelMark(3, 19)
            });
            Assert.Equal(20, QuestionLevelMark.getQuestionLevelMarkCount(1));

            // The root has no parent and no children and gives "1" with no prefix, while a child
            // named "1" that already holds one child gives "1.2", so the number counts the
            // existing children.
            PaperQuestion root = new PaperQuestion(null);
            Assert.Equal("1", root.getChildFullIndexString(1));
            PaperQuestion child = new PaperQuestion(root) { fullIndexName = "1" };
            child.children.Add(new PaperQuestion(child));
            Assert.Equal("1.2", child.getChildFullIndexString(1));
        }
    }
}
