/*
 * Groups the settings read from web.config. GetBrowserSensitiveResponse returns the Response
 * stored under the browser's name and falls back to DefaultResponse. Clone copies the whole object
 * through a binary serialize and deserialize round trip, which needs every held class to be
 * [Serializable].
 */
using System;
using System.Collections;
using System.Web;
using Xceed.Chart.Utilities;

namespace Xceed.Chart.Server
{
	// The control's configuration: its general settings and the response given to each browser.
	[ Serializable ]
	public class ServerConfiguration : ICloneable
	{
		public GeneralSettings GeneralSettings
		{
			get { return m_GeneralSettings; }
			set { m_GeneralSettings = value; }
		}

		public Response DefaultResponse
		{
			get { return m_DefaultResponse; }
			set { m_DefaultResponse = value; }
		}

		// The browser's name, as HttpBrowserCapabilities.Browser gives it, mapped to its Response.
		public Hashtable BrowserResponses
		{
			get { return m_BrowserResponses; }
		}

		public Response GetBrowserSensitiveResponse( HttpBrowserCapabilities browser )
		{
			// A Hashtable indexer gives null for a missing key, so a browser that is not listed
			// gets the default.
			Response response = (Response)m_BrowserResponses[ browser.Browser ];
			return response != null ? response : m_DefaultResponse;
		}

		public void ConfigureServerDependendProperties( HttpServerUtility server )
		{
			// MapPath( "/" ) gives the physical path of the site root, so this needs a live server
			// object.
			m_GeneralSettings.RootDirectory = server.MapPath( "/" );
		}

		public object Clone()
		{
			return BinarySerializer.Deserialize( BinarySerializer.Serialize( this ) );
		}

		private GeneralSettings m_GeneralSettings = new GeneralSettings();
		private Response m_DefaultResponse = new Response();
		private Hashtable m_BrowserResponses = new Hashtable();
	}
}
