// Stand-in for Xamarin.Mac AppKit.NSCursor: there is no visible cursor; Set records the current one.
using Foundation;

namespace AppKit
{
	public class NSCursor : NSObject
	{
		public static NSCursor ArrowCursor { get; } = new NSCursor();

		/// <summary>Stand-in extra: the cursor last set.</summary>
		public static NSCursor CurrentCursor { get; private set; } = ArrowCursor;

		public void Set() => CurrentCursor = this;
	}
}
