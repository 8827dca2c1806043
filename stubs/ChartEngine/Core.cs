// Stand-in for the Core namespace of the chart engine: a chart that holds its content in plain
// collections, and an image export that draws the background frame and the labels' text.
using System;
using System.Collections;
using System.Drawing;
using Xceed.Chart.GraphicsCore;
using Xceed.Chart.Standard;

namespace Xceed.Chart.Core
{
	[ Serializable ]
	public class Background
	{
		public FrameType FrameType
		{
			get { return m_FrameType; }
			set { m_FrameType = value; }
		}

		private FrameType m_FrameType = FrameType.None;
	}

	[ Serializable ]
	public class Settings
	{
	}

	[ Serializable ]
	public class ChartCollection : ArrayList
	{
	}

	[ Serializable ]
	public class LegendCollection : ArrayList
	{
	}

	public class DataBindingManager
	{
		// The stand-in has no data sources, so there is nothing to update or attach.
		public void UpdateChartControl()
		{
		}

		public void ReAttachEvents()
		{
		}
	}

	public class ChartControlBase : IDisposable
	{
		public ChartControlBase( object owner )
		{
		}

		#region Properties

		public Background Background
		{
			get { return m_Background; }
			set { m_Background = value; }
		}

		public Settings Settings
		{
			get { return m_Settings; }
			set { m_Settings = value; }
		}

		public ChartCollection Charts
		{
			get { return m_Charts; }
			set { m_Charts = value; }
		}

		public LegendCollection Legends
		{
			get { return m_Legends; }
			set { m_Legends = value; }
		}

		public ChartLabelCollection Labels
		{
			get { return m_Labels; }
			set { m_Labels = value; }
		}

		public WatermarkCollection Watermarks
		{
			get { return m_Watermarks; }
			set { m_Watermarks = value; }
		}

		public DataBindingManager DataBindingManager
		{
			get { return m_DataBindingManager; }
		}

		#endregion

		public void Clear()
		{
			m_Charts.Clear();
			m_Legends.Clear();
			m_Labels.Clear();
			m_Watermarks.Clear();
		}

		public RectangleF GetControlViewport()
		{
			return m_rcViewport;
		}

		// There is no editor UI in the stand-in.
		public bool ShowEditor()
		{
			return false;
		}

		public void CreateNonSerializedObjects()
		{
		}

		public void UpdateBackpointers( object parent )
		{
		}

		public void Dispose()
		{
		}

		#region Members

		public GraphicsDeviceBase m_ChartControlScene = new GraphicsDeviceBase();
		internal RectangleF m_rcViewport = RectangleF.Empty;
		private Background m_Background = new Background();
		private Settings m_Settings = new Settings();
		private ChartCollection m_Charts = new ChartCollection();
		private LegendCollection m_Legends = new LegendCollection();
		private ChartLabelCollection m_Labels = new ChartLabelCollection();
		private WatermarkCollection m_Watermarks = new WatermarkCollection();
		private DataBindingManager m_DataBindingManager = new DataBindingManager();

		#endregion
	}

	public class ImageExport
	{
		public ImageExport( ChartControlBase chart )
		{
			m_Chart = chart;
		}

		public Bitmap CreateBitmap( Size dimensions )
		{
			Bitmap bitmap = new Bitmap( dimensions.Width, dimensions.Height );
			Graphics graphics = Graphics.FromImage( bitmap );
			graphics.Clear( Color.White );

			if( m_Chart.Background.FrameType == FrameType.Frame )
				graphics.DrawRectangle( Pens.Black, 0, 0, dimensions.Width - 1, dimensions.Height - 1 );

			Font font = new Font( FontFamily.GenericSansSerif, 10 );
			float fTop = 4;
			foreach( object label in m_Chart.Labels )
			{
				graphics.DrawString( label.ToString(), font, Brushes.Black, 4, fTop );
				fTop += font.GetHeight( graphics );
			}

			font.Dispose();
			graphics.Dispose();
			m_Chart.m_rcViewport = new RectangleF( 0, 0, dimensions.Width, dimensions.Height );
			return bitmap;
		}

		private ChartControlBase m_Chart;
	}
}
