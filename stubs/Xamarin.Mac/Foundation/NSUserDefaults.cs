// Stand-in for Xamarin.Mac Foundation.NSUserDefaults: strings and ints kept in
// <ApplicationData>/colymp/userdefaults.json, written on each Set and read again on each
// StandardUserDefaults, so separate program starts see each other's values.
using System;
using System.IO;
using System.Text.Json.Nodes;

namespace Foundation
{
	public class NSUserDefaults : NSObject
	{
		static readonly object fileLock = new object();
		readonly JsonObject values;

		NSUserDefaults(JsonObject values) { this.values = values; }

		static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "colymp", "userdefaults.json");

		/// <summary>
		/// Unlike Foundation, where StandardUserDefaults is one shared object, each get here makes
		/// a new instance holding its own snapshot of the file.
		/// </summary>
		public static NSUserDefaults StandardUserDefaults
		{
			get
			{
				lock (fileLock)
					return new NSUserDefaults(File.Exists(FilePath) ? JsonNode.Parse(File.ReadAllText(FilePath)).AsObject() : new JsonObject());
			}
		}

		public void SetString(string value, string defaultName) => Set(defaultName, JsonValue.Create(value));

		public void SetInt(nint value, string defaultName) => Set(defaultName, JsonValue.Create((long)value));

		void Set(string key, JsonNode value)
		{
			lock (fileLock)
			{
				values[key] = value;
				Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
				File.WriteAllText(FilePath, values.ToJsonString());
			}
		}

		public NSObject this[string key]
		{
			get
			{
				var value = values[key] as JsonValue;
				if (value == null)
					return null;
				if (value.TryGetValue(out string s))
					return new NSString(s);
				return new NSNumber((long)value);
			}
		}
	}
}
