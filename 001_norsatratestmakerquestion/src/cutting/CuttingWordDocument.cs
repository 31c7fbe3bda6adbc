/*
 * Cuts a Word question into stem, answer and explanation parts and turns each part into a `.docx`
 * and an uploaded-image HTML file. `cuttingWord` controls the order: clear old files, pad
 * marker-following paragraphs in the live document, load it into Aspose, drop old region
 * bookmarks, and build a blank page-sized target. It then bookmarks each marker-to-marker region,
 * and saves and converts each region. Regions are found by exact marker paragraphs, each ending
 * with a paragraph mark, and a generated final paragraph closes the last region. The result is the
 * index map that `CuttingFileInfo` rebuilds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using norsatra.testmaker.question.import.utils;
using UploadFile = norsatra.testmaker.question.http.UploadFile;
using norsatra.testmaker.question.config;
using norsatra.testmaker.question.http;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.IO;

namespace norsatra.testmaker.question.cutting
{
    class CuttingWordDocument
    {
        /// <summary>
        /// A fresh default document shared by all instances; `createEmptyDoc` copies its page
        /// colour and background from it.
        /// </summary>
        private static Aspose.Words.Document defaultDocument = new Aspose.Words.Document();
        private CuttingFileInfo cuttingFileInfo = null;

        private VSTOConfig config = null;

        public CuttingWordDocument(VSTOConfig config)
        {
            this.config = config;
            cuttingFileInfo = new CuttingFileInfo(config);
        }

        /// <summary>
        /// 标示出试题区域
        /// </summary>
        /// <param name="asposeWord"></param>
        /// <returns></returns>
        public Dictionary<string, Aspose.Words.Bookmark> identificationArea(Aspose.Words.Document asposeWord)
        {
            //  遍历document及子节点， 找到【题干】、【答案】、【解析】所在的段落，并添将段落存入

            Aspose.Words.DocumentBuilder builder = new Aspose.Words.DocumentBuilder(asposeWord);

            Dictionary<string, Aspose.Words.Bookmark> bookmarkDic = new Dictionary<string, Aspose.Words.Bookmark>();

            // Keyed by the output file name of each region. A second identical marker paragraph
            // makes `Add` throw.
            Dictionary<string, Aspose.Words.Paragraph> paragraphDic = new Dictionary<string, Aspose.Words.Paragraph>();

            foreach (Aspose.Words.Section section in asposeWord.Sections)
            {
                foreach (Aspose.Words.Paragraph para in section.Body.Paragraphs)
                {
                    if (para.GetText().Equals("【题干】\r"))
                    {
                        paragraphDic.Add(cuttingFileInfo.questionTextWordFileName, para);
                    }
                    if (para.GetText().Equals("【答案】\r"))
                    {
                        paragraphDic.Add(cuttingFileInfo.answerWordFileName, para);
                    }
                    if (para.GetText().Equals("【解析】\r"))
                    {
                        paragraphDic.Add(cuttingFileInfo.explanationsWordFileName, para);
                    }
                }
            }

            // Appends a generated paragraph whose only role is to end the last real region.
            builder.MoveToDocumentEnd();
            builder.InsertParagraph();
            builder.Write("This is last paragraph.(auto generate)");
            paragraphDic.Add("last", builder.CurrentParagraph);

            // 生成核心书签并插入到word
            var enumerator = paragraphDic.GetEnumerator();
            // Pairing relies on the dictionary returning entries in the order they were added.
            // Each bookmark starts at the end of one marker paragraph and ends at the start of the
            // next entry's paragraph. With all three markers you get stem→answer,
            // answer→explanation and explanation→last. With no markers, the first entry is "last",
            // the loop never runs, and no bookmarks are added.
            enumerator.MoveNext();
            KeyValuePair<string, Aspose.Words.Paragraph> thisElm = enumerator.Current;
            //add each bookmark
            while (enumerator.MoveNext())
            {
                KeyValuePair<string, Aspose.Words.Paragraph> thatElm = enumerator.Current;
                Aspose.Words.Paragraph thisPara = thisElm.Value;
                Aspose.Words.Paragraph thatPara = thatElm.Value;

                // The builder creates the node, and `InsertAfter` places it after the marker's
                // last child, so the marker text stays outside the region.
                Aspose.Words.BookmarkStart bookmarkStart = builder.StartBookmark(thisElm.Key);
                thisPara.InsertAfter(bookmarkStart, thisPara.LastChild);

                Aspose.Words.BookmarkEnd bookmarkEnd = builder.EndBookmark(thisElm.Key);
                thatPara.InsertBefore(bookmarkEnd, thatPara.FirstChild);

                thisElm = thatElm;
            }

            // Every bookmark in the document is checked, not only those just added. A bookmark is
            // kept if it contains a shape, or if its text, after removing whitespace, is neither
            // empty nor one of the placeholder prompts. A region holding only its prompt therefore
            // produces no file.
            foreach (Aspose.Words.Bookmark bookmark in asposeWord.Range.Bookmarks)
            {
                string bookmarkText = System.Text.RegularExpressions.Regex.Replace(bookmark.Text, "[\r\n\t ]", "");

                if (AsposeWordsUtil.CheckIfShapeInBetweenNodes(bookmark.BookmarkStart, bookmark.BookmarkEnd))
                {
                    bookmarkDic.Add(bookmark.Name, bookmark);
                }
                else if (bookmarkText != "" && bookmarkText != "请在这里输入题干" && bookmarkText != "请在这里输入答案" && bookmarkText != "请在这里输入解析")
                {
                    bookmarkDic.Add(bookmark.Name, bookmark);
                }
            }
            return bookmarkDic;
        }

        public Dictionary<string, Object> cuttingWord(Microsoft.Office.Tools.Word.Document sourceDoc)
        {
            // Earlier output is cleared first, so the index built at the end lists only this run's
            // files.
            cuttingFileInfo.cleanFiles();
            // Runs on the live document before conversion, so the inserted spaces or breaks are
            // part of what Aspose reads.
            dealWithEnableRegionOverlap(sourceDoc);
           
            Aspose.Words.Document asporsWord = convert2AsposeWord(sourceDoc);

            // Must run before `identificationArea`, which adds bookmarks with these same names.
            deleteBookmark(asporsWord);

            Aspose.Words.Document emptyDoc = createEmptyDoc(asporsWord);

            Dictionary<string, Aspose.Words.Bookmark> bookmarkDic = identificationArea(asporsWord);

            var enumerator = bookmarkDic.GetEnumerator();

            while (enumerator.MoveNext())
            {
                var bookmarkKV = enumerator.Current;
                string targetFullFileName = cuttingFileInfo.getWordFullPath(bookmarkKV.Key);
                // Each region gets its own clone of the blank document, and the HTML step gets a
                // clone of the output. The margin changes made for HTML therefore never touch the
                // saved `.docx`.
                Aspose.Words.Document outputDoc = saveAsDocument(targetFullFileName, asporsWord, emptyDoc.Clone(), bookmarkKV.Value);
                // 将word转成html
                convertToHtml(outputDoc.Clone(), targetFullFileName);
            }
            // Persists the whitespace that `dealWithEnableRegionOverlap` added to the source
            // document.
            sourceDoc.Save();

            //处理成功才复制模板文件
            if (bookmarkDic.Count > 0)
            {
                // The template is copied to the whole-document name, replacing any earlier copy.
                // This happens only when at least one region was produced.
                string sFile = cuttingFileInfo.getWordFullPath(this.cuttingFileInfo.qTemplateFile);
                string dFile = cuttingFileInfo.getWordFullPath(this.cuttingFileInfo.wholeWordFileName);
                File.Copy(sFile, dFile, true);
            }
            return cuttingFileInfo.refreshJson();
        }



        /// <summary>
        /// Removes region bookmarks left from an earlier run, matched by the three region file
        /// names. Other bookmarks stay.
        /// </summary>
        private void deleteBookmark(Aspose.Words.Document asposeWord)
        {
            //删除上个题目生成的书签
            List<string> bookmarkNames = new List<string>();
            bookmarkNames.Add(cuttingFileInfo.questionTextWordFileName);
            bookmarkNames.Add(cuttingFileInfo.answerWordFileName);
            bookmarkNames.Add(cuttingFileInfo.explanationsWordFileName);
            foreach (Aspose.Words.Bookmark bookmark in asposeWord.Range.Bookmarks)
            {
                if (bookmarkNames.Contains(bookmark.Name))
                {
                    bookmark.Remove();
                }
            }
        }

        /// <summary>
        /// Variant that embeds images as Base64. `convertToHtml` uses the overload that writes
        /// images to a folder.
        /// </summary>
        private static Aspose.Words.Saving.HtmlSaveOptions getOptions()
        {
            return new Aspose.Words.Saving.HtmlSaveOptions(Aspose.Words.SaveFormat.Html)
            {
                // Sets the option to export images as Base64 strings embedded in HTML IMG tags.
                ExportImagesAsBase64 = true,

                // 导出字体BASE64编码
                ExportFontsAsBase64 = true,

                // CSS Font 用 em，而不是固定大小,目的是为了页面缩放时，可以实现按比例响应式
                ExportRelativeFontSize = true,
            };
        }

        /// <summary>
        /// Takes the full text of the VSTO document range, encodes it as UTF-8 and loads it into
        /// Aspose from a memory stream with password load options.
        /// </summary>
        private Aspose.Words.Document convert2AsposeWord(Microsoft.Office.Tools.Word.Document sourceDoc)
        {
            // VSTO word -> string -> inputstream -> memorystream -> asopsWord
            object missingobj = System.Reflection.Missing.Value;
            string wordText = sourceDoc.Range(ref missingobj, ref missingobj).Text;
            byte[] bytes = Encoding.UTF8.GetBytes(wordText);
            MemoryStream msText = new MemoryStream(bytes);

            Aspose.Words.LoadOptions loadOptions = new Aspose.Words.LoadOptions("<document-password>");

            Aspose.Words.Document asposeWord = new Aspose.Words.Document(msText, loadOptions);
            msText.Close();
            return asposeWord;
        }
        /// <summary>
        /// 通过空白Document创建Clone，从而使原文格式变空
        /// 但作为目标文档应该直接传递参数（document.PageSetup.PageWidth）  而不应该传递（document）
        /// </summary>
        /// <param name="sourceDoc"></param>
        /// <returns></returns>
        private Aspose.Words.Document createEmptyDoc(Aspose.Words.Document sourceDoc)
        {
            Aspose.Words.DocumentBuilder builder = new Aspose.Words.DocumentBuilder(sourceDoc);

            // Cloning and then removing all children keeps document-level settings while dropping
            // every section. `EnsureMinimum` then restores the least structure needed for content.
            Aspose.Words.Document emptyDoc = sourceDoc.Clone();
            emptyDoc.RemoveAllChildren();

            emptyDoc.EnsureMinimum();

            // document.PageSetup.PageWidth  --> Word文档总宽度
            emptyDoc.PageColor = defaultDocument.PageColor;
            emptyDoc.BackgroundShape = defaultDocument.BackgroundShape;

            Aspose.Words.DocumentBuilder emptyBuilder = new Aspose.Words.DocumentBuilder(emptyDoc);
            // The builder on the source starts at the beginning of the document, so the page
            // settings copied here come from its first section.
            Aspose.Words.PageSetup pageSetup = builder.PageSetup;
            emptyBuilder.PageSetup.PaperSize = pageSetup.PaperSize;
            emptyBuilder.PageSetup.PageWidth = pageSetup.PageWidth;
            emptyBuilder.PageSetup.PageHeight = pageSetup.PageHeight;
            emptyBuilder.PageSetup.Orientation = pageSetup.Orientation;
            emptyBuilder.PageSetup.TopMargin = pageSetup.TopMargin;
            emptyBuilder.PageSetup.BottomMargin = pageSetup.BottomMargin;
            emptyBuilder.PageSetup.LeftMargin = pageSetup.LeftMargin;
            emptyBuilder.PageSetup.RightMargin = pageSetup.RightMargin;
            emptyBuilder.PageSetup.HeaderDistance = pageSetup.HeaderDistance;
            emptyBuilder.PageSetup.FooterDistance = pageSetup.FooterDistance;
            emptyDoc.UpdatePageLayout();
            // A clone is returned, and `cuttingWord` clones it again for each region.
            return emptyDoc.Clone();
        }

        /// <summary>
        /// 将bookmark内的内容生成新doc文档并保存到磁盘
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="sourceDoc"></param>
        /// <param name="emptyDoc"></param>
        /// <param name="bookmark"></param>
        private Aspose.Words.Document saveAsDocument(String fileName, Aspose.Words.Document sourceDoc, Aspose.Words.Document emptyDoc, Aspose.Words.Bookmark bookmark)
        {
            // Collects the nodes between the region's bookmark start and end, then builds a new
            // document from the source and the blank target.
            ArrayList arrayList = AsposeWordsUtil.ExtractContent(bookmark.BookmarkStart, bookmark.BookmarkEnd, false);
            sourceDoc = AsposeWordsUtil.GenerateDocument(sourceDoc, emptyDoc, arrayList);

            // Hyperlink fields are passed to `convertFieldsToStaticText` before the file is saved.
            FieldsHelper.convertFieldsToStaticText(sourceDoc, Aspose.Words.Fields.FieldType.FieldHyperlink); //处理word内超链接

            sourceDoc.Save(fileName);
            return sourceDoc;
        }

        /// <summary>
        /// 将word转成html，并将图片上传到服务器，修改图片路径
        /// </summary>
        /// <param name="document"></param>
        /// <param name="docFileName"></param>
        private void convertToHtml(Aspose.Words.Document document, string docFileName)
        {

            string htmlFileName = cuttingFileInfo.getHtmlFullPath(docFileName);

            // The images folder is the HTML path with ".html" removed; for example,
            // `...\answer.html` uses `...\answer`.
            string imagePath = Path.GetFullPath(htmlFileName.Replace(".html", ""));

            Aspose.Words.Saving.HtmlSaveOptions options = getOptions(imagePath);

            try
            {
                Aspose.Words.DocumentBuilder builder = new Aspose.Words.DocumentBuilder(document);
                // Margins are shrunk to fractions of a millimetre, and the right margin absorbs
                // the change to the left margin so the text width stays the same. For example,
                // left 90pt and right 90pt become left ≈1.19pt and right ≈178.81pt.
                builder.PageSetup.TopMargin = Aspose.Words.ConvertUtil.MillimeterToPoint(0.42);
                builder.PageSetup.BottomMargin = Aspose.Words.ConvertUtil.MillimeterToPoint(0.44);
                double left = Aspose.Words.ConvertUtil.MillimeterToPoint(0.42);
                builder.PageSetup.RightMargin += builder.PageSetup.LeftMargin - left;
                builder.PageSetup.LeftMargin = left;

                document.Save(htmlFileName, options);
                string htmlText = File.ReadAllText(htmlFileName);

                //从word导出后的图片文件夹中获取图片的文件名，然后组装成服务器的访问地址注入到html页面
                List<FileInfo> imageFiles = this.cuttingFileInfo.getImageFiles(imagePath);

                foreach (FileInfo imageFile in imageFiles)
                {
                    // Each image file is uploaded. The `url` from the JSON reply is appended to
                    // the download base to give the public address.
                    string uploadResult = UploadFile.uploadMultipart(this.config.env.uploadFileUrl, imageFile.FullName);
                    var result = new { url = string.Empty };
                    result = JsonHelper.DeserializeAnonymousType(uploadResult, result);
                    string imageUrl = this.config.env.fileDownloadUrl + result.url;

                    // Replaces only an `img src` value that exactly equals the local image path.
                    string regexStr = "(?<=<img src=\")" + Regex.Escape(imageFile.FullName) + "(?=\")";

                    htmlText = Regex.Replace(htmlText, regexStr, imageUrl);

                    // Removes `alt` attributes from `img` tags found on the same line.
                    string replacePattern = @"(?<=<img .+?)alt="".+?""(?=.+?/>)";
                    htmlText = Regex.Replace(htmlText, replacePattern, "");
                }

                // Non-breaking spaces written as hex entities are turned into named `&nbsp;`
                // entities.
                string pattern = @"&#xa0;";
                htmlText = Regex.Replace(htmlText, pattern, "&nbsp;");

                //写入文件
                File.WriteAllText(htmlFileName, htmlText);
            }
            catch(Exception ex)
            {
                // Errors are shown to the user and not rethrown, so cutting continues, and this
                // region's HTML may be missing or keep local image paths.
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Writes images as files into `savePath` so they can be uploaded, while fonts stay
        /// embedded and sizes are relative.
        /// </summary>
        private static Aspose.Words.Saving.HtmlSaveOptions getOptions(String savePath)
        {
            return new Aspose.Words.Saving.HtmlSaveOptions(Aspose.Words.SaveFormat.Html)
            {
                ImagesFolder = savePath,

                // 导出字体BASE64编码
                ExportFontsAsBase64 = true,

                // CSS Font 用 em，而不是固定大小,目的是为了页面缩放时，可以实现按比例响应式
                ExportRelativeFontSize = true,
            };
        }

        //处理word中窗体区域覆盖的问题，在重叠区域添加空格（/是占位符）
        private void dealWithEnableRegionOverlap(Microsoft.Office.Tools.Word.Document sourceDoc)
        {
            // Only paragraphs directly after a marker paragraph that have no editor permissions
            // are changed.
            Microsoft.Office.Interop.Word.Paragraphs paragraphs = sourceDoc.Paragraphs;
            foreach (Microsoft.Office.Interop.Word.Paragraph paragraph in paragraphs)
            {
                Microsoft.Office.Interop.Word.Range range = paragraph.Range;
                Microsoft.Office.Interop.Word.Editors editors = range.Editors;
                object missing = System.Reflection.Missing.Value;
                Microsoft.Office.Interop.Word.Paragraph prevPara = paragraph.Previous(ref missing);
                string paragraphStr = System.Text.RegularExpressions.Regex.Replace(paragraph.Range.Text, @"[\r\n\t]", "");


                if (editors.Count == 0 && prevPara != null && 
                    (prevPara.Range.Text == "【题干】\r" || prevPara.Range.Text == "【答案】\r" || prevPara.Range.Text == "【解析】\r"))
                {
                    // A collapsed range just before the paragraph mark, so inserted text goes
                    // inside the paragraph.
                    object start = paragraph.Range.End - 1;
                    object end = paragraph.Range.End - 1;
                    Microsoft.Office.Interop.Word.Range paragraphEnd = sourceDoc.Range(ref start, ref end);
                    if (paragraphStr == "")
                    {
                        // An empty paragraph gets two spaces so it has content.
                        paragraphEnd.InsertBefore("  ");
                    }
                    else if (paragraphStr == "/")
                    {
                        // A paragraph holding only "/" gets a paragraph break before its mark, so
                        // the "/" is followed by a new empty paragraph.
                        paragraphEnd.InsertBefore("\r");
                    }
                }

            }
        }
    }

}
