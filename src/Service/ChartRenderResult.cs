using System;

namespace Xceed.Chart.Server.Service
{
	// The renderer's answer: the full path of the picture it made and its image map, or an error.
	[ Serializable ]
	public class ChartRenderResult
	{
		public ChartRenderResult( string sImagePath, string sImageMap )
		{
			m_bValid = true;
			m_sImagePath = sImagePath;
			m_sImageMap = sImageMap;
		}

		public ChartRenderResult( string sError )
		{
			m_bValid = false;
			m_sError = sError;
		}

		#region Properties

		public bool Valid
		{
			get { return m_bValid; }
		}

		public string Error
		{
			get { return m_sError; }
		}

		public string ImagePath
		{
			get { return m_sImagePath; }
		}

		public string ImageMap
		{
			get { return m_sImageMap; }
		}

		#endregion

		private bool m_bValid;
		private string m_sError;
		private string m_sImagePath;
		private string m_sImageMap;
	}
}
