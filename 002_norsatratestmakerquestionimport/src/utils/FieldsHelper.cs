/*
 * Replaces each field of the given type with its current result text, leaving fields of other
 * types as they are.
 */
using Aspose.Words;
using Aspose.Words.Fields;

namespace norsatra.testmaker.question.import.utils
{
    public class FieldsHelper
    {
        /// <summary>
        /// 把该类型的域换成它显示的文字
        /// </summary>
        public static void convertFieldsToStaticText(Document document, FieldType targetFieldType)
        {
            foreach (Field field in document.Range.Fields)
            {
                if (field.Type == targetFieldType)
                {
                    field.Unlink();
                }
            }
        }
    }
}
