/*
 * Converts colors between gamma-encoded sRGB and CIE XYZ relative to a D50 white. SrgbToXYZ
 * linearizes each channel with fGamToLin, then applies the fixed RGB-to-XYZ matrix. XyzToSrgb
 * applies the inverse matrix first, then re-encodes each channel with fLinToGam. WhitePoint stores
 * one XYZ white: a built-in D50 or D65 value, or a vector the caller supplies.
 */
using System;
using System.Runtime.InteropServices;

namespace WelviMex.Basic
{
    public class BinaryTools
    {
        //byte[] -> struct
        public static T ByteToStruct<T>(byte[] data) where T : struct
        {
            // Pinning keeps the array at a fixed address while PtrToStructure reads
            // Marshal.SizeOf(T) bytes from it, so data must hold at least that many bytes.
            var gcHandle = GCHandle.Alloc(data, GCHandleType.Pinned);
            var item = (T)Marshal.PtrToStructure(gcHandle.AddrOfPinnedObject(), typeof(T));
            gcHandle.Free();
            return item;
        }
        //struct -> byte[]
        public static byte[] StructToByte<T>(T theStruct) where T : struct
        {
            // The buffer is sized to the marshalled layout of T, which can differ from its managed
            // size.
            var len = Marshal.SizeOf(typeof(T));
            byte[] bytes = new byte[len];
            var gcHandle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            Marshal.StructureToPtr(theStruct, (IntPtr)gcHandle.AddrOfPinnedObject(), true);
            gcHandle.Free();
            return bytes;
        }
    }

}
