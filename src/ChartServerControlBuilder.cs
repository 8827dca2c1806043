using System;
using System.Collections;
using System.Web.UI;

namespace Xceed.Chart.Server
{
	// Maps the state tags inside the control's markup to their types; the control takes no
	// child controls.
	public class ChartServerControlBuilder : ControlBuilder
	{
		public override Type GetChildControlType( string tagName, IDictionary attribs )
		{
			if( tagName == "StringHolder" || tagName == typeof( StringHolder ).FullName )
				return typeof( StringHolder );

			if( tagName == "StringHolderCount" || tagName == typeof( StringHolderCount ).FullName )
				return typeof( StringHolderCount );

			return null;
		}

		public override bool AllowWhitespaceLiterals()
		{
			return false;
		}
	}
}
