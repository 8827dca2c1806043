using System;
using System.ComponentModel;
using System.Configuration;
using System.Reflection;
using System.Xml;

namespace Xceed.Chart.Server
{
	// Reads the control's section of web.config: <GeneralSettings .../> sets the general settings
	// by attribute name, and each <Response .../> the default response or, with a Browser
	// attribute, that browser's.
	public class ServerConfigurationSectionHandler : IConfigurationSectionHandler
	{
		public object Create( object parent, object configContext, XmlNode section )
		{
			ServerConfiguration configuration = new ServerConfiguration();
			foreach( XmlNode node in section.ChildNodes )
			{
				if( node.Name == "GeneralSettings" )
				{
					SetProperties( configuration.GeneralSettings, node );
				}
				else if( node.Name == "Response" )
				{
					Response response = new Response();
					SetProperties( response, node );
					XmlAttribute browser = node.Attributes[ "Browser" ];
					if( browser == null )
						configuration.DefaultResponse = response;
					else
						configuration.BrowserResponses[ browser.Value ] = response;
				}
			}
			return configuration;
		}

		// Each attribute that names a property is converted by the property type's converter.
		private void SetProperties( object target, XmlNode node )
		{
			foreach( XmlAttribute attribute in node.Attributes )
			{
				PropertyInfo property = target.GetType().GetProperty( attribute.Name );
				if( property != null )
					property.SetValue( target, TypeDescriptor.GetConverter( property.PropertyType ).ConvertFromInvariantString( attribute.Value ), null );
			}
		}
	}
}
