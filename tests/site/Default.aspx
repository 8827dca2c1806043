<%@ Page Language="C#" %>
<%@ Import Namespace="Xceed.Chart.Server" %>
<script runat="server">
	// Query: remote (out-of-process rendering), password, state (SaveChartState), save
	// (SaveChartStateToTempFile), click (handles ControlBackground), label (added on the first request).
	ChartServerControl m_Chart;

	void Page_Init( object sender, EventArgs e )
	{
		m_Chart = new ChartServerControl( GetType() );
		m_Chart.ID = "Chart";
		GeneralSettings settings = m_Chart.ServerConfiguration.GeneralSettings;
		settings.UseOutOfProcessRendering = Request[ "remote" ] != null;
		if( Request[ "password" ] != null )
			settings.ServiceManagerPassword = Request[ "password" ];
		m_Chart.SaveChartState = Request[ "state" ] != null;
		if( Request[ "click" ] != null )
			m_Chart.ControlBackground += new EventHandler( Chart_ControlBackground );
		Form1.Controls.Add( m_Chart );
	}

	void Page_Load( object sender, EventArgs e )
	{
		if( !IsPostBack && Request[ "label" ] != null )
			m_Chart.Labels.Add( Request[ "label" ] );
		if( Request[ "save" ] != null )
			m_Chart.SaveChartStateToTempFile();
	}

	void Page_PreRender( object sender, EventArgs e )
	{
		Labels.Text = "Labels: " + string.Join( ",", (string[])m_Chart.Labels.ToArray( typeof( string ) ) );
	}

	void Chart_ControlBackground( object sender, EventArgs e )
	{
		Output.Text = "ControlBackground raised";
	}
</script>
<html>
<body>
	<form id="Form1" runat="server">
		<asp:Literal id="Labels" runat="server" />
		<asp:Literal id="Output" runat="server" />
	</form>
</body>
</html>
