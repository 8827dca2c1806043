// Test site only: lets a test page declare the chart in markup, through the constructor that
// the designer's serializer uses, which is behind the licence check.
using System;

namespace Xceed.Chart.Server.Tests
{
	public class TestChart : ChartServerControl
	{
		public TestChart() : base( typeof( TestChart ) )
		{
		}
	}
}
