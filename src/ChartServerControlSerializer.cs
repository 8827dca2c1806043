using System;
using System.ComponentModel.Design.Serialization;

namespace Xceed.Chart.Server
{
	// Creates the control in the designer through ChartServerControl( Type ), named through
	// the serialization manager.
	public class ChartServerControlSerializer : CodeDomSerializer
	{
		protected override object DeserializeInstance( IDesignerSerializationManager manager, Type type, object[] parameters, string name, bool addToContainer )
		{
			return manager.CreateInstance( typeof( ChartServerControl ), new object[] { GetType() }, name, addToContainer );
		}
	}
}
