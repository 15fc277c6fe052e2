/*
 * Four 32-bit edges; sequential layout keeps the left, top, right, bottom order when marshalled to
 * native code.
 */
using System;
using System.Runtime.InteropServices;

namespace WelviMex.Common
{
    [Serializable]
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct structRect
    {
        public Int32 left;
        public Int32 top;
        public Int32 right;
        public Int32 bottom;
    }

}
