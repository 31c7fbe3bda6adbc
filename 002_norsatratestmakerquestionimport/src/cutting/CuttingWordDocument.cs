/*
 * Cuts a marked-up Word paper into per-question files and uploads them. cuttingWord clears the
 * working folder and converts the open Word document to an Aspose.Words document. For each child
 * question it copies the bookmarked stem, answer and explanation into separate .docx files and
 * turns each into HTML whose images are uploaded and relinked. It then assembles a read-only
 * _qa.docx in which only the three parts are editable. uploadFile must run afterwards with the
 * same tree: it rebuilds the same file names, uploads each part's HTML and the _qa.docx, and
 * stores the returned urls on the questions. Every new document is a clone of one blank template
 * that carries the source page setup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using norsatra.testmaker.question.import.question;
using Aspose.Words;
using Aspose.Words.Saving;
using norsatra.testmaker.question.import.utils;
using Aspose.Words.Fields;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.IO;
using norsatra.testmaker.question.import.config;
using Aspose.Words.Drawing;
using System.Net.Http;
using Document = Aspose.Words.Document;

namespace norsatra.testmaker.question.import.cutting
{
    partial class CuttingWordDocument
    {
        private CuttingFileInfo cuttingFileInfo = null;
        private VSTOConfig config = null;

        public CuttingWordDocument(VSTOConfig config)
        {
            this.config = config;
            cuttingFileInfo = new CuttingFileInfo(config);
        }

        /// <summary>
        /// 抛出，空白的Aspose.Word.Document
        /// </summary>
        private Aspose.Words.Document createEmptyDoc(Aspose.Words.Document sourceDoc)
        {
            // The builder is only read for PageSetup. A new builder sits at the start of the
            // document, so the first section's settings are the ones copied.
            DocumentBuilder builder = new DocumentBuilder(sourceDoc);
            // Cloning keeps the source styles and settings. RemoveAllChildren then drops all
            // content, and EnsureMinimum restores one empty section, body and paragraph.
            Document templateDocument = sourceDoc.Clone();
            templateDocument.RemoveAllChildren();
            templateDocument.EnsureMinimum();

            // Page color and background come from a fresh default document, so the source's own
            // page color and background are reset, not carried over.
            templateDocument.PageColor = defaultDocument.PageColor;
            templateDocument.BackgroundShape = defaultDocument.BackgroundShape;
            DocumentBuilder templateBuilder = new DocumentBuilder(templateDocument);

            PageSetup pageSetup = builder.PageSetup;
            templateBuilder.PageSetup.PaperSize = pageSetup.PaperSize;
            templateBuilder.PageSetup.PageWidth = pageSetup.PageWidth;
            templateBuilder.PageSetup.PageHeight = pageSetup.PageHeight;
            templateBuilder.PageSetup.Orientation = pageSetup.Orientation;
            templateBuilder.PageSetup.TopMargin = pageSetup.TopMargin;
            templateBuilder.PageSetup.BottomMargin = pageSetup.BottomMargin;
            templateBuilder.PageSetup.LeftMargin = pageSetup.LeftMargin;
            templateBuilder.PageSetup.RightMargin = pageSetup.RightMargin;
            templateBuilder.PageSetup.HeaderDistance = pageSetup.HeaderDistance;
            templateBuilder.PageSetup.FooterDistance = pageSetup.FooterDistance;

            templateDocument.UpdatePageLayout();

            // Every style is marked as a quick style in the template, and therefore in every clone
            // made from it.
            foreach (Style style in templateDocument.Styles)
            {
                style.IsQuickStyle = true;
            }
            // A clone is returned, and cuttingWord clones it again for each file, so the template
            // itself is never edited.
            return templateDocument.Clone();
        }
        /// <summary>
        /// 合并成独立的文件
        /// </summary>
        private Document saveAsDocument(string fileName, Document sourceDoc, Document emptyDoc, Bookmark bookmark)
        {
            // Takes the content between the bookmark's start and end nodes from the converted
            // source and places it into the blank clone.
            ArrayList nodes = AsposeWordsUtil.ExtractContent(bookmark.BookmarkStart, bookmark.BookmarkEnd, false);
            Document document = AsposeWordsUtil.GenerateDocument(sourceDoc, emptyDoc, nodes);
            // Hyperlink fields become plain text and marker images are removed before saving, so
            // neither reaches the saved file or the HTML made from it.
            FieldsHelper.convertFieldsToStaticText(document, FieldType.FieldHyperlink);
            deleteAllTags(document);
            // The saved document is returned; callers insert it into the combined file and pass a
            // clone of it on for HTML.
            document.Save(fileName);
            return document;
        }

        /// <summary>
        /// 剪切word文档
        /// </summary>
        public void cuttingWord(PaperQuestion root, Microsoft.Office.Tools.Word.Document sourceDoc)
        {
            // Clearing first removes the files and image folders of an earlier cut, so stale parts
            // cannot be inserted or uploaded.
            cuttingFileInfo.cleanFiles();
            Document sourceAsposeDoc = convert2AsposeWord(sourceDoc);
            DocumentBuilder sourceAsposeBuilder = new DocumentBuilder(sourceAsposeDoc);
            Document emptyAsposeDoc = createEmptyDoc(sourceAsposeDoc);
            // Only the direct children of root are processed. Each one yields files named from
            // getName(): name_q, name_a and name_e .docx where bookmarks exist, and always
            // name_qa.docx.
            foreach (PaperQuestion question in root.children)
            {
                Aspose.Words.Document targetDoc = emptyAsposeDoc.Clone();
                #region 剪切整个文档
                // Read-only protection combined with the editable ranges below keeps the headings
                // locked while the content between each StartEditableRange and EndEditableRange
                // stays editable.
                targetDoc.Protect(ProtectionType.ReadOnly, "YOUR_PROTECTION_PASSWORD");
                DocumentBuilder builder = new DocumentBuilder(targetDoc);
                builder.Writeln("【题干】");
                builder.StartEditableRange();
                string stemWordFullName = cuttingFileInfo.getWordFullPath(question.getName() + "_qa.docx");
                if (question.bookmarkExists())
                {
                    Bookmark bookmark = sourceAsposeDoc.Range.Bookmarks[question.getBookmark().Name];
                    string saveFullName = cuttingFileInfo.getWordFullPath(question.getName() + "_q.docx");
                    // Each part gets its own fresh template clone, so the parts never share nodes.
                    Document savedDocument = saveAsDocument(saveFullName, sourceAsposeDoc, emptyAsposeDoc.Clone(), bookmark);
                    builder.MoveToDocumentEnd();
                    builder.InsertDocument(savedDocument, ImportFormatMode.KeepSourceFormatting);
                    // convertToHtml changes the margins, so it receives a clone and the inserted
                    // document keeps its layout.
                    convertToHtml(savedDocument.Clone(), saveFullName);
                }
                else
                {
                    // Without a bookmark, the part holds a placeholder line between empty
                    // paragraphs and no separate file or HTML is written; uploadFile skips the
                    // same case.
                    builder.MoveToDocumentEnd();
                    builder.InsertParagraph();
                    builder.Writeln("请在这里输入题干");
                    builder.InsertParagraph();
                }
                builder.EndEditableRange();
                builder.Writeln();
                builder.Writeln("【答案】");
                builder.StartEditableRange();
                if (question.answer.bookmarkExists())
                {
                    Bookmark bookmark = sourceAsposeDoc.Range.Bookmarks[question.answer.getBookmark().Name];
                    string saveFullname = cuttingFileInfo.getWordFullPath(question.getName() + "_a.docx");
                    Document savedDocument = saveAsDocument(saveFullname, sourceAsposeDoc, emptyAsposeDoc.Clone(), bookmark);
                    builder.MoveToDocumentEnd();
                    builder.InsertDocument(savedDocument, ImportFormatMode.KeepSourceFormatting);
                    convertToHtml(savedDocument.Clone(), saveFullname);
                }
                else
                {
                    builder.MoveToDocumentEnd();
                    builder.InsertParagraph();
                    builder.Writeln("请在这里输入答案");
                    builder.InsertParagraph();
                }
                // Each StartEditableRange is closed before the next heading, so the ranges never
                // nest or overlap.
                builder.EndEditableRange();
                builder.Writeln();
                builder.Writeln("【解析】");
                builder.StartEditableRange();
                if (question.explanations.bookmarkExists())
                {
                    Bookmark bookmark = sourceAsposeDoc.Range.Bookmarks[question.explanations.getBookmark().Name];
                    string saveFullName = cuttingFileInfo.getWordFullPath(question.getName() + "_e.docx");
                    Document savedDocument = saveAsDocument(saveFullName, sourceAsposeDoc, emptyAsposeDoc.Clone(), bookmark);
                    builder.MoveToDocumentEnd();
                    builder.InsertDocument(savedDocument, ImportFormatMode.KeepSourceFormatting);
                    convertToHtml(savedDocument.Clone(), saveFullName);
                }
                else
                {
                    builder.MoveToDocumentEnd();
                    builder.InsertParagraph();
                    builder.Writeln("请在这里输入解析");
                    builder.InsertParagraph();
                }
                builder.EndEditableRange();
                // Saved only after all three parts are in place, as name_qa.docx.
                targetDoc.Save(stemWordFullName);
                #endregion
            }
        }

        /// <summary>
        /// 上传剪切后的word文档
        /// </summary>
        public void uploadFile(PaperQuestion root)
        {
            // File names are rebuilt exactly as in cuttingWord, so this must follow cuttingWord on
            // the same root, or the files will not exist.
            foreach (PaperQuestion paperQuestion in root.children)
            {
                if (paperQuestion.bookmarkExists())
                {
                    string questionTextWordFullPath = cuttingFileInfo.getWordFullPath(paperQuestion.getName() + "_q.docx");
                    string questionHtmlDocFullPath = cuttingFileInfo.getHtmlFullPath(questionTextWordFullPath);
                    // For each part the HTML, not the .docx, is uploaded; only the url field of
                    // the server's JSON reply is read.
                    string jsonstr = UploadFile.Instance
                            .uploadMultipart(this.config.env.uploadFileUrl, questionHtmlDocFullPath);
                    var result = new { url = string.Empty };
                    result = JsonHelper.DeserializeAnonymousType(jsonstr, result);
                    // The url is stored as returned, without the fileDownloadUrl prefix that
                    // convertToHtml adds for images.
                    paperQuestion.htmlDocUrl = result.url;
                }
                if (paperQuestion.answer.bookmarkExists())
                {
                    string answerWordFullPath = cuttingFileInfo.getWordFullPath(paperQuestion.getName() + "_a.docx");
                    string answerHtmlDocFullPath = cuttingFileInfo.getHtmlFullPath(answerWordFullPath);
                    string jsonstr = UploadFile.Instance.uploadMultipart(this.config.env.uploadFileUrl, answerHtmlDocFullPath);
                    var result = new { url = string.Empty };
                    result = JsonHelper.DeserializeAnonymousType(jsonstr, result);
                    paperQuestion.answer.htmlDocUrl = result.url;
                }
                if (paperQuestion.explanations.bookmarkExists())
                {
                    string explanationsWordFullPath = cuttingFileInfo.getWordFullPath(paperQuestion.getName() + "_e.docx");
                    string explanationsHtmlDocFullPath = cuttingFileInfo.getHtmlFullPath(explanationsWordFullPath);
                    string jsonstr = UploadFile.Instance.uploadMultipart(this.config.env.uploadFileUrl, explanationsHtmlDocFullPath);
                    var result = new { url = string.Empty };
                    result = JsonHelper.DeserializeAnonymousType(jsonstr, result);
                    paperQuestion.explanations.htmlDocUrl = result.url;
                }
                #region reupload整题
                // The combined file is uploaded for every question, with or without bookmarks,
                // since cuttingWord always writes it.
                string wholeDocFullPath = cuttingFileInfo.getWordFullPath(paperQuestion.getName() + "_qa.docx");
                string wholeReupload = UploadFile.Instance.uploadMultipart(this.config.env.uploadFileUrl, wholeDocFullPath);
                var wholeResultTemp = new { url = string.Empty };
                wholeResultTemp = JsonHelper.DeserializeAnonymousType(wholeReupload, wholeResultTemp);
                paperQuestion.wholeDocUrl = wholeResultTemp.url;
                #endregion
            }
        }

        /// <summary>
        /// 将doc文档转换成html文档
        /// </summary>
        private void convertToHtml(Document document, string docFileName)
        {
            string htmlFullFileName = cuttingFileInfo.getHtmlFullPath(docFileName);
            // The image folder is the HTML path with .html removed, so 3_q.html gives folder 3_q.
            // Aspose writes the extracted images there, and cleanFiles later deletes it as a
            // subdirectory.
            string imgUploadPath = Path.GetFullPath(htmlFullFileName.Replace(".html", ""));
            HtmlSaveOptions options = getOptions(imgUploadPath);
            try
            {
                DocumentBuilder builder = new DocumentBuilder(document);
                builder.PageSetup.TopMargin = ConvertUtil.MillimeterToPoint(0.42);
                builder.PageSetup.BottomMargin = ConvertUtil.MillimeterToPoint(0.44);

                // The left margin shrinks to a fixed distance and its excess moves to the right,
                // so the text width stays the same: with 90pt on each side and distance d, the
                // right margin becomes 180 - d and the left d. RightMargin must be updated before
                // LeftMargin is overwritten.
                double distance = ConvertUtil.MillimeterToPoint(0.42);
                builder.PageSetup.RightMargin += builder.PageSetup.LeftMargin - distance;
                builder.PageSetup.LeftMargin = distance;
                document.Save(htmlFullFileName, options);
                string htmlText = File.ReadAllText(htmlFullFileName);
                /*
                 * 替换掉文件中所有的图片
                 */
                List<FileInfo> fileinfos = cuttingFileInfo.getImageFiles(imgUploadPath);
                // Each exported image is uploaded, and its local path inside img src is replaced
                // by fileDownloadUrl plus the returned url. Backslashes in the path are doubled so
                // that it can sit inside the regex pattern.
                foreach (var item in fileinfos)
                {
                    string jsonstr = UploadFile.Instance.uploadMultipart(this.config.env.uploadFileUrl, item.FullName);
                    var result = new { url = string.Empty };
                    result = JsonHelper.DeserializeAnonymousType(jsonstr, result);
                    string pathUrl = this.config.env.fileDownloadUrl + result.url;
                    string imageFullNameEscape = "(?<=<img src=\")" + item.FullName.Replace("\\", "\\\\") + "(?=\")";
                    htmlText = System.Text.RegularExpressions.Regex.Replace(htmlText, imageFullNameEscape, pathUrl);
                    //替换alt为空白，防止出现乱码
                    string imageAltEscape = "(?<=<img .+?)alt=\".+?\"(?=.+?/>)";
                    // Runs over the whole text on every pass, stripping every alt attribute inside
                    // img tags, not just the one on this image.
                    htmlText = System.Text.RegularExpressions.Regex.Replace(htmlText, imageAltEscape, "");
                }
                //替换空格为nbsp;
                string spacesEscape = "&#xa0;";
                // Non-breaking spaces written as &#xa0; are turned into the &nbsp; entity.
                htmlText = System.Text.RegularExpressions.Regex.Replace(htmlText, spacesEscape, "&nbsp;");
                File.WriteAllText(htmlFullFileName, htmlText);
            }
            catch (Exception ex)
            {

                // The error is shown and then rethrown, so cuttingWord stops at this part and
                // writes no later files.
                System.Windows.Forms.MessageBox.Show(ex.Message);
                throw;
            }
        }
        /// <summary>
        /// 输出html格式选项，原始文件名为 +"_files" 导出图片的目录名字同样如此。
        /// </summary>
        private static HtmlSaveOptions getOptions(string savePath)
        {
            // Images go to the given folder instead of the default one; fonts are embedded as
            // Base64 and font sizes are written as relative values.
            HtmlSaveOptions options = new HtmlSaveOptions(SaveFormat.Html);
            options.ImagesFolder = savePath;
            options.ExportFontsAsBase64 = true;
            options.ExportRelativeFontSize = true;
            return options;
        }

        /// <summary>
        /// 删除所有的单元格的图片节点
        /// </summary>
        private void deleteAllTags(Document document)
        {
            // Removes every Shape, at any depth, whose alt text matches the same marker pattern
            // the selection handler checks, such as explanations_end_2.png; all other shapes stay.
            NodeCollection shapes = document.GetChildNodes(NodeType.Shape, true);
            foreach (Shape shape in shapes)
            {
                if (shape.AlternativeText != null && Regex.IsMatch(shape.AlternativeText, "(stem|answer|explanations)_(start|end)_(\\d+\\.)+png"))
                {
                    shape.Remove();
                }
            }
        }
        /// <summary>
        /// Blank document used only as the source of the default page color and background in
        /// createEmptyDoc; it is created once for the class.
        /// </summary>
        private static Document defaultDocument = new Document();
    }
}
