/*
 * Wraps a chart engine in an ASP.NET image control. The constructors build the chart, its
 * persisted state, an image exporter and a server configuration, and the page Load handler
 * refreshes data bindings before rendering. Render either hands the chart to a browser-specific
 * response object in process or, when configured, serializes the state and asks a remote renderer
 * service to draw it, retrying a set number of times. Chart state crosses postbacks as a file in
 * the temporary directory whose name travels in view state. Postback arguments name a chart
 * element, which reflection routes to the matching OnInvoke method, and that method raises the
 * public event.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.IO;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.ComponentModel.Design;
using System.Drawing;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Text;
using System.Reflection;

using System.Diagnostics;
using System.Threading;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels.Http;

using Xceed.Chart.Server.Service;
using Xceed.Chart.GraphicsCore;
using Xceed.Chart.Core;
using Xceed.Chart.Standard;
using Xceed.Chart.Utilities;

namespace Xceed.Chart.Server
{
	/// <summary>
	/// Markup children are parsed as string holders rather than as controls; AddParsedSubObject
	/// gathers them and, once complete, assigns them to StringHolderCollection, which restores
	/// State from them.
	/// </summary>
	[DesignerAttribute( typeof( ChartServerDesigner ) )]
	[ToolboxBitmap( typeof( ChartServerControl ) )]
	[
	ParseChildren( false, "StringHolderCollection" ),
	PersistChildren( false ),
	ToolboxData( "<{0}:ChartServerControl runat=server></{0}:ChartServerControl>" ),
	ControlBuilder( typeof( ChartServerControlBuilder ) ),
	DesignerSerializer( typeof( ChartServerControlSerializer ), typeof( CodeDomSerializer ) )
	]
	public class ChartServerControl : System.Web.UI.WebControls.Image, IPostBackEventHandler, IDisposable
	{
		#region Constructors

		// The ChartServerControlSerializer will construct the ChartServerControl through
		// this constructor.
		[ EditorBrowsable( EditorBrowsableState.Never ) ]
		public ChartServerControl( System.Type callerType )
		{
			// No license check is made on this path, whatever the usage mode.
			InitChartServerControl();
		}

		public ChartServerControl() : base()
		{
			// The license is verified only outside design time, so the designer can create the
			// control without it.
			if( System.ComponentModel.LicenseManager.UsageMode != LicenseUsageMode.Designtime )
			{
				Licenser.VerifyLicense();
			}

			InitChartServerControl();
		}

		~ChartServerControl()
		{
			// Runs only if Dispose was not called, because Dispose suppresses finalization before
			// it disposes the chart itself.
			if( m_Chart != null )
				m_Chart.Dispose();
		}

		public override void Dispose()
		{
			// Suppressing finalization first means the chart is disposed here and not a second
			// time by the finalizer.
			System.GC.SuppressFinalize( this );

			if( m_Chart != null )
				m_Chart.Dispose();

			base.Dispose();
		}

		#endregion

		#region Events

		/// <summary>
		/// GetSubscribedEvents matches these event names against ChartElement names, and
		/// RaisePostBackEvent calls OnInvoke plus the ChartElement name, so an event, its enum name
		/// and its invoker must share one name.
		/// </summary>
		public event EventHandler LegendDataItem;
		public event EventHandler Legend;
		public event EventHandler Label;
		public event EventHandler Watermark;
		public event EventHandler AxisStripe;
		public event EventHandler Axis;
		public event EventHandler Wall;
		public event EventHandler ControlBackground;
		public event EventHandler DataPoint;
		public event EventHandler SurfaceDataPoint;

		#endregion

		#region Invoker methods for client side events

		[ EditorBrowsableAttribute( EditorBrowsableState.Never ) ]
		public void OnInvokeLabel( int index )
		{
			// Reached by reflection from RaisePostBackEvent; with no handlers attached it returns
			// before building an argument map.
			if( Label == null )
				return;
			ParamMapEventArgs argMaps = new ParamMapEventArgs();
			// Handlers read the index back from Params under this key.
			argMaps.Params.Add( "labelIndex", index );
			Label( this, argMaps );
		}

		[ EditorBrowsableAttribute( EditorBrowsableState.Never ) ]
		public void OnInvokeWatermark( int index )
		{
			if( Watermark == null )
				return;
			ParamMapEventArgs argMaps = new ParamMapEventArgs();
			argMaps.Params.Add( "watermarkIndex", index );
			Watermark( this, argMaps );
		}

		[ EditorBrowsableAttribute( EditorBrowsableState.Never ) ]
		public void OnInvokeLegend( int index )
		{
			if( Legend == null )
				return;
			ParamMapEventArgs argMaps = new ParamMapEventArgs();
			argMaps.Params.Add( "legendIndex", index );
			Legend( this, argMaps );
		}

		/// <summary>
		/// Postback indices are passed positionally, so the legend index must come first and the
		/// item index second in the parsed index array.
		/// </summary>
		[ EditorBrowsableAttribute( EditorBrowsableState.Never ) ]
		public void OnInvokeLegendDataItem( int legendIndex, int index )
		{
			if( LegendDataItem == null )
				return;
			ParamMapEventArgs argMaps = new ParamMapEventArgs();
			argMaps.Params.Add( "legendIndex", legendIndex );
			argMaps.Params.Add( "legendItemIndex", index );
			LegendDataItem( this, argMaps );
		}

		[ EditorBrowsableAttribute( EditorBrowsableState.Never ) ]
		public void OnInvokeAxisStripe( int chartIndex, int axisIndex, int index )
		{
			if( AxisStripe == null )
				return;
			ParamMapEventArgs argMaps = new ParamMapEventArgs();
			argMaps.Params.Add( "chartIndex", chartIndex );
			argMaps.Params.Add( "axisIndex", axisIndex );
			argMaps.Params.Add( "stripeIndex", index );
			AxisStripe( this, argMaps );
		}

		[ EditorBrowsableAttribute( EditorBrowsableState.Never ) ]
		public void OnInvokeAxis( int chartIndex, int index )
		{
			if( Axis == null )
				return;
			ParamMapEventArgs argMaps = new ParamMapEventArgs();
			argMaps.Params.Add( "chartIndex", chartIndex );
			argMaps.Params.Add( "axisIndex", index );
			Axis( this, argMaps );
		}

		[ EditorBrowsableAttribute( EditorBrowsableState.Never ) ]
		public void OnInvokeWall( int chartIndex, int index )
		{
			if( Wall == null )
				return;
			ParamMapEventArgs argMaps = new ParamMapEventArgs();
			argMaps.Params.Add( "chartIndex", chartIndex );
			argMaps.Params.Add( "wallIndex", index );
			Wall( this, argMaps );
		}

		[ EditorBrowsableAttribute( EditorBrowsableState.Never ) ]
		public void OnInvokeDataPoint( int chartIndex, int serieIndex, int dataPointIndex )
		{
			if( DataPoint == null )
				return;
			ParamMapEventArgs argMaps = new ParamMapEventArgs();
			argMaps.Params.Add( "chartIndex", chartIndex );
			argMaps.Params.Add( "serieIndex", serieIndex );
			argMaps.Params.Add( "dataPointIndex", dataPointIndex );
			DataPoint( this, argMaps );
		}

		[ EditorBrowsableAttribute( EditorBrowsableState.Never ) ]
		public void OnInvokeSurfaceDataPoint( int chartIndex, int serieIndex, int surfaceDataPointX, int surfaceDataPointY )
		{
			if( SurfaceDataPoint == null )
				return;
			ParamMapEventArgs argMaps = new ParamMapEventArgs();
			argMaps.Params.Add( "chartIndex", chartIndex );
			argMaps.Params.Add( "serieIndex", serieIndex );
			argMaps.Params.Add( "surfaceDataPointX", surfaceDataPointX );
			argMaps.Params.Add( "surfaceDataPointY", surfaceDataPointY );
			SurfaceDataPoint( this, argMaps );
		}

		[ EditorBrowsableAttribute( EditorBrowsableState.Never ) ]
		public void OnInvokeControlBackground()
		{
			if( ControlBackground == null )
				return;
			// The background carries no indices, so handlers get an empty parameter map.
			ParamMapEventArgs argMaps = new ParamMapEventArgs();
			ControlBackground( this, argMaps );
		}

		#endregion

		#region Properties

		[
		Category( "Xceed Chart for .NET" ),
		Description( "Controls the database integration of the chart control" ),
		DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )
		]
		public Xceed.Chart.Core.DataBindingManager DataBindingManager
		{
			// Delegates to the wrapped chart, as do the chart-content properties below.
			get { return m_Chart.DataBindingManager; }
		}

		[
		Category( "Xceed Chart for .NET" ),
		DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden ),
		Description( "Chart background" ),
		BinarySerializationProperty
		]
		public Background Background
		{
			get { return m_Chart.Background; }
			set { m_Chart.Background = value; }
		}

		[ Description( "Retrieves the chart settings related to rendering." ) ]
		[
		Category( "Xceed Chart for .NET" ),
		DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden ),
		BinarySerializationProperty
		]
		public Xceed.Chart.Core.Settings Settings
		{
			get { return m_Chart.Settings; }
			set { m_Chart.Settings = value; }
		}

		[
		Category( "Xceed Chart for .NET" ),
		DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden ),
		Description( "Retrieves the current server configuration of the control." ),
		Browsable( false )
		]
		public ServerConfiguration ServerConfiguration
		{
			get { return m_ServerConfiguration; }
			set
			{
				// A null value is dropped and the current configuration kept.
				if( value == null )
					return;

				m_ServerConfiguration = value;
				// Server-dependent settings are resolved only while a request is in progress; at
				// design time there is no HttpContext.
				if( HttpContext.Current != null )
				{
					m_ServerConfiguration.ConfigureServerDependendProperties( HttpContext.Current.Server );
				}
			}
		}

		[
		Category( "Xceed Chart for .NET" ),
		DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden ),
		Description( "Retrieves the charts collection of the component" ),
		BinarySerializationProperty
		]
		public Xceed.Chart.Core.ChartCollection Charts
		{
			get { return m_Chart.Charts; }
			set { m_Chart.Charts = value; }
		}

		[
		Category( "Xceed Chart for .NET" ),
		DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden ),
		Description( "Chart background" ),
		BinarySerializationProperty
		]
		public Xceed.Chart.Core.LegendCollection Legends
		{
			get { return m_Chart.Legends; }
			set { m_Chart.Legends = value; }
		}


		[
		Category( "Xceed Chart for .NET" ),
		DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden ),
		Description( "Labels collection - contains the labels displayed in the control canvas" ),
		BinarySerializationProperty
		]
		public Xceed.Chart.Standard.ChartLabelCollection Labels
		{
			get { return m_Chart.Labels; }
			set { m_Chart.Labels = value; }
		}

		[
		Category( "Xceed Chart for .NET" ),
		DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden ),
		Description( "Watermarks collection - contains the watermarks displayed in the control canvas" ),
		BinarySerializationProperty
		]
		public Xceed.Chart.Standard.WatermarkCollection Watermarks
		{
			get { return m_Chart.Watermarks; }
			set { m_Chart.Watermarks = value; }
		}

		[
		Category( "Xceed Chart for .NET" ),
		Description( "Whether or not the control should save its state on the server across roundtrips." )
		]
		public bool SaveChartState
		{
			// Read by SaveViewState: when true and view state is enabled, every save writes the
			// state to a new temporary file.
			get { return m_bSaveChartState; }
			set { m_bSaveChartState = value; }
		}

		[
		EditorBrowsable( EditorBrowsableState.Never ),
#pragma warning disable 618
		PersistenceMode( PersistenceMode.InnerDefaultProperty ),
#pragma warning restore 618
		Browsable( false )
		]
		public StringHolderCollection StringHolderCollection
		{
			get 
			{
				// Each read builds a fresh collection by streaming the whole State through memory,
				// so edits to the returned object reach State only by assigning it back.
				StringHolderCollection strHolder = new StringHolderCollection();
				MemoryStream ms = new MemoryStream();
				State.SaveToStream( ms );
				// Rewinds after writing so the holder reads from the start.
				ms.Seek( 0, SeekOrigin.Begin );
				strHolder.LoadFromStream( ms );
				ms.Close();
				return strHolder;
			}
			set
			{
				// Null is ignored, and any exception while loading is caught, so malformed
				// persisted markup does not stop the page.
				if( value == null )
					return;
				try
				{
					MemoryStream ms = new MemoryStream();
					value.SaveToStream( ms );
					ms.Seek( 0, SeekOrigin.Begin );
					State.LoadFromStream( ms );
					ms.Close();
				}
				catch
				{
				}
			}
		}

		[ 
		DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden ),
		Browsable( false )
		]
		public ChartServerControlState State
		{
			get { return m_ControlState; }
			set
			{
				if ( value == null )
					return;

				// The new state is bound to this control's chart, and the chart's non-serialized
				// objects and back-pointers are rebuilt before anything renders with it.
				m_ControlState = value;
				m_ControlState.m_BaseControl = m_Chart;

				m_Chart.CreateNonSerializedObjects();
				m_Chart.UpdateBackpointers( null );
			}
		}

		[
		Category( "Xceed Chart for .NET" ),
		DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden ),
		Description( "Image export object - allows you to export chart images in various image formats."
		)
		]
		public ImageExport ImageExport
		{
			get { return m_ImageExport; }
		}
		#endregion

		public void Clear()
		{
			m_Chart.Clear();
		}

		public void UpdateFromDataSources()
		{
			m_Chart.DataBindingManager.UpdateChartControl();
		}

		public void SaveChartStateToTempFile()
		{
			// View state is switched on because the file name is kept in it.
			EnableViewState = true;
			string sFileName = (string)this.ViewState[ "ChartServerControlState" ];
			// An existing name is reused only while it resolves inside the temporary directory, so
			// repeated calls overwrite one file; otherwise a name of prefix, GUID and .nsv is
			// made, such as chart{guid}.nsv for prefix chart.
			if( sFileName == null || !IsInTempDirectory( sFileName ) )
			{
				sFileName = this.ServerConfiguration.GeneralSettings.FileNamePrefix + System.Guid.NewGuid().ToString() + ".nsv";

				this.ViewState[ "ChartServerControlState" ] = sFileName;
			}
			State.SaveToFile( GetPhysicalTempDirectory() + "\\" + sFileName );
		}

		public void LoadXMLConfiguration( bool modifyXMLConfiguration )
		{
			m_ServerConfiguration = null;
			// A null result means the configuration section is absent.
			m_ServerConfiguration = (ServerConfiguration)System.Configuration.ConfigurationSettings.GetConfig( "XceedChartWebForms" );
			if( m_ServerConfiguration == null )
			{
				// can be called at design time...
				m_ServerConfiguration = new ServerConfiguration();
				if( HttpContext.Current != null )
				{
					m_ServerConfiguration.ConfigureServerDependendProperties( HttpContext.Current.Server );
				}
			}
			else
			{
				// Unless the caller asks to modify the object GetConfig returned, a clone is used,
				// so this control's changes stay out of that object.
				if( !modifyXMLConfiguration )
					m_ServerConfiguration = (ServerConfiguration)m_ServerConfiguration.Clone();

				if( HttpContext.Current != null )
				{
					m_ServerConfiguration.ConfigureServerDependendProperties( HttpContext.Current.Server );
				}
			}
		}

		public System.Drawing.RectangleF GetControlViewport()
		{
			return m_Chart.GetControlViewport();
		}

		#region Internal methods

		[ EditorBrowsableAttribute( EditorBrowsableState.Never ) ]
		public object ConnectToRemoteObject( Type objType, String sConnectionURL )
		{
			// A fresh HTTP channel is registered only around GetObject and unregistered in
			// finally, so no channel stays registered after the call, even on failure. It has an
			// empty name, so the channels of concurrent requests do not collide.
			object rObject = null;
			System.Collections.Hashtable properties = new System.Collections.Hashtable();
			properties[ "name" ] = "";
			HttpChannel httpChannel = new HttpChannel( properties, null, null );
			try
			{
				ChannelServices.RegisterChannel( httpChannel );
				rObject = Activator.GetObject( objType, sConnectionURL );
			}
			finally
			{
				ChannelServices.UnregisterChannel( httpChannel );
			}
			return rObject;
		}

		[ EditorBrowsableAttribute( EditorBrowsableState.Never ) ]
		public void EmbedInHtmlRemote( Response response, Size dimensions, HtmlTextWriter output )
		{
			try
			{
				String sErrorMessage = "";
				// The service manager is reached at ServiceManagerURL plus a fixed object name and
				// supplies the address of a renderer for this request.
				ChartRendererServiceManagerRC serviceManager = (ChartRendererServiceManagerRC)ConnectToRemoteObject( typeof( ChartRendererServiceManagerRC ), this.ServerConfiguration.GeneralSettings.ServiceManagerURL + "/ChartRendererServiceManagerRC" );

				GeneralSettings generalSettings = this.ServerConfiguration.GeneralSettings;
				// The loop runs up to MaxRenderRequestAttempts times; each failed try records its
				// error, sleeps TimeoutBetweenRenderRequests and counts down. A success breaks out
				// before the count drops, so the count stays nonzero and no error is written; with
				// 3 attempts that all fail, the last error is written after three sleeps.
				int nAttemptCount = generalSettings.MaxRenderRequestAttempts;

				while( nAttemptCount > 0 )
				{
					try
					{
						//	will use this, at this moment, we do not have its real size yet.
						ChartRendererRequest rendererRequest = new ChartRendererRequest( dimensions );
						// Requests are sent as serialized bytes together with the service
						// password.
						ChartRendererInfo rendererInfo = serviceManager.GetConnectionToChartRenderer( generalSettings.ServiceManagerPassword, BinarySerializer.Serialize( rendererRequest ) );
						if( !rendererInfo.Valid )
						{
							sErrorMessage = rendererInfo.Error;
						}
						else
						{
							ChartRendererManagerRC rendererManager = (ChartRendererManagerRC)ConnectToRemoteObject( typeof( ChartRendererManagerRC ), rendererInfo.ConnectionURL );

							MemoryStream stateStream = new MemoryStream();
							// ToArray copies the whole buffer whatever the stream position.
							State.SaveToStream( stateStream );
							stateStream.Seek( 0, SeekOrigin.Begin );

							// The event mask and postback template are computed only when the
							// response type asks for them; otherwise 0 and null are sent.
							ChartRenderRequest request = new ChartRenderRequest( response, dimensions, stateStream.ToArray(),
								this.ServerConfiguration.GeneralSettings.TempDirectory, GetPhysicalTempDirectory(),
								response.RequiresSubscribedEventsCache() ? GetSubscribedEvents() : 0, response.RequiresSubscribedEventsCache() ? GetPostbackEventTemplate() : null );

							ChartRenderResult result;
							result = rendererManager.Render( generalSettings.ServiceManagerPassword, BinarySerializer.Serialize( request ) );

							if( !result.Valid )
							{
								sErrorMessage = result.Error;
							}
							else
							{
								// The response writes the HTML for the remote result into the page
								// output.
								response.EmbedInHtmlClient( this, ref result, output );
								break;
							}
						}
					}
					catch( Exception e )
					{
						// A failed try, including a communication error, counts as one spent
						// attempt rather than ending the loop.
						sErrorMessage = e.Message + " Check out whether the Xceed Chart for ASP.NET Renderer Service is started.";

					}

					Thread.Sleep( generalSettings.TimeoutBetweenRenderRequests );
					nAttemptCount--;
				}

				if( nAttemptCount == 0 )
					output.Write( sErrorMessage );
			}
			catch( Exception e )
			{
				// Errors outside the retry loop are written into the page output instead of being
				// thrown.
				output.Write( e.Message );
			}
		}

		#endregion

		#region Subclassed Control Methods

		protected override void Render( HtmlTextWriter output )
		{
			// Width and Height are truncated to whole numbers by GetControlDimensions.
			Size dimensions = GetControlDimensions();
			// The response object is chosen from the requesting browser's capabilities; this line
			// needs a current HttpContext.
			Response response = m_ServerConfiguration.GetBrowserSensitiveResponse( HttpContext.Current.Request.Browser );
			if( m_ServerConfiguration.GeneralSettings.UseOutOfProcessRendering )
			{
				EmbedInHtmlRemote( response, dimensions, output );
			}
			else
			{
				response.EmbedInHtml( this, dimensions, output );
				// will reset the chart control scene.
				ChartControlScene.ClearCachedObjects();
			}

			// Temporary-file cleanup runs after each render whose response produces a temporary
			// file.
			if( response.IsGeneratingTemporaryFile() )
				CleanUpTempFiles();
		}


		protected override void LoadViewState( object savedState )
		{
			// Null means no view state was saved for this control.
			if( savedState == null )
				return;

			// Need to pass in object to avoid setting ViewState to null;
			object[] aState = (object[])savedState;

			// Slot 0 holds the base image state and slot 1 the state file name, as laid out by
			// SaveViewState.
			if( aState[ 0 ] != null )
			{
				base.LoadViewState( aState[ 0 ] );
			}

			if( aState[ 1 ] != null )
			{
				string sFileName = (string)aState[ 1 ];
				try
				{
					// A file name from view state is loaded only if it resolves inside the
					// temporary directory; any other name is skipped. Load failures are logged as
					// warnings rather than thrown, leaving the chart as constructed.
					if( IsInTempDirectory( sFileName ) )
						State.LoadFromFile( GetPhysicalTempDirectory() + "\\" + sFileName );
				}
				catch( Exception exc )
				{
					SaveLogWarningMessage( exc.Message );
				}
			}
		}

		protected override object SaveViewState()
		{
			object[] aState = new object[ 2 ];

			aState[ 0 ] = base.SaveViewState();
			// Every save writes a file under a new GUID name, unlike SaveChartStateToTempFile,
			// which reuses its name; earlier files remain until CleanUpTempFiles removes them.
			if( EnableViewState && ( m_bSaveChartState ) )
			{
				string sFileName = this.ServerConfiguration.GeneralSettings.FileNamePrefix + System.Guid.NewGuid().ToString() + ".nsv";
				State.SaveToFile( GetPhysicalTempDirectory() + "\\" + sFileName );
				aState[ 1 ] = sFileName;

			}
			else
			{
				aState[ 1 ] = null;
			}

			return aState;
		}

		#endregion
		//	This is an internal implementation to show the editor dialog out of the .NET property designer dialog.
		internal bool ShowEditor()
		{
			return m_Chart.ShowEditor();
		}

		protected override void AddParsedSubObject( object obj )
		{
			// Parsed children arrive one at a time: a StringHolderCount goes to the front and each
			// StringHolder to the end. When the collection's size, the count object included,
			// equals the announced count, it is applied to StringHolderCollection and reset. For a
			// count of 3, two holders complete it.
			if( m_StringHolderCollection == null )
				m_StringHolderCollection = new StringHolderCollection();

			if( obj is StringHolderCount )
				m_StringHolderCollection.Insert( 0, obj );
			if( obj is StringHolder )
				m_StringHolderCollection.Add( obj );

			if( m_StringHolderCollection.Count != 0 &&
				m_StringHolderCollection[ 0 ] is StringHolderCount )
			{
				if( m_StringHolderCollection.Count == ( (StringHolderCount)m_StringHolderCollection[ 0 ] ).Count )
				{
					this.StringHolderCollection = m_StringHolderCollection;
					m_StringHolderCollection = null;
				}
			}

			// Each object is still passed to the base handler after being collected.
			base.AddParsedSubObject( obj );
		}

		[ EditorBrowsableAttribute( EditorBrowsableState.Never ) ]
		internal string MakeRelative( string sFullPath )
		{
			int virtualPos, pos;
			string result = string.Empty;
			string virtualPart = string.Empty;
			string appPath = string.Empty;
			string upperFullPath = string.Empty;

			// Matching is case-insensitive through upper-cased copies, but substrings are cut from
			// the original path, so its casing survives.
			upperFullPath = sFullPath.ToUpper();
			virtualPart = m_ServerConfiguration.GeneralSettings.RootDirectory.ToUpper();
			appPath = MapPathSecure( this.Page.Request.ApplicationPath ).ToUpper();

			// First choice is everything after RootDirectory: with root \charts\ and full path
			// C:\site\charts\temp\a.png this gives temp\a.png, then /temp/a.png.
			virtualPos = upperFullPath.IndexOf( virtualPart );
			if( virtualPos >= 0 )
			{//	RootDirectory was found. We will pickup the string from there.
				pos = virtualPos + virtualPart.Length;
				result = sFullPath.Substring( pos, sFullPath.Length - pos );
			}
			else
			{
				//	The RootDirectory was not found, maybe the root directory is not a virtual directory.
				//	We will check if the string contains the application path.
				virtualPos = upperFullPath.IndexOf( appPath );
				// Fallback is the part after the application's physical path, prefixed with the
				// virtual application path: with app /site mapped to C:\inet\site,
				// C:\inet\site\tmp\x.png gives /site\tmp\x.png, then /site/tmp/x.png.
				if( virtualPos >= 0 )
				{
					pos = virtualPos + appPath.Length;
					result = sFullPath.Substring( pos, sFullPath.Length - pos );
					if( !( result.StartsWith( @"\" ) ) )
						result = "\\" + result;

					result = this.Page.Request.ApplicationPath + result;
				}
				else
				{
					//	Application or Virtual Directory paths were not found. We will return the full path string.
					return sFullPath;
				}
			}

			// Backslashes become URL slashes and a leading slash is added; an empty result stays
			// empty.
			result = result.Replace( @"\", @"/" );
			if( ( result.Length != 0 ) && ( result[ 0 ] != '/' ) )
			{
				result = "/" + result;
			}
			return result;
		}

		[ EditorBrowsableAttribute( EditorBrowsableState.Never ) ]
		internal ChartElement GetSubscribedEvents()
		{
			// Builds a ChartElement mask: for each event of this type with a handler attached, the
			// enum value of the same name is added. Events without a matching enum name add
			// nothing, and a reflection failure returns the sum gathered so far.
			int nSubscribedEvents = 0;

			try
			{
				String[] arrNames = Enum.GetNames( typeof( ChartElement ) );
				Array arrValues = Enum.GetValues( typeof( ChartElement ) );
				String sEventName;

				foreach( EventInfo oEventInfo in this.GetType().GetEvents() )
				{
					sEventName = oEventInfo.Name;
					BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.InvokeMethod | BindingFlags.GetField;
					// GetField reads the member of the same name, which for these field-like
					// events is the handler delegate; null means no handlers are attached.
					Object oGetField = this.GetType().InvokeMember( sEventName, bindingFlags, new ChartEventBinder(), this, null );

					if( oGetField != null )
					{
						for( int nIter = 0; nIter < arrNames.Length; nIter++ )
						{
							if( arrNames[ nIter ] == sEventName )
							{
								nSubscribedEvents += (int)arrValues.GetValue( nIter );
								break;
							}
						}
					}
				}
			}

			catch( Exception )
			{
			}

			return (ChartElement)nSubscribedEvents;
		}

		[ EditorBrowsableAttribute( EditorBrowsableState.Never ) ]
		internal string GetPostbackEventTemplate()
		{
			// Produces the page's postback script call for this control, carrying the fixed
			// argument text from c_sPostbackEventArgumentsTemplate.
			return this.Page.GetPostBackEventReference( this, c_sPostbackEventArgumentsTemplate );
		}

		[ EditorBrowsableAttribute( EditorBrowsableState.Never ) ]
		internal Size GetControlDimensions()
		{
			// Only the numeric value is used, whatever the unit type, and fractions are truncated,
			// so 120.7 becomes 120.
			return new Size( (int)this.Width.Value, (int)this.Height.Value );
		}

		#region IPostBackEventHandler

		[ EditorBrowsableAttribute( EditorBrowsableState.Never ) ]
		public void RaisePostBackEvent( string eventArgument )
		{
			ObjectDescription objDesc;
			objDesc = new ObjectDescription();
			// The argument is parsed into a chart element and its indices; element 0 names no
			// target, and the postback is ignored.
			objDesc.FromString( eventArgument );
			if( objDesc.m_nChartElement == 0 )
				return;

			//	This code tries to call via reflection the corresponding method according with the C# naming convention.
			String[] arrNames = Enum.GetNames( typeof( ChartElement ) );
			Array arrValues = Enum.GetValues( typeof( ChartElement ) );
			String sName = null;

			//	The names were generated in respect to the values in the enumerator.
			//	We need to map the two accordingly.
			for( int nIter = 0; nIter < arrNames.Length; nIter++ )
			{
				// The first enum name with the parsed value wins; an unknown value leaves sName
				// null and the postback is ignored.
				if( (ChartElement)arrValues.GetValue( nIter ) == objDesc.m_nChartElement )
				{
					sName = arrNames[ nIter ];
					break;
				}
			}

			if( sName == null )
				return;

			try
			{
				BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.InvokeMethod;

				//	Call the corresponding method with the proper parameter list.
				object[] arrIndexers;
				if( objDesc.m_arrIndices != null )
				{
					int nLength = objDesc.m_arrIndices.Length;
					arrIndexers = new object[ nLength ];
					for( int nIter = 0; nIter < nLength; nIter++ )
						arrIndexers[ nIter ] = objDesc.m_arrIndices[ nIter ];
				}
				else
				{
					arrIndexers = null;
				}

				// Calls OnInvoke plus the element name with the indices as arguments in order: if
				// the name is DataPoint and the indices are 0, 2, 5, OnInvokeDataPoint(0, 2, 5)
				// runs. Lookup failures, such as no matching method or a wrong argument count, end
				// in the general catch and raise nothing.
				this.GetType().InvokeMember( "OnInvoke" + sName, bindingFlags, new ChartEventBinder(), this, arrIndexers );
			}
			catch( TargetInvocationException )
			{
				// The handler itself failed: its exception reaches the page.
				throw;
			}
			catch( Exception )
			{
			}
		}

		#endregion

		#region Server Generated Images Management Methods

		[ EditorBrowsableAttribute( EditorBrowsableState.Never ) ]
		internal string GetTemporaryFileName()
		{
			// Returns the prefix followed by 32 hex digits from a GUID with its hyphens removed;
			// no extension is added here.
			System.Text.StringBuilder sbFileName = new System.Text.StringBuilder();
			string sGuid = System.Guid.NewGuid().ToString();
			sGuid = sGuid.Replace( "-", "" );
			sbFileName.Append( m_ServerConfiguration.GeneralSettings.FileNamePrefix );
			sbFileName.Append( sGuid );
			return sbFileName.ToString();
		}

		protected void CleanUpTempFiles()
		{
			// There are two passes. First each file older than ExpireSpan by creation time is
			// deleted and the rest are counted. Then, if nothing remains or the remaining size
			// exceeds MaxTempDirectorySize kilobytes (a limit of 1024 means 1,048,576 bytes),
			// CleanUpUntilLimitsReached deletes oldest files.
			GeneralSettings settings = m_ServerConfiguration.GeneralSettings;
			if( !( settings.EnableAutoDelete ) )
				return;

			// Cleanup all files older than timeout minutes...
			try
			{
				long fileCount = 0;
				long totalSize = 0;
				TimeSpan ts = new TimeSpan( 0 );
				TimeSpan expireTimeSpan = settings.ExpireSpan;
				DateTime created;
				// Get the current time (don't want to keep resetting local clock, want a common timebase...)

				DirectoryInfo info = new DirectoryInfo( GetPhysicalTempDirectory() );

				DateTime tnow = System.DateTime.UtcNow;
				foreach( FileInfo foundFile in info.GetFiles( "*.*" ) )
				{
					// Both sides of the age comparison are in UTC, so local clock offsets do not
					// change which files count as expired.
					created = foundFile.CreationTime.ToUniversalTime();
					ts = tnow - created;
					if( ts > expireTimeSpan )
					{
						// Delete the file
						foundFile.Delete();
					}
					else
					{
						fileCount++;
						totalSize += foundFile.Length;
					}
				}

				// If we have no file or the directories are still too big, try to cleanup any files
				if( fileCount == 0 ||  totalSize > settings.MaxTempDirectorySize * 1024 )
					CleanUpUntilLimitsReached();
			}

			catch( Exception )
			{
				//	We do not have to worry about errors here...
			}
		}

		#endregion

		private void SaveLogWarningMessage( string message )
		{
			// Writes only when GenerateEventLogWarnings is set; creating the event source may need
			// rights the process lacks, and any failure is caught so logging cannot break a
			// request.
			if( !( m_ServerConfiguration.GeneralSettings.GenerateEventLogWarnings ) )
				return;

			try
			{
				if( !System.Diagnostics.EventLog.SourceExists( "ChartServerControl" ) )
				{
					System.Diagnostics.EventLog.CreateEventSource( "ChartServerControl", "Application" );
				}

				using( System.Diagnostics.EventLog log = new System.Diagnostics.EventLog() )
				{
					log.Source = "ChartServerControl";
					log.WriteEntry( message, EventLogEntryType.Warning );
				}
			}

			catch
			{
				//	We do not have to worry about errors here...
			}
		}

		private void CleanUpUntilLimitsReached()
		{
			// Each round rescans the directory and deletes the single oldest file by creation
			// time, repeating while the files left exceed MaxTempFilesCount or their size exceeds
			// the kilobyte limit. With 5 files and a count limit of 3, two rounds delete two
			// files.
			GeneralSettings settings = m_ServerConfiguration.GeneralSettings;
			long fileCount = 0;
			long totalSize = 0;
			TimeSpan expireTimeSpan = settings.ExpireSpan;
			DateTime currentTime = System.DateTime.UtcNow;
			do
			{
				fileCount = 0;
				totalSize = 0;
				FileInfo oldest = null;
				DirectoryInfo info = new DirectoryInfo( GetPhysicalTempDirectory() );
				foreach( FileInfo foundFile in info.GetFiles( "*.*" ) )
				{
					fileCount++;
					totalSize += foundFile.Length;

					if( oldest == null || oldest.CreationTime > foundFile.CreationTime )
					{
						oldest = foundFile;
					}
				}

				// An empty directory ends the loop.
				if( oldest == null )
					return;

				// Deleting a file younger than ExpireSpan is allowed but logged as a warning.
				if( currentTime - oldest.CreationTime.ToUniversalTime() < expireTimeSpan )
				{
					// We are deleting a file before the expire time has passed....
					SaveLogWarningMessage( "ChartServerControl deleted a non-expired file [" + oldest.FullName + "]" );
				}

				// The totals count only what stays, so the loop stops once the limits are met.
				fileCount--;
				totalSize -= oldest.Length;
				oldest.Delete();
			}
			while( fileCount > settings.MaxTempFilesCount || totalSize > settings.MaxTempDirectorySize * 1024 );
		}

		internal string GetServerPath( String sFileName )
		{
			// Builds the virtual path of a file under TempDirectory with a forward slash, whereas
			// GetPhysicalTempDirectory maps that directory to a disk path.
			return this.ServerConfiguration.GeneralSettings.TempDirectory + "/" + sFileName;
		}

		internal string GetPhysicalTempDirectory()
		{
			string dir = m_ServerConfiguration.GeneralSettings.TempDirectory;
			// MapPathSecure maps the configured virtual temporary directory to a physical path.
			return MapPathSecure( dir );
		}

		internal static string c_sPostbackEventArgumentsTemplate = "PostbackEventArguments";

		private bool IsInTempDirectory( string sFileName )
		{
			// Both paths are normalized by GetFullPath, so a name whose .. segments climb out of
			// the directory fails the prefix test, and the trailing separator keeps a sibling such
			// as temp2 from matching temp. With base C:\app\temp\, a.nsv passes and ..\web.config
			// does not.
			string baseDir = Path.GetFullPath( GetPhysicalTempDirectory() ).TrimEnd( '\\', '/' ) + Path.DirectorySeparatorChar;
			string fullPath = Path.GetFullPath( GetPhysicalTempDirectory() + "\\" + sFileName );
			return fullPath.StartsWith( baseDir, StringComparison.OrdinalIgnoreCase );
		}

		#region Private Helpers

		private void InitChartServerControl()
		{
			// Order matters: the chart must exist before the state and exporter wrap it, and the
			// configuration is loaded before Load fires because later calls read
			// m_ServerConfiguration.
			m_bSaveChartState = false;
			m_Chart = new ChartControlBase( null );
			m_Chart.Background.FrameType = FrameType.Frame;
			Width = new Unit( 300 );
			Height = new Unit( 200 );
			m_ControlState = new ChartServerControlState( this );
			m_ImageExport = new ImageExport( m_Chart );

			LoadXMLConfiguration( false );

			// Refreshing data bindings is deferred to the page Load event.
			Load += new EventHandler( ChartServerControl_Load );
		}

		private void ChartServerControl_Load( object sender, EventArgs e )
		{
			// We don't really need to do this, but there no canonical way to do it...
			m_Chart.DataBindingManager.ReAttachEvents();
			// Runs on every Load, postbacks included, so bound content is refreshed from its
			// sources on each request.
			this.UpdateFromDataSources();
		}

		#endregion

		#region Internal Members

		[ EditorBrowsableAttribute( EditorBrowsableState.Never ) ]
		internal Xceed.Chart.GraphicsCore.GraphicsDeviceBase ChartControlScene { get { return m_Chart.m_ChartControlScene; } }

		#endregion

		#region Private Members

		/// <summary>
		/// The wrapped chart; most properties delegate to it, and both Dispose and the finalizer
		/// dispose it.
		/// </summary>
		internal Xceed.Chart.Core.ChartControlBase m_Chart;
		private Xceed.Chart.Core.ImageExport m_ImageExport;
		private ServerConfiguration m_ServerConfiguration;
		private ChartServerControlState m_ControlState;
		/// <summary>
		/// Holds parsed markup children between AddParsedSubObject calls; it is null whenever no
		/// collection is in progress.
		/// </summary>
		private StringHolderCollection m_StringHolderCollection;
		/// <summary>
		/// Off by default, and InitChartServerControl sets it to false again.
		/// </summary>
		private bool m_bSaveChartState = false;

		#endregion
	}
}
