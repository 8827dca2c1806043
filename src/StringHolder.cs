using System;

namespace Xceed.Chart.Server
{
	// One chunk of the chart state, as hex text, persisted in the page's markup.
	public class StringHolder
	{
		public string Data
		{
			get { return m_sData; }
			set { m_sData = value; }
		}

		private string m_sData = "";
	}
}
