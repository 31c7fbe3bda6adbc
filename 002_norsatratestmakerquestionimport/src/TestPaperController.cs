/*
 * Runs the import for the active document against the add-in's shared tree: cutting, then
 * uploadFile, then a post of the tree with the bank settings, returning the parsed reply.
 */
using System;
using norsatra.testmaker.question.import.config;
using norsatra.testmaker.question.import.cutting;
using norsatra.testmaker.question.import.utils;

namespace norsatra.testmaker.question.import
{
    /// <summary>
    /// 导入试卷：剪切已标记的试题并上传，再把试题树提交到题库
    /// </summary>
    public class TestPaperController
    {
        public CallerResult import()
        {
            try
            {
                VSTOConfig config = Global.Instance.vstoConfig;
                ThisAddIn addIn = Globals.ThisAddIn;
                CuttingWordDocument cuttingWordDocument = new CuttingWordDocument(config);
                cuttingWordDocument.cuttingWord(addIn.root, addIn.document);
                cuttingWordDocument.uploadFile(addIn.root);
                // Only root's children are sent, not the root itself; the JSON property names come
                // from the config member names.
                var paper = new { config.qbankId, config.userId, config.eduSys, config.subject, config.grade, questions = addIn.root.children };
                string json = UploadFile.Instance.post(config.env.tutorTestworkshopContext + "/question/import", JsonHelper.SerializeObject(paper));
                return JsonHelper.DeserializeJsonToObject<CallerResult>(json);
            }
            catch (Exception err)
            {
                // Errors from any step become a CallerResult built from false and the exception
                // message, so callers get a result, not an exception.
                return new CallerResult(false, err.Message);
            }
        }
    }
}
