/*
 * Produces the chart's HTML in two ways. EmbedInHtml saves the picture in-process through the
 * control's ImageExport and writes the tag, building the map only when ImageMap is true. On the
 * renderer side, Render saves the picture under a fresh GUID name and returns its path and map in
 * a ChartRenderResult, which EmbedInHtmlClient turns into the same tag. SavePicture, GetImageMap
 * and WriteImage serve both ways, and in each way the picture's name doubles as the map name that
 * usemap points to.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Web.UI;
using Xceed.Chart.Core;
using Xceed.Chart.Server.Service;

namespace Xceed.Chart.Server
{
	// How the chart is given to a browser: a picture file in the temp folder, shown by an <img>
	// tag, with an image map whose areas post back to the control.
	[ Serializable ]
	public class Response
	{
		#region Properties

		// The name of a System.Drawing.Imaging.ImageFormat property.
		public string ImageFormat
		{
			get { return m_sImageFormat; }
			set { m_sImageFormat = value; }
		}

		public bool ImageMap
		{
			get { return m_bImageMap; }
			set { m_bImageMap = value; }
		}

		#endregion

		public bool RequiresSubscribedEventsCache()
		{
			// GetImageMap is what reads the subscribed events, so they are needed only when a map
			// is made.
			return m_bImageMap;
		}

		public bool IsGeneratingTemporaryFile()
		{
			// Both ways save a picture file, so the answer is true in every case.
			return true;
		}

		public void EmbedInHtml( ChartServerControl control, Size dimensions, HtmlTextWriter output )
		{
			string sName = control.GetTemporaryFileName();
			string sPath = SavePicture( control.ImageExport, dimensions, control.GetPhysicalTempDirectory(), sName );
			// An empty map string makes WriteImage leave out the usemap attribute.
			string sMap = m_bImageMap ? GetImageMap( sName, dimensions, control.GetSubscribedEvents(), control.GetPostbackEventTemplate() ) : "";
			// With the Png format, a name N gives the file N.png for src and the map name N for
			// usemap.
			WriteImage( output, control.GetServerPath( Path.GetFileName( sPath ) ), dimensions, control.ClientID, sName, sMap );
		}

		// Renderer side: makes the picture of the chart of the request in its physical temp folder.
		public ChartRenderResult Render( ChartControlBase chart, ChartRenderRequest request )
		{
			// The "N" format is 32 hex digits without hyphens, so concurrent renders get distinct
			// file names in the shared folder.
			string sName = Guid.NewGuid().ToString( "N" );
			string sPath = SavePicture( new ImageExport( chart ), request.Dimensions, request.PhysicalTempDirectory, sName );
			return new ChartRenderResult( sPath, GetImageMap( sName, request.Dimensions, request.SubscribedEvents, request.PostbackTemplate ) );
		}

		public void EmbedInHtmlClient( ChartServerControl control, ref ChartRenderResult result, HtmlTextWriter output )
		{
			// The map name is recovered as the file name without its extension, which equals the
			// sName that Render used. The size comes from the control, not from the request.
			WriteImage( output, control.MakeRelative( result.ImagePath ), control.GetControlDimensions(), control.ClientID, Path.GetFileNameWithoutExtension( result.ImagePath ), result.ImageMap );
		}

		#region Private Helpers

		private string SavePicture( ImageExport imageExport, Size dimensions, string sDirectory, string sName )
		{
			// The extension is the format name lowercased, so "Png" gives ".png". The format
			// object is read by reflection from the static ImageFormat property of that exact
			// name, and a name with no such property makes GetProperty return null, so the call
			// throws.
			string sPath = Path.Combine( sDirectory, sName + "." + m_sImageFormat.ToLower() );
			ImageFormat format = (ImageFormat)typeof( ImageFormat ).GetProperty( m_sImageFormat ).GetValue( null, null );
			Bitmap bitmap = imageExport.CreateBitmap( dimensions );
			bitmap.Save( sPath, format );
			bitmap.Dispose();
			return sPath;
		}

		// The stand-in engine places no element but the control's background.
		private string GetImageMap( string sName, Size dimensions, ChartElement subscribedEvents, string sPostbackTemplate )
		{
			// Without a subscription to ControlBackground no map is made.
			if( ( subscribedEvents & ChartElement.ControlBackground ) == 0 )
				return "";

			ObjectDescription description = new ObjectDescription();
			description.m_nChartElement = ChartElement.ControlBackground;
			// A description with no indices is the element number alone, "128" for
			// ControlBackground, and it replaces the placeholder in the postback template.
			string sHref = "javascript:" + sPostbackTemplate.Replace( ChartServerControl.c_sPostbackEventArgumentsTemplate, description.ToString() );
			// One rectangle covers the whole picture, e.g. coords 0,0,400,300 for a 400 by 300
			// chart.
			return "<map name=\"" + sName + "\"><area shape=\"rect\" coords=\"0,0," + dimensions.Width + "," + dimensions.Height + "\" href=\"" + sHref + "\"></map>";
		}

		private void WriteImage( HtmlTextWriter output, string sSource, Size dimensions, string sID, string sName, string sMap )
		{
			output.Write( "<img id=\"" + sID + "\" src=\"" + sSource + "\" width=\"" + dimensions.Width + "\" height=\"" + dimensions.Height + "\" border=\"0\"" );
			if( sMap.Length != 0 )
				output.Write( " usemap=\"#" + sName + "\"" );
			// The map is written straight after the self-closed img tag.
			output.Write( "/>" + sMap );
		}

		#endregion

		private string m_sImageFormat = "Png";
		private bool m_bImageMap = false;
	}
}
