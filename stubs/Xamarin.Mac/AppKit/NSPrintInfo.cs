// Stand-in for Xamarin.Mac AppKit.NSPrintInfo, NSPrinter and NSPrintPanel: one stand-in printer
// whose name comes from the environment variable COLYMP_PRINTER_NAME ("Stand-in Printer" when
// unset); a print info is its attribute dictionary, which holds the printer name and the print
// settings dictionary.
using System;
using Foundation;

namespace AppKit
{
	public class NSPrinter : NSObject
	{
		internal NSPrinter(string name) { Name = name; }

		public string Name { get; }

		internal static string StandInName => Environment.GetEnvironmentVariable("COLYMP_PRINTER_NAME") ?? "Stand-in Printer";
	}

	public class NSPrintInfo : NSObject
	{
		const string PrinterKey = "NSPrinter", SettingsKey = "NSPrintSettings";
		static NSPrintInfo sharedPrintInfo;

		public NSPrintInfo() : this(null) { }

		/// <summary>A print info with the given attributes (as its Dictionary gave them).</summary>
		public NSPrintInfo(NSDictionary attributes)
		{
			Dictionary = new NSMutableDictionary();
			PrintSettings = new NSMutableDictionary();
			if (attributes != null)
			{
				foreach (var item in attributes.Items)
					if (item.Key == SettingsKey && item.Value is NSDictionary settings)
						PrintSettings.SetValuesForKeysWithDictionary(settings);
					else
						Dictionary[item.Key] = item.Value;
			}
			Dictionary[PrinterKey] = new NSString(Printer.Name);
			Dictionary[SettingsKey] = PrintSettings;
		}

		public static NSPrintInfo SharedPrintInfo
		{
			get => sharedPrintInfo ?? (sharedPrintInfo = new NSPrintInfo());
			set => sharedPrintInfo = value;
		}

		public NSMutableDictionary Dictionary { get; }

		public NSMutableDictionary PrintSettings { get; }

		public NSPrinter Printer => new NSPrinter(NSPrinter.StandInName);
	}

	public class NSPrintPanel : NSObject
	{
		public string DefaultButtonTitle { get; set; }
	}
}
