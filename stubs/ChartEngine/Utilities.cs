// Stand-in for the Utilities namespace of the chart engine: the marker attribute of the
// serialized chart content and a BinaryFormatter serializer.
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Xceed.Chart.Utilities
{
	[ AttributeUsage( AttributeTargets.Property ) ]
	public class BinarySerializationPropertyAttribute : Attribute
	{
	}

	public class BinarySerializer
	{
		public static byte[] Serialize( object obj )
		{
			MemoryStream ms = new MemoryStream();
			new BinaryFormatter().Serialize( ms, obj );
			return ms.ToArray();
		}

		public static object Deserialize( byte[] data )
		{
			return new BinaryFormatter().Deserialize( new MemoryStream( data ) );
		}
	}
}
