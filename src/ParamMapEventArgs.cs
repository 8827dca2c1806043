using System;
using System.Collections;

namespace Xceed.Chart.Server
{
	// The arguments of a chart event: the name of each index parameter mapped to its value.
	public class ParamMapEventArgs : EventArgs
	{
		public Hashtable Params
		{
			get { return m_Params; }
		}

		private Hashtable m_Params = new Hashtable();
	}
}
