/*
 * One node of the question tree: a random id, from which the bookmark names of its stem, answer
 * and explanations are derived so each region can be found again by name. Parent is skipped by
 * JSON, so serializing children carries no back reference.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace norsatra.testmaker.question.import.question
{
    /// <summary>
    /// 试卷中的一道试题：题干区域本身，以及它的答案、解析和子题
    /// </summary>
    public class PaperQuestion : QuestionElement
    {
        [JsonIgnore]
        public PaperQuestion parent;
        /// <summary>
        /// Guid format N gives 32 hex digits without hyphens, so a stem bookmark is q_ followed by
        /// those digits.
        /// </summary>
        public string questionId = Guid.NewGuid().ToString("N");
        /// <summary>
        /// 题号，如 一、1、(1)
        /// </summary>
        public string name;
        /// <summary>
        /// 完整序号，如 1、1.2；根节点为空
        /// </summary>
        public string fullIndexName = "";
        /// <summary>
        /// Zero for a new node, so the root is level 0 and nextQuestionLevel gives its children 1.
        /// </summary>
        public int questionLevel;
        public string wholeDocUrl;
        public List<PaperQuestion> children = new List<PaperQuestion>();
        public QuestionElement answer;
        public QuestionElement explanations;

        /// <summary>
        /// base(null) and setBookmarkName afterwards, because a constructor initializer cannot read
        /// the instance field questionId.
        /// </summary>
        public PaperQuestion(PaperQuestion parent) : base(null)
        {
            this.parent = parent;
            setBookmarkName("q_" + questionId);
            answer = new QuestionElement("a_" + questionId);
            explanations = new QuestionElement("e_" + questionId);
        }

        public int nextQuestionLevel()
        {
            return questionLevel + 1;
        }

        /// <summary>
        /// 第 children.Count + offset 个子题的完整序号
        /// </summary>
        public string getChildFullIndexString(int offset)
        {
            // Example: fullIndexName "1" with one child and offset 1 gives "1.2"; the root, with
            // no children, gives "1".
            string index = (children.Count + offset).ToString();
            return string.IsNullOrEmpty(fullIndexName) ? index : fullIndexName + "." + index;
        }

        public void setBookmarkName(string bookmarkName)
        {
            this.bookmarkName = bookmarkName;
        }

        public string getName()
        {
            return name;
        }

        /// <summary>
        /// 选中题干区域
        /// </summary>
        public void hightLight()
        {
            getBookmark().Select();
        }

        /// <summary>
        /// These four checks look at the question passed in, not at this.
        /// </summary>
        public bool AnswerAllHasRange(PaperQuestion question)
        {
            return question.answer.bookmarkExists();
        }

        public bool FindFirstAnswerNoHasRange(PaperQuestion question)
        {
            return !question.answer.bookmarkExists();
        }

        public bool ExplanationsAllHasRange(PaperQuestion question)
        {
            return question.explanations.bookmarkExists();
        }

        public bool FindFirstExplanationsNoHasRange(PaperQuestion question)
        {
            return !question.explanations.bookmarkExists();
        }
    }
}
