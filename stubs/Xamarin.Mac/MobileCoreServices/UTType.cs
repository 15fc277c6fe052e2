// Stand-in for Xamarin.Mac MobileCoreServices.UTType: the uniform type identifiers the code names.
using Foundation;

namespace MobileCoreServices
{
	public static class UTType
	{
		public static readonly NSString TIFF = new NSString("public.tiff");
	}
}
