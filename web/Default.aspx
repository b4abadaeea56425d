<%@ Page Language="C#" Inherits="Welririx.UI.Web.Controls.Page" %>
<%@ Import Namespace="System.Collections" %>
<%@ Import Namespace="System.Data" %>
<%@ Import Namespace="Welririx.Core" %>
<%@ Import Namespace="Welririx.Core.Business" %>
<%@ Import Namespace="Welririx.Core.ConfigurationNew.Derived.Reports" %>
<%@ Import Namespace="Welririx.Core.ReportViewer" %>
<%@ Import Namespace="Welririx.UI.Web" %>
<%@ Import Namespace="Welririx.UI.Web.Controls" %>
<script runat="server">
    /// <summary>
    /// The host's part: a parent applet that gives the report viewer the values of the start page's fields,
    /// a permit component and the rows selected in its grid.
    /// </summary>
    public class StartApplet : VisualApplet
    {
        public const string Moniker = "Welririx.Host.StartApplet";
        public const string PageName = "Main";

        private static string Field(string name)
        {
            return HttpContext.Current.Request.Form["param_" + name];
        }

        /// <summary>
        /// The field of the component list, typed as the list is: a date, an amount, a yes/no, the owner
        /// component or the grid; other values with commas give an array.
        /// </summary>
        public override object GetReportParameter(string componentListId)
        {
            string value = Field(componentListId);
            switch (componentListId)
            {
                case "Owner":
                    Component owner = new Component();
                    owner.PrimaryKey = "OWNER_" + Field("Permit");
                    return owner;
                case "Grid":
                    return ControlValues["Grid"];
            }
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }
            switch (componentListId)
            {
                case "Issued":
                    return DateTime.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
                case "Fee":
                    return decimal.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
                case "Paid":
                    return bool.Parse(value);
            }
            return value.Contains(",") ? (object)value.Split(',') : value;
        }

        /// <summary>
        /// The permit of the Permit field for the search id of Welririx.Host.Permit; none for others.
        /// </summary>
        public override object GetBusinessObjectComponent(string searchId)
        {
            if (!searchId.StartsWith(Permit.Moniker + ":"))
            {
                return null;
            }
            Permit permit = new Permit();
            permit.PrimaryKey = Field("Permit");
            permit.Applicant = Field("Applicant");
            permit.Address = Field("Address");
            return permit;
        }

        /// <summary>
        /// The grid of permits with the rows the user selected.
        /// </summary>
        public override IDictionary ControlValues
        {
            get
            {
                DataTable table = new DataTable("Permits");
                table.Columns.Add("PermitKey");
                table.Columns.Add("Applicant");
                table.Rows.Add("PERMIT_1001", "Ada Lovelace");
                table.Rows.Add("PERMIT_1002", "Alan Turing");
                table.Rows.Add("PERMIT_1003", "Grace Hopper");
                GridState grid = new GridState();
                grid.Data = table.DefaultView;
                grid.PrimaryColumn = "PermitKey";
                foreach (string row in (HttpContext.Current.Request.Form.GetValues("GridRow") ?? new string[0]))
                {
                    grid.SelectedRows.Add(new GridState.GridRow(table.Rows[int.Parse(row)]));
                }
                Hashtable values = new Hashtable();
                values["Grid"] = grid;
                return values;
            }
        }
    }

    /// <summary>
    /// A permit, the business object of the keyword reports.
    /// </summary>
    public class Permit : Component
    {
        public const string Moniker = "Welririx.Host.Permit";

        public string PermitNumber { get { return Convert.ToString(PrimaryKey); } }
        public string Applicant { get; set; }
        public string Address { get; set; }
    }

    private StartApplet Host
    {
        get
        {
            if (Session["StartPage.Host"] == null)
            {
                Session["StartPage.Host"] = new StartApplet();
            }
            StartApplet host = (StartApplet)Session["StartPage.Host"];
            host.Page = this;
            return host;
        }
    }

    /// <summary>
    /// The report viewer that the page started last, found by its id.
    /// </summary>
    private VisualApplet Viewer
    {
        get { return VisualApplet.Find(Session["StartPage.Viewer"] as string); }
        set { Session["StartPage.Viewer"] = value == null ? null : value.AppletID; }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        if (!IsPostBack || Request.Form["__APPLETEVENT"] != null && Request.Form["__APPLETEVENT"] != string.Empty)
        {
            return;
        }
        Result result = Result.Success;
        try
        {
            VisualApplet previous = Viewer;
            if (Request.Form["close"] != null)
            {
                if (previous != null)
                {
                    previous.Page = this;
                    previous.Close();
                    Viewer = null;
                }
                lbResult.Text = "Report viewer closed.";
                return;
            }
            ReportViewerApplet viewer = new ReportViewerApplet();
            viewer.Page = this;
            viewer.Register();
            Viewer = viewer;
            if (Request.Form["dashboard"] != null)
            {
                Hashtable parameters = new Hashtable();
                parameters["PermitId"] = Request.Form["param_Permit"];
                result = viewer.InitView(Request.Form["DashboardName"], parameters);
            }
            else if (Request.Form["report"] != null)
            {
                result = viewer.InitView(StartApplet.Moniker, StartApplet.PageName, Request.Form["report"], Host);
            }
        }
        catch (ResultException err)
        {
            result = err.Result;
        }
        lbResult.Text = result.IsSuccess ? "Report started." : HttpUtility.HtmlEncode(result.Description);
    }
</script>
<!DOCTYPE html>
<html>
<head><title>Welririx reports</title></head>
<body>
    <form id="startForm" runat="server">
        <h1>Reports</h1>
        <p>Permit <input name="param_Permit" value="<%= HttpUtility.HtmlAttributeEncode(Request.Form["param_Permit"] ?? "1001") %>" />
           Applicant <input name="param_Applicant" value="<%= HttpUtility.HtmlAttributeEncode(Request.Form["param_Applicant"] ?? "Ada Lovelace") %>" />
           Address <input name="param_Address" value="<%= HttpUtility.HtmlAttributeEncode(Request.Form["param_Address"] ?? "12 Analytical Row") %>" />
           E-mail <input name="param_Email" value="<%= HttpUtility.HtmlAttributeEncode(Request.Form["param_Email"] ?? "ada@example.org") %>" /></p>
        <p>Issued between (from,to) <input name="param_Dates" value="<%= HttpUtility.HtmlAttributeEncode(Request.Form["param_Dates"] ?? "2026-01-01,2026-06-30") %>" />
           Statuses <input name="param_Statuses" value="<%= HttpUtility.HtmlAttributeEncode(Request.Form["param_Statuses"] ?? "Open,Issued,Closed") %>" /></p>
        <p>Issued on <input name="param_Issued" value="<%= HttpUtility.HtmlAttributeEncode(Request.Form["param_Issued"] ?? "2026-03-15") %>" />
           Fee <input name="param_Fee" value="<%= HttpUtility.HtmlAttributeEncode(Request.Form["param_Fee"] ?? "125.50") %>" />
           Paid <input name="param_Paid" value="<%= HttpUtility.HtmlAttributeEncode(Request.Form["param_Paid"] ?? "true") %>" /></p>
        <table>
            <tr><th></th><th>Permit</th><th>Applicant</th></tr>
            <tr><td><input type="checkbox" name="GridRow" value="0" /></td><td>PERMIT_1001</td><td>Ada Lovelace</td></tr>
            <tr><td><input type="checkbox" name="GridRow" value="1" /></td><td>PERMIT_1002</td><td>Alan Turing</td></tr>
            <tr><td><input type="checkbox" name="GridRow" value="2" /></td><td>PERMIT_1003</td><td>Grace Hopper</td></tr>
        </table>
        <ul>
        <% foreach (ReportConfigElement report in ServerApplication.ReportsConfig.Config.GetPage(StartApplet.Moniker, StartApplet.PageName).Reports) { %>
            <li><button type="submit" name="report" value="<%= report.Name %>"><%= HttpUtility.HtmlEncode(report.DisplayText) %></button></li>
        <% } %>
        </ul>
        <p>Dashboard report <input name="DashboardName" value="PermitDashboard" /> <button type="submit" name="dashboard" value="1">Preview</button>
           <button type="submit" name="close" value="1">Close</button></p>
        <p id="result"><asp:Label ID="lbResult" runat="server" /></p>
    </form>
</body>
</html>
