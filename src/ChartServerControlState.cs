/*
 * Moves chart content between a ChartControlBase and a byte stream. GetStateProperties finds each
 * public ChartServerControl property marked with the attribute, inherited marks included, and
 * takes the ChartControlBase property of the same name. SaveToStream serializes a Hashtable of
 * those names mapped to their values. LoadFromStream sets back each property whose name the
 * Hashtable holds. The file methods only wrap a FileStream around the stream methods, and
 * m_BaseControl must be set before either direction is used.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using Xceed.Chart.Core;
using Xceed.Chart.Utilities;

namespace Xceed.Chart.Server
{
	// Saves and loads the chart content that the ChartServerControl marks with
	// [BinarySerializationProperty], taken from and put back on m_BaseControl.
	public class ChartServerControlState
	{
		public ChartServerControlState( ChartServerControl control )
		{
			// A null control leaves m_BaseControl null, and the caller then assigns it directly,
			// as ChartRendererManagerRC does.
			if( control != null )
				m_BaseControl = control.m_Chart;
		}

		public void SaveToStream( Stream stream )
		{
			Hashtable content = new Hashtable();
			foreach( PropertyInfo property in GetStateProperties() )
				content[ property.Name ] = property.GetValue( m_BaseControl, null );

			byte[] data = BinarySerializer.Serialize( content );
			stream.Write( data, 0, data.Length );
		}

		public void LoadFromStream( Stream stream )
		{
			MemoryStream ms = new MemoryStream();
			// The rest of the stream is copied out first, because the serializer takes a whole
			// byte array.
			stream.CopyTo( ms );
			Hashtable content = (Hashtable)BinarySerializer.Deserialize( ms.ToArray() );
			foreach( PropertyInfo property in GetStateProperties() )
			{
				// A name the saved table lacks leaves that chart property at its current value.
				if( content.ContainsKey( property.Name ) )
					property.SetValue( m_BaseControl, content[ property.Name ], null );
			}
		}

		public void SaveToFile( string sFileName )
		{
			// FileMode.Create overwrites a file that already exists.
			using( FileStream stream = new FileStream( sFileName, FileMode.Create ) )
				SaveToStream( stream );
		}

		public void LoadFromFile( string sFileName )
		{
			using( FileStream stream = new FileStream( sFileName, FileMode.Open, FileAccess.Read ) )
				LoadFromStream( stream );
		}

		// The chart's properties that bear the names of the control's marked properties.
		private ArrayList GetStateProperties()
		{
			ArrayList properties = new ArrayList();
			foreach( PropertyInfo property in typeof( ChartServerControl ).GetProperties() )
			{
				if( property.IsDefined( typeof( BinarySerializationPropertyAttribute ), true ) )
					properties.Add( typeof( ChartControlBase ).GetProperty( property.Name ) );
			}
			return properties;
		}

		internal ChartControlBase m_BaseControl;
	}
}
