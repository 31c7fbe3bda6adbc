/*
 * Exposes HTTP POST and GET to JavaScript running in an EO WebView. Register adds two JS extension
 * functions. Each one reads a callback name and a JSON parameter string, passes the parsed
 * CallHttpParams to the matching event, and queues a script that calls window.<callback> with the
 * result's JSON. Each Register* method also attaches a default event handler, and that handler
 * performs the request through UploadFile.Instance.
 */
using EO.WebBrowser;
using System;

namespace norsatra.testmaker.question.import.utils
{
    /// <summary>
    /// 封装与Javascript的交互
    /// </summary>
    public class EoBrowserCaller
    {
        /// <summary>
        /// Invoked when JavaScript calls the POST function. Because this is a Func event, a
        /// multicast invocation returns only the last handler's result, so a handler added after
        /// the default one decides what JavaScript receives.
        /// </summary>
        public event Func<CallHttpParams, CallerResult> onCallHttpPost;
        /// <summary>
        /// 向JavaScript公开远程调用接口
        /// </summary>
        /// <param name="webView"></param>
        public void Register(WebView webView)
        {
            RegisterCallHttpPost(webView);
            RegisterCallHttpGet(webView);
        }

        static string fn_name_callHttpPost = "EoBrowserCaller_callHttpPost";

        static string fn_name_callHttpGet = "EoBrowserCaller_callHttpGet";
        /// <summary>
        /// 公开接口：
        /// EoBrowserCaller_callHttpPost(
        ///     1. functionName 将调用返回结果通知到JS中指定的function
        ///     2. params 以json字符串传递调用参数
        /// );
        /// </summary>
        /// <param name="webView"></param>
        private void RegisterCallHttpPost(WebView webView)
        {
            // The callback runs later, when JavaScript calls the function, and by then the default
            // handler below has already been attached to onCallHttpPost.
            webView.RegisterJSExtensionFunction(fn_name_callHttpPost, (sender, evt) => {
                // Argument 0 is the name of a global JavaScript function and argument 1 is the
                // JSON parameters; a non-string value becomes null through the as cast.
                var functionName = (evt.Arguments[0] as string);
                var paramsJson = (evt.Arguments[1] as string);
                var param = CallHttpParams.ParseJson(paramsJson);
                var callerResult = onCallHttpPost(param);
                // For example, a callback named onDone produces "window.onDone(" followed by the
                // result JSON and ")", queued to run in the page.
                var script = string.Format("window.{0}({1})", functionName, callerResult.ToJson());
                webView.QueueScriptCall(script);
            });

            onCallHttpPost += (param) => {
                // The default handler posts param.data to param.url and always reports success
                // with whatever response UploadFile returns.
                var resJson = UploadFile.Instance.post(param.url, param.data);
                return new CallerResult(true, resJson);
            };
        }

        public event Func<CallHttpParams, CallerResult> onCallHttpGet;
        /// <summary>
        /// 公开接口：
        /// EoBrowserCaller_callHttpGet(
        ///     1. functionName 将调用返回结果通知到JS中指定的function
        ///     2. params 以json字符串传递调用参数
        /// );
        /// </summary>
        /// <param name="webView"></param>
        private void RegisterCallHttpGet(WebView webView)
        {
            webView.RegisterJSExtensionFunction(fn_name_callHttpGet, (sender, evt) => {
                var functionName = (evt.Arguments[0] as string);
                var paramsJson = (evt.Arguments[1] as string);
                var param = CallHttpParams.ParseJson(paramsJson);
                // This mirrors the POST path but invokes onCallHttpGet, whose default handler
                // ignores param.data.
                var callerResult = onCallHttpGet(param);
                var script = string.Format("window.{0}({1})", functionName, callerResult.ToJson());
                webView.QueueScriptCall(script);
            });

            onCallHttpGet += (param) => {
                // Only the URL is passed on for a GET, and the response is wrapped as a successful
                // CallerResult.
                var resJson = UploadFile.Instance.get(param.url);
                return new CallerResult(true, resJson);
            };
        }
    }
}
