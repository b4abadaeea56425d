using System;
using System.Web;

namespace Welririx.UI.Web
{
    /// <summary>
    /// Called back with the arguments that the user's answer posts.
    /// </summary>
    public delegate Welririx.Core.Result EventDelegate(params object[] args);

    /// <summary>
    /// Keys of values that pages share through the session.
    /// </summary>
    public static class SessionConstants
    {
        public const string ReportInfo = "ReportInfo";
    }

    /// <summary>
    /// Something the browser is told to do after a request: the page renders it as a call of welririx.run.
    /// </summary>
    public abstract class Command
    {
        private string _name;
        private object[] _arguments;

        protected Command(string name, params object[] arguments)
        {
            _name = name;
            _arguments = arguments;
        }

        /// <summary>
        /// The client script of the command; URLs relative to the site are made absolute paths of the site.
        /// </summary>
        public string ToScript(string applicationPath)
        {
            string script = "welririx.run(" + HttpUtility.JavaScriptStringEncode(_name, true);
            foreach (object argument in _arguments)
            {
                object value = argument;
                if (argument is Uri)
                {
                    string url = argument.ToString();
                    value = url.Contains(":") || url.StartsWith("/") ? url : applicationPath.TrimEnd('/') + "/" + url;
                }
                script += ", " + (value is int || value is bool ? value.ToString().ToLowerInvariant() : HttpUtility.JavaScriptStringEncode(Convert.ToString(value), true));
            }
            return script + ");";
        }

        protected static Uri Url(string url)
        {
            return new Uri(url ?? string.Empty, UriKind.RelativeOrAbsolute);
        }
    }

    /// <summary>
    /// Opens an application page in a child window.
    /// </summary>
    public class CmdOpenChildBrowser : Command
    {
        public CmdOpenChildBrowser(string url, int width, int height, bool modal) : base("openChild", Url(url), width, height, modal) { }
    }

    /// <summary>
    /// Opens a page in a window of the application that frames it.
    /// </summary>
    public class CmdOpenIFrameBrowser : Command
    {
        public CmdOpenIFrameBrowser(string url, int width, int height) : base("openIFrame", Url(url), width, height) { }
    }

    /// <summary>
    /// Opens a page outside the application in a window of its own.
    /// </summary>
    public class CmdOpenNonWelririxWindow : Command
    {
        public CmdOpenNonWelririxWindow(string url, int width, int height, bool modal) : base("openWindow", Url(url), width, height, modal) { }
    }

    /// <summary>
    /// Opens an applet page as a modal window.
    /// </summary>
    public class CmdOpenModalWindow : Command
    {
        public CmdOpenModalWindow(string url, int width, int height, string title) : base("openModal", Url(url), width, height, title) { }
    }

    /// <summary>
    /// Closes the window of the page.
    /// </summary>
    public class CmdCloseWindow : Command
    {
        public CmdCloseWindow() : base("close") { }
    }

    /// <summary>
    /// Shows a validation message at a control.
    /// </summary>
    public class CmdSetValidationMsg : Command
    {
        public CmdSetValidationMsg(string controlId, string message) : base("validation", controlId, message) { }
    }

    /// <summary>
    /// Shows a message; a Yes/No box posts the answer to the applet's callback.
    /// </summary>
    public class CmdShowMessageBox : Command
    {
        public enum MessageBoxType { OK, YesNo }

        public enum MessageBoxButton { None, Reset }

        public CmdShowMessageBox(string message) : base("messageBox", message, string.Empty, string.Empty, string.Empty) { }

        public CmdShowMessageBox(string message, MessageBoxType type, string title, string appletId, EventDelegate callBack)
            : base("messageBox", message, title, appletId, type == MessageBoxType.YesNo && callBack != null ? callBack.Method.Name : string.Empty) { }
    }
}
