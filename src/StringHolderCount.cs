using System;

namespace Xceed.Chart.Server
{
	// Leads a StringHolderCollection: the number of its entries, this one included.
	public class StringHolderCount
	{
		public int Count
		{
			get { return m_nCount; }
			set { m_nCount = value; }
		}

		private int m_nCount;
	}
}
