/*
 * Runs the click-driven stamping shared by the stem, answer and explanation stamps. listening
 * hooks a global window-message event and the document's SelectionChange. messagesEvent records
 * the latest message, and SelectionEventHandler acts only on a left-button click that leaves an
 * insertion point. Each valid click is passed to stampAction, which alternates actionStatus
 * between StartBadge and EndBadge and calls the subclass's startStampAction or endStampAction. The
 * start step stores range and, in Global mode, currentChild; endStamp reads both to insert the end
 * badge and add a bookmark from range.Start to the click. validInsertPoint and findOptimalBookmark
 * check each click against the existing "a_", "q_" and "e_" bookmarks so that question regions
 * nest correctly.
 */
using norsatra.testmaker.question.import.question;
using norsatra.testmaker.question.import.utils;
using norsatra.testmaker.question.import.window_action;
using System;
using System.Text.RegularExpressions;
using Word = Microsoft.Office.Interop.Word;
using Tools = Microsoft.Office.Tools.Word;
using System.Windows.Forms;
using System.IO;
using WindowMessages = norsatra.testmaker.question.import.utils.SafeNativeMethods.WindowMessages;

namespace norsatra.testmaker.question.import.stamp
{
    public abstract class StampOperate
    {
        /// <summary>
        /// The range is set by the start step to the start badge's character and read by endStamp
        /// and validInsertPoint; unlistening resets it to null.
        /// </summary>
        public Word.Range range;
        public Tools.Document document;
        public Word.Application application;
        /// <summary>
        /// Decides whether the next click places a start or an end badge; switchStampAction flips
        /// it after each handled click.
        /// </summary>
        protected BadgeActionStatus actionStatus;

        protected PaperQuestion paperQuestion;
        protected StampType type;
        /// <summary>
        /// Holds the last window message reported by the hook. SelectionEventHandler reads it and
        /// resets it to EMPTY.
        /// </summary>
        public WindowMessages eventName;
        /// <summary>
        /// When true, a finished end badge does not stop listening, so further stamps can follow
        /// without re-arming.
        /// </summary>
        public Boolean isConsecutive = false;
        /// <summary>
        /// Records the start click's position, taken before the badge is inserted, so the end click
        /// can scan the span between the two clicks for bookmarks.
        /// </summary>
        public int startPostion;

        /// <summary>
        /// The child being stamped in Global mode; endStamp uses it in place of paperQuestion.
        /// </summary>
        public PaperQuestion currentChild;

        public StampOperate(PaperQuestion paperQuestion)
        {
            this.paperQuestion = paperQuestion;
        }

        /// <summary>
        /// Each call handles one click. The status is switched after the subclass action runs, so
        /// the action sees the status that the click was made under.
        /// </summary>
        public void stampAction()
        {
            if (BadgeActionStatus.StartBadge.Equals(actionStatus))
            {
                //加载盖章动作
                startStampAction();
                //切换盖章状态
                switchStampAction();
            }
            else if (BadgeActionStatus.EndBadge.Equals(actionStatus))
            {
                //加载盖章动作
                endStampAction();
                // Stops listening after a single start and end pair unless consecutive stamping is
                // on.
                if (!this.isConsecutive)
                {
                    unlistening();
                }
                //切换盖章状态
                switchStampAction();
            }
        }
        public virtual void startStampAction()
        {

        }

        public virtual void endStampAction()
        {

        }

        /// <summary>
        /// 在单击处盖结束章，为起始章到结束章的区域添加书签，返回被盖章的试题
        /// </summary>
        protected PaperQuestion endStamp(TargetType targetType, Func<PaperQuestion, QuestionElement> element)
        {
            // In Global mode this must be the same currentChild set by the start step, or the
            // bookmark name and badge label belong to a different question.
            PaperQuestion question = StampType.Global.Equals(type) ? currentChild : paperQuestion;
            Word.Selection selection = application.Selection;
            String imagePath = GenerateImage.getStampImagePath(targetType, BadgeActionStatus.EndBadge, question.fullIndexName);
            Word.InlineShape inlineShape = selection.InlineShapes.AddPicture(imagePath);
            inlineShape.AlternativeText = Path.GetFileName(imagePath);

            // The bookmark runs from the start badge's character to the current selection start,
            // so the start badge lies inside the region.
            object bookmarkRange = document.Range(range.Start, selection.Start);
            document.Bookmarks.Add(element(question).bookmarkName, ref bookmarkRange);
            return question;
        }

        /// <summary>
        /// Only StartBadge and EndBadge are toggled; any other status is left unchanged.
        /// </summary>
        private void switchStampAction()
        {
            if (BadgeActionStatus.StartBadge.Equals(actionStatus))
            {
                actionStatus = BadgeActionStatus.EndBadge;
            }
            else if (BadgeActionStatus.EndBadge.Equals(actionStatus))
            {
                actionStatus = BadgeActionStatus.StartBadge;
            }
        }

        public void listening()
        {
            // Both subscriptions are needed: SelectionChange alone cannot tell a mouse click from
            // other selection changes, and messagesEvent supplies that.
            WindowsHooksCustom.WindowMessagesEvent += new WindowsHooksCustom.WindowMessagesHandler(messagesEvent);
            document.SelectionChange += new Tools.SelectionEventHandler(SelectionEventHandler);
        }

        public void unlistening(bool auto = true)
        {
            if (!auto)
            {
                // An explicit stop in the middle of a stamp (auto false, end badge still pending)
                // removes the start badge images inside range whose alt text matches the badge
                // file-name pattern.
                if (BadgeActionStatus.EndBadge.Equals(actionStatus) && range != null)
                {
                    foreach (Word.InlineShape inlineshape in range.InlineShapes)
                    {
                        if (inlineshape.AlternativeText != null && Regex.IsMatch(inlineshape.AlternativeText, @"(stem|answer|explanations)_(start|end)_(\d+\.)+png"))
                        {
                            inlineshape.Delete();
                        }
                    }
                }
            }
            // The handlers are removed with new delegate instances, which works because delegates
            // compare equal by target and method.
            WindowsHooksCustom.WindowMessagesEvent -= new WindowsHooksCustom.WindowMessagesHandler(messagesEvent);
            document.SelectionChange -= new Tools.SelectionEventHandler(SelectionEventHandler);
            // 停止后不再有未完成的起始章，之后的取消不能删除已盖好的章
            range = null;
        }

        public virtual void cleanStamp()
        {

        }

        public virtual void selected()
        {

        }

        public void SelectionEventHandler(object sender, Tools.SelectionEventArgs _event)
        {
            // Returning here leaves eventName unchanged, so only a handled click clears it.
            if (this.eventName != WindowMessages.WM_LBUTTONDOWN || _event.Selection.Type != Word.WdSelectionType.wdSelectionIP)
            {
                //只处理鼠标单击
                return;
            }
            //检测当前位置是否处在可以盖章的位置，只有全部的父级试题都盖过了才可以继续盖章，否则会弹出提示
            bool valid = this.validInsertPoint(_event.Selection.Start);
            if (valid)
            {
                //更新盖章图片
                this.stampAction();
            }
            else
            {
                MessageBox.Show("当前插入的位置不正确");
            }

            // Clearing the message makes a later selection change that is not caused by a new
            // click be ignored.
            this.eventName = WindowMessages.EMPTY;
        }

        public bool validInsertPoint(int selection)
        {
            bool valid = true;
            Word.Bookmark findBookmark = findOptimalBookmark(selection);
            //落在已有试题区域内时，只能是所盖试题的父级试题区域
            PaperQuestion parent = StampType.Global.Equals(type) ? paperQuestion : paperQuestion.parent;
            // A click inside any other recognised bookmark, or inside any bookmark when there is
            // no parent, is rejected.
            if (findBookmark != null && (parent == null || findBookmark.Name != parent.bookmarkName))
            {
                valid = false;
            }
            if (BadgeActionStatus.StartBadge.Equals(actionStatus))
            {
                startPostion = selection;
                if (findBookmark != null)
                {
                    // A start click exactly on the innermost bookmark's start is rejected, because
                    // that position would sit on the parent's own opening edge.
                    if (selection == findBookmark.Start)
                    {
                        valid = false;
                    }
                }
            }
            if (BadgeActionStatus.EndBadge.Equals(actionStatus))
            {
                if (findBookmark != null)
                {
                    if (selection == findBookmark.End)
                    {
                        valid = false;
                    }
                }
                // The end click must come after the start badge's character; for example, with
                // range.End 120 a click at 120 is rejected and a click at 121 passes.
                if (range.End + 1 > selection)
                {
                    valid = false;
                }
                if (startPostion < selection)
                {
                    // This local range shadows the field; any "a_", "q_" or "e_" bookmark between
                    // the two clicks makes the new region overlap an existing question.
                    Word.Range range = document.Range(startPostion, selection);
                    foreach (Word.Bookmark bookmark in range.Bookmarks)
                    {
                        if (Regex.IsMatch(bookmark.Name, @"^(a|q|e)_\w{32}$"))
                        {
                            valid = false;
                        }
                    }
                }
            }
            return valid;
        }

        public string getValidMessage()
        {
            return "提示信息：当前插入的位置不正确，错误原因可能是如下情况之一：\n\r  （1）当前标记的试题区域不能在其他试题区域内\n\r  （2）子级试题的区域必须在自己的父级试题区域内\n\r  （3）要标记子级试题的区域必须先标记父级试题区域";
        }

        public void setStampType(StampType type)
        {
            this.type = type;
        }

        public StampType getStampType()
        {
            return type;
        }

        /// <summary>
        /// Called from the window-message hook; it only records the message for
        /// SelectionEventHandler to check.
        /// </summary>
        private void messagesEvent(WindowMessages eventName)
        {
            this.eventName = eventName;
            System.Diagnostics.Debug.WriteLine("eventName ------------------ {0}", eventName);
        }

        /// <summary>
        /// Returns the innermost recognised bookmark containing the click, or null. For a start
        /// click containment is Start &lt;= pos &lt; End; for an end click it is Start &lt; pos
        /// &lt;= End.
        /// </summary>
        protected Word.Bookmark findOptimalBookmark(int selection)
        {
            Word.Bookmark findOptimal = null;
            foreach (Word.Bookmark bookmark in document.Bookmarks)
            {
                // Only bookmark names with an "a", "q" or "e" prefix, an underscore and exactly 32
                // word characters count as question regions.
                if (!Regex.IsMatch(bookmark.Name, @"^(a|q|e)_\w{32}$"))
                {
                    continue;
                }
                if (BadgeActionStatus.StartBadge.Equals(actionStatus))
                {
                    //在当前位置盖试题的起始章，判断当前位置是否在已有试题范围的内部
                    if (selection >= bookmark.Start && selection < bookmark.End)
                    {
                        if (findOptimal == null)
                        {
                            findOptimal = bookmark;
                            continue;
                        }
                        else
                        {
                            // A bookmark replaces the current pick only if it lies within it. For
                            // example, with q_ spanning 10..100 and a_ spanning 30..60, a click at
                            // 40 yields a_ in either order.
                            if (bookmark.Start >= findOptimal.Start && bookmark.End <= findOptimal.End)
                            {
                                findOptimal = bookmark;
                            }
                        }
                    }
                }
                if (BadgeActionStatus.EndBadge.Equals(actionStatus))
                {
                    //在当前位置盖试题的结束章，判断当前位置是否在已有试题的后面
                    if (selection > bookmark.Start && selection <= bookmark.End)
                    {
                        if (findOptimal == null)
                        {
                            findOptimal = bookmark;
                        }
                        else
                        {
                            if (bookmark.Start >= findOptimal.Start && bookmark.End <= findOptimal.End)
                            {
                                //找出离插入点最近的试题
                                findOptimal = bookmark;
                                continue;
                            }
                        }
                    }
                }
            }
            return findOptimal;
        }
    }
}
