// Stand-in for Xamarin.Mac Foundation.NSDictionary / NSMutableDictionary: string keys to NSObject values.
using System.Collections.Generic;
using System.Linq;

namespace Foundation
{
	public class NSDictionary : NSObject
	{
		internal readonly Dictionary<string, NSObject> Items = new Dictionary<string, NSObject>();

		public NSObject[] Values => Items.Values.ToArray();

		public nuint Count => (nuint)Items.Count;
	}

	public class NSMutableDictionary : NSDictionary
	{
		public NSObject this[string key]
		{
			get => Items.TryGetValue(key, out var value) ? value : null;
			set { if (value == null) Items.Remove(key); else Items[key] = value; }
		}

		public void SetValuesForKeysWithDictionary(NSDictionary keyedValues)
		{
			foreach (var item in keyedValues.Items)
				Items[item.Key] = item.Value;
		}
	}
}
