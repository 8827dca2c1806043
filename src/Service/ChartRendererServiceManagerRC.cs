using System;

namespace Xceed.Chart.Server.Service
{
	// The remote object that hands out the connection to the chart renderer.
	public class ChartRendererServiceManagerRC : MarshalByRefObject
	{
		public ChartRendererServiceManagerRC( string sPassword, string sRendererURL )
		{
			m_sPassword = sPassword;
			m_sRendererURL = sRendererURL;
		}

		public ChartRendererInfo GetConnectionToChartRenderer( string sPassword, byte[] request )
		{
			if( sPassword != m_sPassword )
				return new ChartRendererInfo( false, c_sWrongPassword, null );

			return new ChartRendererInfo( true, null, m_sRendererURL );
		}

		// The object lives as long as the service that marshals it.
		public override object InitializeLifetimeService()
		{
			return null;
		}

		internal const string c_sWrongPassword = "The renderer service refused the password.";

		private string m_sPassword;
		private string m_sRendererURL;
	}
}
