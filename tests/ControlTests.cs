/*
 * Covers four paths of the control: the licence refusal of the parameterless constructor, postback
 * dispatch from a description string, concurrent remoting connections, and state transfer through
 * StringHolders. Licenser throws on every call, so each test that needs a working control uses the
 * Type constructor. Event parameters come back to the test through m_Params, which the DataPoint
 * handler fills from the event's ParamMapEventArgs.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Reflection;
using System.Threading;
using Xceed.Chart.Server.Service;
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

			// 256 is DataPoint, and the three indices arrive under the handler's parameter names
			// in order.
			control.RaisePostBackEvent( "256,0,1,3" );
			Assert.Equal( 0, m_Params[ "chartIndex" ] );
			Assert.Equal( 1, m_Params[ "serieIndex" ] );
			Assert.Equal( 3, m_Params[ "dataPointIndex" ] );

			m_Params = null;
			// "x" does not parse, so ObjectDescription leaves the element at 0, and the test
			// expects no handler to run and m_Params to stay null.
			control.RaisePostBackEvent( "256,x" );
			Assert.Null( m_Params );

			control.ControlBackground += new EventHandler( OnChartEventFails );
			// 128 is ControlBackground. The handler's exception reaches the caller wrapped in
			// TargetInvocationException.
			Assert.Throws<TargetInvocationException>( delegate { control.RaisePostBackEvent( "128" ); } );
		}

		[ Fact ]
		public void ConcurrentRequestsConnectToTheRendererService()
		{
			ChartServerControl control = new ChartServerControl( GetType() );
			ArrayList errors = ArrayList.Synchronized( new ArrayList() );
			// Eight threads times 50 calls give 400 connection attempts, and any exception message
			// fails the test.
			Thread[] threads = new Thread[ 8 ];
			for( int nThread = 0; nThread < threads.Length; nThread++ )
			{
				threads[ nThread ] = new Thread( delegate()
				{
					for( int nCall = 0; nCall < 50; nCall++ )
					{
						try
						{
							control.ConnectToRemoteObject( typeof( ChartRendererServiceManagerRC ), "http://127.0.0.1:18085/ChartRendererServiceManagerRC" );
						}
						catch( Exception e )
						{
							errors.Add( e.Message );
						}
					}
				} );
				threads[ nThread ].Start();
			}
			foreach( Thread thread in threads )
				thread.Join();
			Assert.Empty( errors );
		}

		[ Fact ]
		public void StateTravelsToAnotherControlThroughStringHolders()
		{
			ChartServerControl source = new ChartServerControl( GetType() );
			source.Labels.Add( "Sales" );
			ChartServerControl target = new ChartServerControl( GetType() );

			// Assigning the collection moves the source's state to the target, which the test
			// checks through Labels.
			target.StringHolderCollection = source.StringHolderCollection;
			Assert.Equal( new object[] { "Sales" }, target.Labels.ToArray() );
		}

		private void OnChartEvent( object sender, EventArgs e )
		{
			m_Params = ( (ParamMapEventArgs)e ).Params;
		}

		private void OnChartEventFails( object sender, EventArgs e )
		{
			throw new InvalidOperationException( "The handler failed." );
		}

		private Hashtable m_Params;
	}
}
