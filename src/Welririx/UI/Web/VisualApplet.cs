using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Web;
using System.Web.SessionState;
using Welririx.Core;
using Welririx.Core.Business;

namespace Welririx.UI.Web
{
    /// <summary>
    /// A unit of the application's web UI. A page hosts a new instance of it for each request; its state
    /// lives in the session under MakeIDString(key), or in the applet itself where there is no session.
    /// </summary>
    public class VisualApplet
    {
        #region Variables
        private const string APPLET_SESSION_PREFIX = "Welririx.Applet.";
        private string _appletId = Guid.NewGuid().ToString("N");
        private readonly Dictionary<string, object> _localState = new Dictionary<string, object>();
        private Welririx.UI.Web.Controls.Page _page;
        private User _currentUser = new User();
        #endregion

        #region Properties
        public string AppletID { get { return _appletId; } }

        /// <summary>
        /// The page that hosts the applet for the current request.
        /// </summary>
        public Welririx.UI.Web.Controls.Page Page
        {
            get { return _page ?? (HttpContext.Current == null ? null : HttpContext.Current.Handler as Welririx.UI.Web.Controls.Page); }
            set { _page = value; }
        }

        /// <summary>
        /// The signed-in user.
        /// </summary>
        public User CurrentUser { get { return _currentUser; } }

        /// <summary>
        /// The values of the applet's controls by id.
        /// </summary>
        public virtual IDictionary ControlValues { get { return new Hashtable(); } }

        private static HttpSessionState Session
        {
            get { return HttpContext.Current == null ? null : HttpContext.Current.Session; }
        }
        #endregion

        #region Hosting
        /// <summary>
        /// A new instance of the applet of the id that this session registered, or null.
        /// </summary>
        public static VisualApplet Find(string appletId)
        {
            string typeName = string.IsNullOrEmpty(appletId) || Session == null ? null : Session[APPLET_SESSION_PREFIX + appletId] as string;
            if (typeName == null)
            {
                return null;
            }
            VisualApplet applet = (VisualApplet)Activator.CreateInstance(Type.GetType(typeName));
            applet._appletId = appletId;
            return applet;
        }

        /// <summary>
        /// Registers the applet's id and class in the session so that later requests find it.
        /// </summary>
        public void Register()
        {
            Session[APPLET_SESSION_PREFIX + AppletID] = GetType().AssemblyQualifiedName;
        }

        /// <summary>
        /// Ends the applet: its state is cleaned up and the session forgets it.
        /// </summary>
        public void Close()
        {
            CleanUpStateSettings();
            if (Session != null)
            {
                Session.Remove(APPLET_SESSION_PREFIX + AppletID);
            }
        }

        internal Result RunInitialLoad()
        {
            return InitialLoad();
        }

        /// <summary>
        /// Calls the applet's public method of the name with the arguments, as a posted event.
        /// </summary>
        internal Result RaiseEvent(string name, params object[] args)
        {
            MethodInfo method = GetType().GetMethod(name, BindingFlags.Public | BindingFlags.Instance);
            ParameterInfo[] parameters = method.GetParameters();
            object[] values = new object[parameters.Length];
            if (parameters.Length == 1 && parameters[0].ParameterType == typeof(object[]))
            {
                values[0] = args;
            }
            else
            {
                for (int i = 0; i < parameters.Length; i++)
                {
                    values[i] = args[i];
                }
            }
            return (Result)method.Invoke(this, values);
        }

        protected virtual Result InitialLoad()
        {
            return Result.Success;
        }

        protected virtual void CleanUpStateSettings()
        {
        }
        #endregion

        #region State
        public string MakeIDString(string key)
        {
            return AppletID + "." + key;
        }

        public object GetStateValue(string key)
        {
            if (Session != null)
            {
                return Session[MakeIDString(key)];
            }
            object value;
            return _localState.TryGetValue(key, out value) ? value : null;
        }

        public void SaveStateValue(string key, object value)
        {
            if (Session != null)
            {
                Session[MakeIDString(key)] = value;
            }
            else
            {
                _localState[key] = value;
            }
        }

        public void ClearStateValue(string key)
        {
            if (Session != null)
            {
                Session.Remove(MakeIDString(key));
            }
            _localState.Remove(key);
        }
        #endregion

        #region Parent Services
        /// <summary>
        /// The value that the applet gives a report for a component list; none by default.
        /// </summary>
        public virtual object GetReportParameter(string componentListId)
        {
            return null;
        }

        /// <summary>
        /// The business object that the applet holds for a search id; none by default.
        /// </summary>
        public virtual object GetBusinessObjectComponent(string searchId)
        {
            return null;
        }
        #endregion

        #region Controls
        public System.Web.UI.Control FindControl(string id)
        {
            return Page == null ? null : Page.FindControlById(id);
        }

        public string GetDecoratedName(string id)
        {
            System.Web.UI.Control control = FindControl(id);
            return control == null ? id : control.UniqueID;
        }

        /// <summary>
        /// The posted value of a control, typed by the control: a CheckBox gives a bool.
        /// </summary>
        public object GetControlValue(string id)
        {
            System.Web.UI.Control control = FindControl(id);
            string posted = Page.Request.Form[control == null ? id : control.UniqueID];
            if (control is System.Web.UI.WebControls.CheckBox)
            {
                return posted != null;
            }
            return posted;
        }

        public Result SetControlAttribute(string id, string attribute, string value)
        {
            System.Web.UI.WebControls.WebControl control = FindControl(id) as System.Web.UI.WebControls.WebControl;
            if (control == null)
            {
                return new Result(32041L, ResultSeverity.Error, "Control not found: " + id);
            }
            control.Attributes[attribute] = value;
            return Result.Success;
        }
        #endregion

        #region Windows
        /// <summary>
        /// Opens an applet page of this applet as a modal window.
        /// </summary>
        public Result OpenModalWindow(string url, int width, int height, string title)
        {
            Register();
            return Page.AddCommand(new CmdOpenModalWindow(url + (url.Contains("?") ? "&" : "?") + "applet=" + AppletID, width, height, title));
        }

        public Result OpenMessageBox(string message)
        {
            return Page.AddCommand(new CmdShowMessageBox(message));
        }

        /// <summary>
        /// Shows a message box; the user's answer is posted to the callback, a public method of this applet.
        /// </summary>
        public Result OpenMessageBox(string message, CmdShowMessageBox.MessageBoxType type, string title, string buttonType, int width, int height, bool showBackMask, EventDelegate callBack, CmdShowMessageBox.MessageBoxButton button)
        {
            Register();
            return Page.AddCommand(new CmdShowMessageBox(message, type, title, AppletID, callBack));
        }

        /// <summary>
        /// Closes the modal window and ends the applet.
        /// </summary>
        public Result CloseModalView()
        {
            Result oResult = Page.AddCommand(new CmdCloseWindow());
            Close();
            return oResult;
        }

        /// <summary>
        /// Closes the modal window and calls the applet's public method of the name with the arguments.
        /// </summary>
        public Result CloseModalView(string methodName, params object[] args)
        {
            Result oResult = RaiseEvent(methodName, args);
            return oResult + Page.AddCommand(new CmdCloseWindow());
        }
        #endregion

        #region Services
        public string LoadLocalString(string key, params string[] args)
        {
            return ServerApplication.Strings.LoadLocalString(key, this, args);
        }

        public object NewComponent(string moniker)
        {
            return ServerApplication.NewComponent(moniker, CurrentUser);
        }
        #endregion
    }

    /// <summary>
    /// An applet that a parent applet starts.
    /// </summary>
    public class ChildVisualApplet : VisualApplet
    {
    }
}
