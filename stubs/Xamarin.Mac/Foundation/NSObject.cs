// Stand-in for Xamarin.Mac Foundation.NSObject, NSString, NSNumber, NSData and NSError:
// plain managed objects; NSString's Handle is a UTF-16 copy in unmanaged memory that stays valid.
using System;
using System.Runtime.InteropServices;

namespace Foundation
{
	public class NSObject : IDisposable
	{
		public virtual IntPtr Handle => IntPtr.Zero;

		public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }

		protected virtual void Dispose(bool disposing) { }
	}

	public class NSString : NSObject
	{
		readonly string value;
		IntPtr handle;

		public NSString(string str) { value = str ?? throw new ArgumentNullException(nameof(str)); }

		public nint Length => value.Length;

		// Never freed, so a CFString.FromHandle on it stays valid for the life of the process.
		public override IntPtr Handle => handle != IntPtr.Zero ? handle : (handle = Marshal.StringToHGlobalUni(value));

		public static implicit operator string(NSString str) => str?.value;

		public override string ToString() => value;
	}

	public class NSNumber : NSObject
	{
		internal readonly double Value;

		public NSNumber(double value) { Value = value; }

		public static explicit operator int(NSNumber number) => (int)number.Value;

		public override string ToString() => Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
	}

	public class NSData : NSObject
	{
		readonly byte[] bytes;

		NSData(byte[] bytes) { this.bytes = bytes; }

		public static NSData FromArray(byte[] buffer) => new NSData((byte[])(buffer ?? throw new ArgumentNullException(nameof(buffer))).Clone());

		public byte[] ToArray() => (byte[])bytes.Clone();

		public nuint Length => (nuint)bytes.Length;
	}

	public class NSError : NSObject
	{
		public NSError(string description) { LocalizedDescription = description; }

		public string LocalizedDescription { get; }

		public override string ToString() => LocalizedDescription;
	}
}
