using System;
using System.Collections;
using System.ComponentModel;
using Xunit;

namespace Xceed.Chart.Server.Tests
{
	// The control in-process, created behind the licence check as the designer's serializer does.
	public class ControlTests
	{
		[ Fact ]
		public void DefaultConstructorIsRefusedWithoutLicense()
		{
			Assert.Throws<LicenseException>( delegate { new ChartServerControl(); } );
		}

		[ Fact ]
		public void PostBackRaisesTheDescribedEventOnlyWhenTheArgumentParses()
		{
			ChartServerControl control = new ChartServerControl( GetType() );
			control.DataPoint += new EventHandler( OnChartEvent );

			control.RaisePostBackEvent( "256,0,1,3" );
			Assert.Equal( 0, m_Params[ "chartIndex" ] );
			Assert.Equal( 1, m_Params[ "serieIndex" ] );
			Assert.Equal( 3, m_Params[ "dataPointIndex" ] );

			m_Params = null;
			control.RaisePostBackEvent( "256,x" );
			Assert.Null( m_Params );
		}

		[ Fact ]
		public void StateTravelsToAnotherControlThroughStringHolders()
		{
			ChartServerControl source = new ChartServerControl( GetType() );
			source.Labels.Add( "Sales" );
			ChartServerControl target = new ChartServerControl( GetType() );

			target.StringHolderCollection = source.StringHolderCollection;
			Assert.Equal( new object[] { "Sales" }, target.Labels.ToArray() );
		}

		private void OnChartEvent( object sender, EventArgs e )
		{
			m_Params = ( (ParamMapEventArgs)e ).Params;
		}

		private Hashtable m_Params;
	}
}
