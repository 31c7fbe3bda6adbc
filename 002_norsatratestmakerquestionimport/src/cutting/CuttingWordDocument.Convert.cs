/*
 * Copies the whole live Word document into an Aspose.Words Document by passing its WordOpenXML
 * through a memory stream.
 */
using System.IO;
using System.Text;
using Aspose.Words;

namespace norsatra.testmaker.question.import.cutting
{
    partial class CuttingWordDocument
    {
        /// <summary>
        /// VSTO word -> WordOpenXML -> memorystream -> asposeWord，书签和图片随之保留
        /// </summary>
        private Document convert2AsposeWord(Microsoft.Office.Tools.Word.Document sourceDoc)
        {
            object missingobj = System.Reflection.Missing.Value;
            // Range with two Missing arguments covers the entire document, so every bookmark and
            // picture in it comes along.
            string wordXml = sourceDoc.Range(ref missingobj, ref missingobj).WordOpenXML;
            MemoryStream msXml = new MemoryStream(Encoding.UTF8.GetBytes(wordXml));
            Document asposeWord = new Document(msXml, new LoadOptions());
            msXml.Close();
            return asposeWord;
        }
    }
}
