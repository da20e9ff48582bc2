/*
 * Calls the Xamarin Community Toolkit's XCT.Init through a small internal wrapper class.
 */
using Android.App;
using Android.Runtime;
using Xamarin.CommunityToolkit.Helpers;

namespace Xamarin.CommunityToolkit.Initializer
{
	internal sealed class XCTInitCaller
	{
		public void CallInit()
		{
			XCT.Init();
		}
	}
}
