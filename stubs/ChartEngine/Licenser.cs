// Stand-in for the licence check of the chart engine. The key scheme is not available, so no
// key is accepted: every call refuses.
using System;
using System.ComponentModel;

namespace Xceed.Chart.Server
{
	public class Licenser
	{
		public static void VerifyLicense()
		{
			throw new LicenseException( typeof( Licenser ), null, "No valid license key was found for the ChartServerControl." );
		}
	}
}
