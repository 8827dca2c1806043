using System;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Web.UI.Design;

namespace Xceed.Chart.Server
{
	// The page designer's view of the control: the chart's picture, and a verb that opens the
	// chart editor.
	public class ChartServerDesigner : ControlDesigner
	{
		public override DesignerVerbCollection Verbs
		{
			get
			{
				DesignerVerbCollection verbs = new DesignerVerbCollection();
				verbs.Add( new DesignerVerb( "Edit Chart...", new EventHandler( OnEditChart ) ) );
				return verbs;
			}
		}

		// Render needs a request, which design time lacks, so the picture comes from ImageExport.
		public override string GetDesignTimeHtml()
		{
			ChartServerControl control = (ChartServerControl)Component;
			Size dimensions = control.GetControlDimensions();
			MemoryStream ms = new MemoryStream();
			Bitmap bitmap = control.ImageExport.CreateBitmap( dimensions );
			bitmap.Save( ms, ImageFormat.Png );
			bitmap.Dispose();
			return "<img width=\"" + dimensions.Width + "\" height=\"" + dimensions.Height + "\" src=\"data:image/png;base64," + Convert.ToBase64String( ms.ToArray() ) + "\"/>";
		}

		private void OnEditChart( object sender, EventArgs e )
		{
			if( ( (ChartServerControl)Component ).ShowEditor() )
				UpdateDesignTimeHtml();
		}
	}
}
