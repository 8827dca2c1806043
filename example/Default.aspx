<%@ Page Language="C#" %>
<%@ Register TagPrefix="xc" Namespace="Xceed.Chart.Server" Assembly="ChartServer" %>
<html>
<body>
	<form id="Form1" runat="server">
		<xc:ChartServerControl id="Chart1" runat="server" Width="400" Height="300" />
	</form>
</body>
</html>
