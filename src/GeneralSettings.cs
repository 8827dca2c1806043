/*
 * Holds the server-side settings as plain get/set properties over private fields with defaults. No
 * setter checks or converts its value, so any ranges are left to the code that reads them.
 * ServerConfigurationSectionHandler fills this class by matching web.config attribute names to
 * these property names, so renaming a property changes which attribute it reads. It is
 * [Serializable] because ServerConfiguration.Clone round-trips it through the binary serializer.
 */
using System;

namespace Xceed.Chart.Server
{
	// The settings of the control's server side: its temp folder and its clean-up, the event
	// log warnings and the renderer service.
	[ Serializable ]
	public class GeneralSettings
	{
		#region Properties

		// A virtual path, relative to the page.
		public string TempDirectory
		{
			get { return m_sTempDirectory; }
			set { m_sTempDirectory = value; }
		}

		public string FileNamePrefix
		{
			get { return m_sFileNamePrefix; }
			set { m_sFileNamePrefix = value; }
		}

		// The physical root of the site.
		public string RootDirectory
		{
			get { return m_sRootDirectory; }
			set { m_sRootDirectory = value; }
		}

		public bool EnableAutoDelete
		{
			get { return m_bEnableAutoDelete; }
			set { m_bEnableAutoDelete = value; }
		}

		public TimeSpan ExpireSpan
		{
			get { return m_ExpireSpan; }
			set { m_ExpireSpan = value; }
		}

		public int MaxTempFilesCount
		{
			get { return m_nMaxTempFilesCount; }
			set { m_nMaxTempFilesCount = value; }
		}

		// In kilobytes.
		public long MaxTempDirectorySize
		{
			get { return m_nMaxTempDirectorySize; }
			set { m_nMaxTempDirectorySize = value; }
		}

		public bool GenerateEventLogWarnings
		{
			get { return m_bGenerateEventLogWarnings; }
			set { m_bGenerateEventLogWarnings = value; }
		}

		public bool UseOutOfProcessRendering
		{
			get { return m_bUseOutOfProcessRendering; }
			set { m_bUseOutOfProcessRendering = value; }
		}

		public string ServiceManagerURL
		{
			get { return m_sServiceManagerURL; }
			set { m_sServiceManagerURL = value; }
		}

		public string ServiceManagerPassword
		{
			get { return m_sServiceManagerPassword; }
			set { m_sServiceManagerPassword = value; }
		}

		public int MaxRenderRequestAttempts
		{
			get { return m_nMaxRenderRequestAttempts; }
			set { m_nMaxRenderRequestAttempts = value; }
		}

		// In milliseconds.
		public int TimeoutBetweenRenderRequests
		{
			get { return m_nTimeoutBetweenRenderRequests; }
			set { m_nTimeoutBetweenRenderRequests = value; }
		}

		#endregion

		#region Private Members

		private string m_sTempDirectory = "temp";
		private string m_sFileNamePrefix = "chart";
		/// <summary>
		/// Empty until ServerConfiguration.ConfigureServerDependendProperties sets it from
		/// server.MapPath( "/" ).
		/// </summary>
		private string m_sRootDirectory = "";
		private bool m_bEnableAutoDelete = true;
		/// <summary>
		/// Ten minutes: the arguments are hours, minutes and seconds.
		/// </summary>
		private TimeSpan m_ExpireSpan = new TimeSpan( 0, 10, 0 );
		private int m_nMaxTempFilesCount = 1000;
		/// <summary>
		/// 10240 kilobytes is 10 MB.
		/// </summary>
		private long m_nMaxTempDirectorySize = 10240;
		private bool m_bGenerateEventLogWarnings = false;
		private bool m_bUseOutOfProcessRendering = false;
		/// <summary>
		/// Points at port 8085 on the local machine; RendererService.exe listens on whatever port
		/// it is given.
		/// </summary>
		private string m_sServiceManagerURL = "http://localhost:8085";
		private string m_sServiceManagerPassword = "";
		private int m_nMaxRenderRequestAttempts = 3;
		/// <summary>
		/// 500 milliseconds is half a second.
		/// </summary>
		private int m_nTimeoutBetweenRenderRequests = 500;

		#endregion
	}
}
