<%@ Page Language="C#" Inherits="Welririx.Core.ReportViewer.CrystalReportStandalonePage" %>
<%@ Register Assembly="Stubs" Namespace="CrystalDecisions.Web" TagPrefix="CR" %>
<!DOCTYPE html>
<html>
<head><title>Report</title></head>
<body>
    <form id="crystalReport" runat="server">
        <asp:Label ID="m_lbError" runat="server" ForeColor="Red" />
        <asp:HiddenField ID="m_hfClosing" runat="server" />
        <CR:CrystalReportViewer ID="m_cvCrystalViewer" runat="server" />
    </form>
</body>
</html>
