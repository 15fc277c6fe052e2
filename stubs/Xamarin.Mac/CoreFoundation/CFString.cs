// Stand-in for Xamarin.Mac CoreFoundation.CFString: reads the UTF-16 string behind a handle
// (as NSString.Handle gives it).
using System;
using System.Runtime.InteropServices;

namespace CoreFoundation
{
	public static class CFString
	{
		public static string FromHandle(IntPtr handle) => handle == IntPtr.Zero ? null : Marshal.PtrToStringUni(handle);
	}
}
