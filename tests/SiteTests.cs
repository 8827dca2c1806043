/*
 * Starts a renderer service and the site server once for the test class, polls until the site
 * answers, then drives the site over HTTP. Each test reads the pages, the picture and state files
 * in the site's temp folder, or the event log. The fixture's Get and PostBack issue the requests,
 * and AssertPicture opens the picture file a page names. All tests share one server and one temp
 * folder, so files left by one test are visible to the others.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Xceed.Chart.Server.Tests
{
	// Serves tests/site with ./serve, beside the renderer service stand-in, as a user would.
	public class SiteFixture : IDisposable
	{
		public SiteFixture()
		{
			// Created before the server starts, because its environment points the event log at
			// this directory.
			Directory.CreateDirectory( EventLogDirectory );
			m_Renderer = Start( "mono", Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "RendererService.exe" ) + " 18085 secret", null );
			m_Serve = Start( "bash", "serve tests/site 18080", EventLogDirectory );
			// Polls once a second: nTry reaches 180 on the 181st failed attempt, about three
			// minutes, and then the last WebException is rethrown.
			for( int nTry = 0; ; nTry++ )
			{
				try
				{
					Get( "Default.aspx", null );
					break;
				}
				catch( WebException )
				{
					if( nTry == 180 )
						throw;
					Thread.Sleep( 1000 );
				}
			}
		}

		/// <summary>
		/// A null user agent leaves the header unset, so the request carries none.
		/// </summary>
		public string Get( string sQuery, string sUserAgent )
		{
			WebClient client = new WebClient();
			if( sUserAgent != null )
				client.Headers[ HttpRequestHeader.UserAgent ] = sUserAgent;
			// DownloadString throws WebException when the connection fails or the status is an
			// error, which the startup loop depends on.
			return client.DownloadString( c_sSite + sQuery );
		}

		// Posts the page's form back, as a click on an area of the image map does.
		public string PostBack( string sQuery, string sPage, string sArgument )
		{
			NameValueCollection form = new NameValueCollection();
			// If the page has no view state field, the failed match yields an empty string, which
			// is still posted.
			form[ "__VIEWSTATE" ] = Regex.Match( sPage, "id=\"__VIEWSTATE\" value=\"([^\"]*)\"" ).Groups[ 1 ].Value;
			// A null argument posts with an empty event target, a plain postback; otherwise the
			// event is aimed at the control named Chart.
			form[ "__EVENTTARGET" ] = sArgument == null ? "" : "Chart";
			form[ "__EVENTARGUMENT" ] = sArgument;
			return Encoding.UTF8.GetString( new WebClient().UploadValues( c_sSite + sQuery, form ) );
		}

		// The picture file that the page's <img> names, checked to be of the control's size.
		public void AssertPicture( string sPage, string sSourcePattern )
		{
			// sSourcePattern is inserted unescaped inside the capture group, so callers pass a
			// regular expression.
			Match match = Regex.Match( sPage, "<img id=\"Chart\" src=\"(" + sSourcePattern + ")\"" );
			Assert.True( match.Success, sPage );
			// Trimming the leading slash lets both "temp/..." and "/temp/..." sources resolve
			// under SiteDirectory.
			string sPath = Path.Combine( SiteDirectory, match.Groups[ 1 ].Value.TrimStart( '/' ) );
			using( Bitmap bitmap = new Bitmap( sPath ) )
				Assert.Equal( new Size( 300, 200 ), bitmap.Size );
		}

		public void Dispose()
		{
			// The server is sent SIGTERM and awaited so it can stop; the renderer is killed
			// outright.
			Start( "kill", "-TERM " + m_Serve.Id, null ).WaitForExit();
			m_Serve.WaitForExit();
			m_Renderer.Kill();
		}

		private Process Start( string sFileName, string sArguments, string sEventLog )
		{
			ProcessStartInfo info = new ProcessStartInfo( sFileName, sArguments );
			info.UseShellExecute = false;
			// Both processes run from Root, so the relative path "tests/site" given to serve
			// resolves.
			info.WorkingDirectory = Root;
			if( sEventLog != null )
				info.EnvironmentVariables[ "MONO_EVENTLOG_TYPE" ] = "local:" + sEventLog;
			return Process.Start( info );
		}

		/// <summary>
		/// Four levels above the test binaries' directory.
		/// </summary>
		public static readonly string Root = Path.GetFullPath( Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "../../../../" ) );
		public static readonly string SiteDirectory = Root + "tests/site/";
		public static readonly string TempDirectory = SiteDirectory + "temp/";
		/// <summary>
		/// A fresh GUID per fixture keeps each run's log entries apart.
		/// </summary>
		public readonly string EventLogDirectory = Path.Combine( Path.GetTempPath(), "chart-events-" + Guid.NewGuid().ToString( "N" ) );

		private const string c_sSite = "http://127.0.0.1:18080/";
		private Process m_Serve;
		private Process m_Renderer;
	}

	public class SiteTests : IClassFixture<SiteFixture>
	{
		public SiteTests( SiteFixture site )
		{
			m_Site = site;
		}

		[ Fact ]
		public void PageShowsTheChartPictureFromTheTempFolder()
		{
			m_Site.AssertPicture( m_Site.Get( "Default.aspx", null ), "temp/test[0-9a-f]{32}\\.png" );
		}

		[ Fact ]
		public void BrowserNamedInWebConfigGetsItsOwnFormat()
		{
			string sPage = m_Site.Get( "Default.aspx", "Mozilla/5.0 (X11; U; Linux i686; en-US; rv:1.9.0.1) Gecko/2008072820 Firefox/3.0.1" );
			m_Site.AssertPicture( sPage, "temp/test[0-9a-f]{32}\\.jpeg" );
		}

		[ Fact ]
		public void RenderDeletesExpiredFilesThenTheOldestOverTheSizeLimit()
		{
			// Starts from an empty temp folder: expired.bin is 10 bytes and 60 minutes old, and
			// fill1 to fill3 are 40000 bytes each, aged 3, 2 and 1 minutes. One render is expected
			// to remove expired.bin and the two oldest fill files, keeping fill3.
			foreach( string sFile in Directory.GetFiles( SiteFixture.TempDirectory ) )
				File.Delete( sFile );
			MakeFile( "expired.bin", 10, 60 );
			for( int nFile = 1; nFile <= 3; nFile++ )
				MakeFile( "fill" + nFile + ".bin", 40000, 4 - nFile );

			m_Site.Get( "Default.aspx", null );
			Assert.False( File.Exists( SiteFixture.TempDirectory + "expired.bin" ) );
			Assert.False( File.Exists( SiteFixture.TempDirectory + "fill1.bin" ) );
			Assert.False( File.Exists( SiteFixture.TempDirectory + "fill2.bin" ) );
			Assert.True( File.Exists( SiteFixture.TempDirectory + "fill3.bin" ) );

			StringBuilder sbLog = new StringBuilder();
			foreach( string sFile in Directory.GetFiles( m_Site.EventLogDirectory, "*", SearchOption.AllDirectories ) )
				sbLog.Append( File.ReadAllText( sFile ) );
			Assert.Contains( "deleted a non-expired file [" + SiteFixture.TempDirectory + "fill1.bin]", sbLog.ToString() );
		}

		[ Fact ]
		public void ClickOnTheBackgroundPostsBackItsEvent()
		{
			// Without click=1 the page has no image map areas.
			Assert.DoesNotContain( "<area", m_Site.Get( "Default.aspx", null ) );

			string sPage = m_Site.Get( "Default.aspx?click=1", null );
			Assert.Contains( "href=\"javascript:__doPostBack('Chart','128')\"", sPage );
			Assert.Contains( "ControlBackground raised", m_Site.PostBack( "Default.aspx?click=1", sPage, "128" ) );
		}

		[ Fact ]
		public void SavedChartStateSurvivesAPostBack()
		{
			string sPage = m_Site.Get( "Default.aspx?state=1&label=Kept", null );
			Assert.NotEmpty( Directory.GetFiles( SiteFixture.TempDirectory, "*.nsv" ) );
			Assert.Contains( "Labels: Kept", m_Site.PostBack( "Default.aspx?state=1&label=Kept", sPage, null ) );
		}

		[ Fact ]
		public void StateSavedToTempFileIsOverwrittenAcrossPostBacks()
		{
			string sPage = m_Site.Get( "Default.aspx?save=1", null );
			string[] arrFiles = Directory.GetFiles( SiteFixture.TempDirectory, "*.nsv" );
			Assert.NotEmpty( arrFiles );
			m_Site.PostBack( "Default.aspx?save=1", sPage, null );
			// The same set of .nsv names after the postback shows the state file was rewritten,
			// not joined by a new one.
			Assert.Equal( arrFiles, Directory.GetFiles( SiteFixture.TempDirectory, "*.nsv" ) );
		}

		[ Fact ]
		public void StateTagsInTheMarkupLoadTheChart()
		{
			// Serializes a control's StringHolderCollection into tags and writes them into the
			// template in place of STATE, producing Markup.aspx.
			ChartServerControl source = new ChartServerControl( GetType() );
			source.Labels.Add( "FromMarkup" );
			StringBuilder sbTags = new StringBuilder();
			foreach( object holder in source.StringHolderCollection )
			{
				if( holder is StringHolderCount )
					sbTags.Append( "<StringHolderCount Count=\"" + ( (StringHolderCount)holder ).Count + "\"/>" );
				else
					sbTags.Append( "<StringHolder Data=\"" + ( (StringHolder)holder ).Data + "\"/>" );
			}
			File.WriteAllText( SiteFixture.SiteDirectory + "Markup.aspx", File.ReadAllText( SiteFixture.SiteDirectory + "Markup.template" ).Replace( "STATE", sbTags.ToString() ) );

			Assert.Contains( "Labels: FromMarkup", m_Site.Get( "Markup.aspx", null ) );
		}

		[ Fact ]
		public void RendererServiceMakesThePictureOutOfProcess()
		{
			// The out-of-process picture name has a leading slash and no "test" prefix.
			m_Site.AssertPicture( m_Site.Get( "Default.aspx?remote=1", null ), "/temp/[0-9a-f]{32}\\.png" );
			Assert.Contains( "The renderer service refused the password.", m_Site.Get( "Default.aspx?remote=1&password=wrong", null ) );
		}

		private void MakeFile( string sName, int nLength, int nAgeMinutes )
		{
			// Zero-filled content of the given length, back-dated by nAgeMinutes so age-based
			// deletion can be tested.
			File.WriteAllBytes( SiteFixture.TempDirectory + sName, new byte[ nLength ] );
			File.SetLastWriteTimeUtc( SiteFixture.TempDirectory + sName, DateTime.UtcNow.AddMinutes( -nAgeMinutes ) );
		}

		private SiteFixture m_Site;
	}
}
