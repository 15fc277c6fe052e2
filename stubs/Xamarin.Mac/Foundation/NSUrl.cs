// Stand-in for Xamarin.Mac Foundation.NSUrl: a URL string with its file path.
using System;

namespace Foundation
{
	public class NSUrl : NSObject
	{
		readonly Uri uri;

		public NSUrl(string urlString) { uri = new Uri(urlString, UriKind.RelativeOrAbsolute); }

		public static NSUrl FromFilename(string path) => new NSUrl(new Uri(System.IO.Path.GetFullPath(path)).AbsoluteUri);

		public bool IsFileUrl => uri.IsAbsoluteUri && uri.IsFile;

		public string Path => uri.IsAbsoluteUri ? uri.LocalPath : Uri.UnescapeDataString(uri.OriginalString);

		public string AbsoluteString => uri.IsAbsoluteUri ? uri.AbsoluteUri : uri.OriginalString;
	}
}
