/*
 * Bundles what the renderer reads. The values are set once in the constructor and afterwards only
 * read through getters. ChartRendererManagerRC loads State into a new chart and hands the request
 * to Response.Render, which uses Dimensions, PhysicalTempDirectory, SubscribedEvents and
 * PostbackTemplate. The class is [Serializable], as is the Response it carries, so the whole
 * request can be passed to the service as one byte array.
 */
using System;
using System.Drawing;

namespace Xceed.Chart.Server.Service
{
	// What the renderer needs to make the chart's picture: the response, the chart state, the
	// temp folders and, for the image map, the subscribed events and the postback template.
	[ Serializable ]
	public class ChartRenderRequest
	{
		public ChartRenderRequest( Response response, Size dimensions, byte[] state, string sTempDirectory, string sPhysicalTempDirectory, ChartElement subscribedEvents, string sPostbackTemplate )
		{
			m_Response = response;
			m_Dimensions = dimensions;
			// The array is stored by reference, so later changes to it show through State.
			m_State = state;
			m_sTempDirectory = sTempDirectory;
			// Render saves the picture in this folder, and the path it returns is passed to the
			// control's MakeRelative.
			m_sPhysicalTempDirectory = sPhysicalTempDirectory;
			m_SubscribedEvents = subscribedEvents;
			m_sPostbackTemplate = sPostbackTemplate;
		}

		#region Properties

		public Response Response
		{
			get { return m_Response; }
		}

		public Size Dimensions
		{
			get { return m_Dimensions; }
		}

		public byte[] State
		{
			get { return m_State; }
		}

		public string TempDirectory
		{
			get { return m_sTempDirectory; }
		}

		public string PhysicalTempDirectory
		{
			get { return m_sPhysicalTempDirectory; }
		}

		public ChartElement SubscribedEvents
		{
			get { return m_SubscribedEvents; }
		}

		public string PostbackTemplate
		{
			get { return m_sPostbackTemplate; }
		}

		#endregion

		#region Private Members

		private Response m_Response;
		private Size m_Dimensions;
		private byte[] m_State;
		private string m_sTempDirectory;
		private string m_sPhysicalTempDirectory;
		private ChartElement m_SubscribedEvents;
		private string m_sPostbackTemplate;

		#endregion
	}
}
