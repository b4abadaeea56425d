<%@ Page Language="C#" Inherits="Welririx.Core.ReportViewer.ReportOptionsPage" %>
<%@ Register Assembly="Welririx.ReportViewer" Namespace="Welririx.UI.Web.Controls" TagPrefix="w" %>
<!DOCTYPE html>
<html>
<head><title>Report Options</title></head>
<body>
    <form id="reportOptions" runat="server">
        <w:NavigationBar ID="NavigationBar1" runat="server" />
        <w:GroupArea ID="_gbOptions" runat="server" />
        <input type="button" value="Show report" onclick="welririx.post(this.form.__APPLET.value, 'OnShowReport')" />
    </form>
</body>
</html>
