// Stand-in for the EO WebBrowser control: no renderer; keeps page functions and queued scripts, refuses every licence key.
using System;
using System.Collections.Generic;

namespace EO.WebBrowser
{
    public static class Runtime
    {
        /// <summary>
        /// No key is accepted: the licence check stays in force.
        /// </summary>
        public static void AddLicense(string key)
        {
            throw new InvalidOperationException("EO.WebBrowser: the licence key was refused.");
        }
    }

    public delegate void JSExtInvokeHandler(object sender, JSExtInvokeArgs e);

    public class JSExtInvokeArgs : EventArgs
    {
        public object[] Arguments { get; }

        public JSExtInvokeArgs(object[] arguments)
        {
            Arguments = arguments;
        }
    }

    public class WebView
    {
        private readonly Dictionary<string, JSExtInvokeHandler> handlers = new Dictionary<string, JSExtInvokeHandler>();

        public string Url { get; set; }

        /// <summary>
        /// The scripts queued so far, in order (the page's part).
        /// </summary>
        public List<string> QueuedScripts { get; } = new List<string>();

        public void RegisterJSExtensionFunction(string name, JSExtInvokeHandler handler)
        {
            handlers[name] = handler;
        }

        public void QueueScriptCall(string script)
        {
            QueuedScripts.Add(script);
        }

        /// <summary>
        /// The page calls a registered function by name (the page's part).
        /// </summary>
        public void InvokeJSExtensionFunction(string name, params object[] arguments)
        {
            JSExtInvokeHandler handler;
            if (!handlers.TryGetValue(name, out handler))
            {
                throw new KeyNotFoundException("No JS extension function registered as " + name);
            }
            handler(this, new JSExtInvokeArgs(arguments));
        }
    }
}

namespace EO.WebBrowser.WinForm
{
    public class WebControl : System.Windows.Forms.Control
    {
        public WebView WebView { get; set; }
    }
}
