using System;
using System.Text;

namespace Xceed.Chart.Server
{
	// Describes a chart element and its indices as "<element value>[,<index>...]", e.g.
	// "256,0,1,3" for DataPoint( 0, 1, 3 ).
	public class ObjectDescription
	{
		public void FromString( string sDescription )
		{
			m_nChartElement = 0;
			m_arrIndices = null;
			try
			{
				string[] arrParts = sDescription.Split( ',' );
				int[] arrIndices = new int[ arrParts.Length - 1 ];
				for( int nIter = 1; nIter < arrParts.Length; nIter++ )
					arrIndices[ nIter - 1 ] = int.Parse( arrParts[ nIter ] );

				m_nChartElement = (ChartElement)int.Parse( arrParts[ 0 ] );
				m_arrIndices = arrIndices;
			}
			catch( Exception )
			{
				// A description that does not parse leaves the element 0.
			}
		}

		public override string ToString()
		{
			StringBuilder sbDescription = new StringBuilder();
			sbDescription.Append( (int)m_nChartElement );
			if( m_arrIndices != null )
			{
				foreach( int nIndex in m_arrIndices )
					sbDescription.Append( "," ).Append( nIndex );
			}
			return sbDescription.ToString();
		}

		public ChartElement m_nChartElement;
		public int[] m_arrIndices;
	}
}
