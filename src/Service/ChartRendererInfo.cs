using System;

namespace Xceed.Chart.Server.Service
{
	// The service manager's answer: where the renderer is, or why there is none.
	[ Serializable ]
	public class ChartRendererInfo
	{
		public ChartRendererInfo( bool bValid, string sError, string sConnectionURL )
		{
			m_bValid = bValid;
			m_sError = sError;
			m_sConnectionURL = sConnectionURL;
		}

		public bool Valid
		{
			get { return m_bValid; }
		}

		public string Error
		{
			get { return m_sError; }
		}

		public string ConnectionURL
		{
			get { return m_sConnectionURL; }
		}

		private bool m_bValid;
		private string m_sError;
		private string m_sConnectionURL;
	}
}
