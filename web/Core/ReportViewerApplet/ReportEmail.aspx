<%@ Page Language="C#" Inherits="Welririx.Core.ReportViewer.ReportEmail" %>
<%@ Register Assembly="Welririx.ReportViewer" Namespace="Welririx.UI.Web.Controls" TagPrefix="w" %>
<!DOCTYPE html>
<html>
<head><title>Welririx8 Report Email Message</title></head>
<body>
    <form id="reportEmail" runat="server">
        <table>
            <tr><td>From</td><td><w:EditBox ID="ebFrom" runat="server" Width="500px" /></td></tr>
            <tr><td>To</td><td><w:EditBox ID="ebTo" runat="server" Width="500px" /></td></tr>
            <tr><td>CC</td><td><w:EditBox ID="ebCC" runat="server" Width="500px" /></td></tr>
            <tr><td>BCC</td><td><w:EditBox ID="ebBCC" runat="server" Width="500px" /></td></tr>
            <tr><td>Subject</td><td><w:EditBox ID="ebSubject" runat="server" Width="500px" /></td></tr>
            <tr><td>Attachment</td><td><w:EditBox ID="ebAttachments" runat="server" Width="500px" /></td></tr>
            <tr><td colspan="2"><w:HTMLComments ID="HTMLComments" runat="server" Width="600px" Height="400px" /></td></tr>
        </table>
        <input type="button" value="Send" onclick="welririx.post(this.form.__APPLET.value, 'OnClickSendEmail')" />
        <input type="button" value="Close" onclick="welririx.post(this.form.__APPLET.value, 'OnClickCloseEmail')" />
    </form>
</body>
</html>
