// Stand-in for Xamarin.Mac Foundation.NSBundle: the main bundle's resources are the files and
// folders in the program's output folder (AppContext.BaseDirectory); a name that is not there
// resolves to an executable of that name on PATH (e.g. Debian's dcraw_emu from libraw-bin).
using System;
using System.IO;

namespace Foundation
{
	public class NSBundle : NSObject
	{
		readonly string resourcePath;

		NSBundle(string resourcePath) { this.resourcePath = resourcePath; }

		public static NSBundle MainBundle { get; } = new NSBundle(AppContext.BaseDirectory);

		public string ResourcePath => resourcePath;

		public string PathForResource(string name, string ofType) => PathForResource(name, ofType, null);

		public string PathForResource(string name, string ofType, string subpath)
		{
			var fileName = string.IsNullOrEmpty(ofType) ? name : name + "." + ofType;
			var path = Path.Combine(resourcePath, subpath ?? "", fileName);
			if (File.Exists(path) || Directory.Exists(path))
				return Path.GetFullPath(path);
			foreach (var dir in (Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries))
			{
				var candidate = Path.Combine(dir, fileName);
				if (File.Exists(candidate))
					return candidate;
			}
			return null;
		}
	}
}
