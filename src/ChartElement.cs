using System;

namespace Xceed.Chart.Server
{
	// One single-bit member for each event of the ChartServerControl, named exactly as the event.
	[ Flags ]
	public enum ChartElement
	{
		LegendDataItem = 1,
		Legend = 2,
		Label = 4,
		Watermark = 8,
		AxisStripe = 16,
		Axis = 32,
		Wall = 64,
		ControlBackground = 128,
		DataPoint = 256,
		SurfaceDataPoint = 512
	}
}
