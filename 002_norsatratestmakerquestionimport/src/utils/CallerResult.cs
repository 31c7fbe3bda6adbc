/*
 * Pairs a success flag with a string payload and can write both out as JSON.
 */
namespace norsatra.testmaker.question.import.utils
{
    public class CallerResult
    {
        public bool success { get; set; }
        public string data { get; set; }

        public CallerResult(bool success, string data)
        {
            this.success = success;
            this.data = data;
        }

        /// <summary>
        /// Serializes both public properties, ignoring reference loops instead of raising an error.
        /// </summary>
        public string ToJson()
        {

            return Newtonsoft.Json.JsonConvert.SerializeObject(this, new Newtonsoft.Json.JsonSerializerSettings()
            {
                ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore
            });
        }

    }
}
