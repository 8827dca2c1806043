// Stand-in for the chart renderer service program: hosts the two remote classes of the
// control's Service namespace over .NET Remoting on 127.0.0.1 until it is stopped.
using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using System.Threading;
using Xceed.Chart.Server.Service;

namespace Xceed.Chart.Server.RendererService
{
	public class Program
	{
		// RendererService.exe PORT PASSWORD
		public static void Main( string[] args )
		{
			int nPort = int.Parse( args[ 0 ] );
			string sPassword = args[ 1 ];

			Hashtable properties = new Hashtable();
			properties[ "port" ] = nPort;
			properties[ "bindTo" ] = "127.0.0.1";
			properties[ "hostName" ] = "127.0.0.1";
			ChannelServices.RegisterChannel( new HttpChannel( properties, null, null ), false );

			string sRendererURL = "http://127.0.0.1:" + nPort + "/ChartRendererManagerRC";
			RemotingServices.Marshal( new ChartRendererServiceManagerRC( sPassword, sRendererURL ), "ChartRendererServiceManagerRC" );
			RemotingServices.Marshal( new ChartRendererManagerRC( sPassword ), "ChartRendererManagerRC" );

			Console.WriteLine( "Renderer service listening on 127.0.0.1:" + nPort );
			Thread.Sleep( Timeout.Infinite );
		}
	}
}
