// Stand-in for Xamarin.Mac Foundation.NSKeyedArchiver / NSKeyedUnarchiver: an object tree of
// NSDictionary, NSString, NSNumber and NSData is archived as plain JSON (keys sorted, so equal
// trees give equal bytes); dictionaries come back as NSMutableDictionary.
using System;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;

namespace Foundation
{
	public static class NSKeyedArchiver
	{
		public static NSData ArchivedDataWithRootObject(NSObject root) =>
			NSData.FromArray(Encoding.UTF8.GetBytes(ToJson(root)?.ToJsonString() ?? "null"));

		static JsonNode ToJson(NSObject obj)
		{
			switch (obj)
			{
				case null: return null;
				case NSString s: return new JsonObject { ["string"] = (string)s };
				case NSNumber n: return new JsonObject { ["number"] = n.Value };
				case NSData d: return new JsonObject { ["data"] = Convert.ToBase64String(d.ToArray()) };
				case NSDictionary dict:
					var items = new JsonObject();
					foreach (var key in dict.Items.Keys.OrderBy(k => k, StringComparer.Ordinal))
						items[key] = ToJson(dict.Items[key]);
					return new JsonObject { ["dictionary"] = items };
				// Foundation's archiver takes any object that adopts NSCoding; this stub throws
				// NotSupportedException for every type other than these four.
				default: throw new NotSupportedException("Cannot archive " + obj.GetType().Name);
			}
		}
	}

	public static class NSKeyedUnarchiver
	{
		public static NSObject UnarchiveTopLevelObject(NSData data, out NSError error)
		{
			error = null;
			try
			{
				return FromJson(JsonNode.Parse(data.ToArray()));
			}
			catch (Exception exc)
			{
				error = new NSError(exc.Message);
				return null;
			}
		}

		static NSObject FromJson(JsonNode node)
		{
			if (node == null)
				return null;
			var obj = node.AsObject();
			if (obj["string"] != null) return new NSString((string)obj["string"]);
			if (obj["number"] != null) return new NSNumber((double)obj["number"]);
			if (obj["data"] != null) return NSData.FromArray(Convert.FromBase64String((string)obj["data"]));
			var dict = new NSMutableDictionary();
			foreach (var item in obj["dictionary"].AsObject())
				dict[item.Key] = FromJson(item.Value);
			return dict;
		}
	}
}
