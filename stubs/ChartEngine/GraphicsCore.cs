// Stand-in for the GraphicsCore namespace of the chart engine: only the members that the
// chart server control calls.
using System;

namespace Xceed.Chart.GraphicsCore
{
	public enum FrameType
	{
		None,
		Frame
	}

	public class GraphicsDeviceBase
	{
		// The stand-in caches nothing between pictures.
		public void ClearCachedObjects()
		{
		}
	}
}
