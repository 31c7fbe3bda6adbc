/*
 * A named Word bookmark standing for one part of a question; every lookup goes to
 * Globals.ThisAddIn.document, so it works only after the add-in has loaded a document.
 */
using System.Text.RegularExpressions;
using Word = Microsoft.Office.Interop.Word;

namespace norsatra.testmaker.question.import.question
{
    /// <summary>
    /// 试题要素（题干、答案、解析）：文档中由Word书签标记的区域，以及上传后的网页地址
    /// </summary>
    public class QuestionElement
    {
        public string bookmarkName;
        public string htmlDocUrl;

        public QuestionElement(string bookmarkName)
        {
            this.bookmarkName = bookmarkName;
        }

        public bool bookmarkExists()
        {
            return Globals.ThisAddIn.document.Bookmarks.Exists(bookmarkName);
        }

        public Word.Bookmark getBookmark()
        {
            return Globals.ThisAddIn.document.Bookmarks[bookmarkName];
        }

        /// <summary>
        /// 删除区域内的起止章图片和区域的书签
        /// </summary>
        public void deleteBookmark()
        {
            if (!bookmarkExists())
            {
                return;
            }
            Word.Bookmark bookmark = getBookmark();
            foreach (Word.InlineShape inlineShape in bookmark.Range.InlineShapes)
            {
                // Matches alternative texts such as stem_start_1.png or answer_end_2.3.png; the
                // pattern is not anchored, so a longer text containing such a name matches too.
                if (inlineShape.AlternativeText != null && Regex.IsMatch(inlineShape.AlternativeText, @"(stem|answer|explanations)_(start|end)_(\d+\.)+png"))
                {
                    inlineShape.Delete();
                }
            }
            // Deleting a Word bookmark removes only the mark; the text it covered stays.
            bookmark.Delete();
        }
    }
}
