using System;
using System.IO;
using Xceed.Chart.Core;
using Xceed.Chart.Utilities;

namespace Xceed.Chart.Server.Service
{
	// The remote object that renders a chart from its state, as the request's response says.
	public class ChartRendererManagerRC : MarshalByRefObject
	{
		public ChartRendererManagerRC( string sPassword )
		{
			m_sPassword = sPassword;
		}

		public ChartRenderResult Render( string sPassword, byte[] data )
		{
			if( sPassword != m_sPassword )
				return new ChartRenderResult( ChartRendererServiceManagerRC.c_sWrongPassword );

			ChartRenderRequest request = (ChartRenderRequest)BinarySerializer.Deserialize( data );

			// The state is wired to a new chart as the control's State setter wires one.
			ChartControlBase chart = new ChartControlBase( null );
			ChartServerControlState state = new ChartServerControlState( null );
			state.m_BaseControl = chart;
			chart.CreateNonSerializedObjects();
			chart.UpdateBackpointers( null );
			state.LoadFromStream( new MemoryStream( request.State ) );

			return request.Response.Render( chart, request );
		}

		// The object lives as long as the service that marshals it.
		public override object InitializeLifetimeService()
		{
			return null;
		}

		private string m_sPassword;
	}
}
