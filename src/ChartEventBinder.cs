/*
 * A reflection Binder with no rules of its own: each of its six overrides passes every argument,
 * including the ref and out ones, unchanged to Type.DefaultBinder and returns that binder's
 * result. Member matching, argument conversion and argument reordering therefore behave exactly as
 * they do in reflection calls that pass no binder.
 */
using System;
using System.Globalization;
using System.Reflection;

namespace Xceed.Chart.Server
{
	// The binder through which the control finds its events and invokers; every call is
	// handed on to the default binder.
	public class ChartEventBinder : Binder
	{
		public override FieldInfo BindToField( BindingFlags bindingAttr, FieldInfo[] match, object value, CultureInfo culture )
		{
			return Type.DefaultBinder.BindToField( bindingAttr, match, value, culture );
		}

		/// <summary>
		/// The state that comes out here must reach ReorderArgumentArray later; both calls go to
		/// the default binder, so they agree on what the state holds.
		/// </summary>
		public override MethodBase BindToMethod( BindingFlags bindingAttr, MethodBase[] match, ref object[] args, ParameterModifier[] modifiers, CultureInfo culture, string[] names, out object state )
		{
			return Type.DefaultBinder.BindToMethod( bindingAttr, match, ref args, modifiers, culture, names, out state );
		}

		public override object ChangeType( object value, Type type, CultureInfo culture )
		{
			return Type.DefaultBinder.ChangeType( value, type, culture );
		}

		public override void ReorderArgumentArray( ref object[] args, object state )
		{
			Type.DefaultBinder.ReorderArgumentArray( ref args, state );
		}

		public override MethodBase SelectMethod( BindingFlags bindingAttr, MethodBase[] match, Type[] types, ParameterModifier[] modifiers )
		{
			return Type.DefaultBinder.SelectMethod( bindingAttr, match, types, modifiers );
		}

		public override PropertyInfo SelectProperty( BindingFlags bindingAttr, PropertyInfo[] match, Type returnType, Type[] indexes, ParameterModifier[] modifiers )
		{
			return Type.DefaultBinder.SelectProperty( bindingAttr, match, returnType, indexes, modifiers );
		}
	}
}
