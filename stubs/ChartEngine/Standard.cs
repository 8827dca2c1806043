// Stand-in for the Standard namespace of the chart engine: plain collections.
using System;
using System.Collections;

namespace Xceed.Chart.Standard
{
	[ Serializable ]
	public class ChartLabelCollection : ArrayList
	{
	}

	[ Serializable ]
	public class WatermarkCollection : ArrayList
	{
	}
}
