using System;
using System.Collections.Generic;
using System.Text;
using System.Web.UI;
using Welririx.Core;

namespace Welririx.UI.Web.Controls
{
    /// <summary>
    /// A page of the application. It hosts the applet named by the "applet" query value or the posted
    /// __APPLET field: on the first request it runs the applet's InitialLoad, on a post it calls the applet's
    /// public method named by __APPLETEVENT with __APPLETARGS. Commands that applets add are rendered as
    /// client script, and a failed Result is shown in a message box.
    /// </summary>
    public class Page : System.Web.UI.Page
    {
        #region Variables
        private const string CLIENT_SCRIPT =
            "var welririx = {" +
            "post: function (applet, name, arg) { var f = document.forms[0]; f.__APPLET.value = applet; f.__APPLETEVENT.value = name; f.__APPLETARGS.value = arg || ''; f.submit(); }," +
            "run: function (cmd, a, b, c, d) {" +
            " if (cmd == 'openChild' || cmd == 'openWindow' || cmd == 'openModal') { window.open(a, '_blank', 'width=' + b + ',height=' + c + ',resizable=yes,scrollbars=yes'); }" +
            " else if (cmd == 'openIFrame') { var fr = document.createElement('iframe'); fr.src = a; fr.width = b; fr.height = c; document.body.appendChild(fr); }" +
            " else if (cmd == 'close') { window.close(); }" +
            " else if (cmd == 'validation') { var el = document.getElementById(a); alert(b); if (el) el.focus(); }" +
            " else if (cmd == 'messageBox') { if (d) { welririx.post(c, d, confirm(a) ? 'Yes' : 'No'); } else { alert(a); } } } };";
        private readonly List<Command> _commands = new List<Command>();
        private VisualApplet _applet;
        #endregion

        #region Methods
        public Result AddCommand(Command command)
        {
            _commands.Add(command);
            return Result.Success;
        }

        /// <summary>
        /// The control of the id or unique id anywhere on the page.
        /// </summary>
        public Control FindControlById(string id)
        {
            return FindControl(id) ?? FindControlById(this, id);
        }

        private static Control FindControlById(Control parent, string id)
        {
            foreach (Control child in parent.Controls)
            {
                Control found = child.ID == id ? child : FindControlById(child, id);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// Hosts the applet on this page for the request.
        /// </summary>
        private void HostApplet(VisualApplet applet)
        {
            _applet = applet;
            _applet.Page = this;
        }

        /// <summary>
        /// Shows a failed result to the user.
        /// </summary>
        private void ShowResult(Result result)
        {
            if (result != null && result.HasFailed)
            {
                AddCommand(new CmdShowMessageBox(result.Description));
            }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            VisualApplet applet = VisualApplet.Find(Request.Form["__APPLET"] ?? Request.QueryString["applet"]);
            if (applet != null)
            {
                HostApplet(applet);
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (_applet == null)
            {
                return;
            }
            string eventName = Request.Form["__APPLETEVENT"];
            if (!string.IsNullOrEmpty(eventName))
            {
                ShowResult(RunApplet(() => _applet.RaiseEvent(eventName, Request.Form["__APPLETARGS"])));
            }
            else if (!IsPostBack)
            {
                ShowResult(RunApplet(_applet.RunInitialLoad));
            }
        }

        private static Result RunApplet(Func<Result> action)
        {
            try
            {
                return action();
            }
            catch (Exception err)
            {
                while (err is System.Reflection.TargetInvocationException && err.InnerException != null)
                {
                    err = err.InnerException;
                }
                ResultException resultError = err as ResultException;
                return resultError != null && resultError.Result != null ? resultError.Result : new Result(32041L, ResultSeverity.Error, err);
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            ClientScript.RegisterHiddenField("__APPLET", _applet == null ? string.Empty : _applet.AppletID);
            ClientScript.RegisterHiddenField("__APPLETEVENT", string.Empty);
            ClientScript.RegisterHiddenField("__APPLETARGS", string.Empty);
            ClientScript.RegisterClientScriptBlock(typeof(Page), "welririx", CLIENT_SCRIPT, true);
            StringBuilder script = new StringBuilder();
            foreach (Command command in _commands)
            {
                script.AppendLine(command.ToScript(Request.ApplicationPath));
            }
            ClientScript.RegisterStartupScript(typeof(Page), "commands", script.ToString(), true);
        }
        #endregion
    }
}
