<%@ Page Language="C#" Inherits="Welririx.Core.ReportViewer.WelririxReportViewer" %>
<!DOCTYPE html>
<html>
<head><title>Report</title></head>
<body style="margin:0">
    <form id="reportViewer" runat="server">
        <asp:HiddenField ID="reportID" runat="server" />
        <iframe src="CrystalReportStandalonePage.aspx" style="width:100%;height:96vh;border:0"></iframe>
    </form>
    <script>
        window.addEventListener('pagehide', function () {
            var data = new FormData(document.getElementById('reportViewer'));
            data.append('closing', 'true');
            navigator.sendBeacon(location.href, data);
        });
    </script>
</body>
</html>
