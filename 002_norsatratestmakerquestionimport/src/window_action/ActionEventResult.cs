/*
 * Serializes to JSON with exactly two keys: type, written as the enum name rather than its number,
 * and _params, holding whatever object was passed in.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace norsatra.testmaker.question.import.window_action
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ActionEventResult
    {
        [JsonProperty]
        [JsonConverter(typeof(StringEnumConverter))]
        private ActionEventType type;
        [JsonProperty]
        private object _params;

        public ActionEventResult(ActionEventType type, object _params)
        {
            this.type = type;
            this._params = _params;
        }
    }

}
