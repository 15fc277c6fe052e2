/*
 * Two ints, width then height, which sequential layout keeps in declaration order in memory.
 */
using System.Runtime.InteropServices;

namespace WelviMex.Common
{
[StructLayout (LayoutKind.Sequential, CharSet = CharSet.Auto)]
[System.Serializable]
public struct structSize
{
    public int width;
    public int height;

    public structSize (int width, int height)
    {
        this.width = width;
        this.height = height;
    }
}
}
