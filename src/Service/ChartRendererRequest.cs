using System;
using System.Drawing;

namespace Xceed.Chart.Server.Service
{
	// Asks the service manager for a renderer for a chart of the given size.
	[ Serializable ]
	public class ChartRendererRequest
	{
		public ChartRendererRequest( Size dimensions )
		{
			m_Dimensions = dimensions;
		}

		public Size Dimensions
		{
			get { return m_Dimensions; }
		}

		private Size m_Dimensions;
	}
}
