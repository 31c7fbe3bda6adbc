/*
 * Reads the settings of an action from the JSON string passed as the first argument of a
 * JavaScript call into the browser.
 */
using System;
using norsatra.testmaker.question.import.stamp;
using EO.WebBrowser;
using Newtonsoft.Json;
using norsatra.testmaker.question.import.utils;

namespace norsatra.testmaker.question.import.window_action
{
    class ActionEventConfig
    {
        public string username;
        public string password;
        public string questionId;
        public int eduSysId;
        public int subjectId;
        public int creatorId;
        public int amount;
        public StampType stampType;
        public TargetType targetType;




         /// <summary>
         /// Returns null if the call has no arguments, the first argument is not a string, or the
         /// JSON cannot be read; keys missing from the JSON leave fields at their defaults.
         /// </summary>
         public static explicit operator ActionEventConfig (JSExtInvokeArgs _event){
            ActionEventConfig obj = null;
            try{
                string json = (string)_event.Arguments[0];

                obj = JsonHelper.DeserializeJsonToObject<ActionEventConfig>(json);


            }catch(Exception _e){

            }
            return obj;
        }       
    }

}
