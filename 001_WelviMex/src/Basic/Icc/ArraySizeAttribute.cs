using System;

namespace WelviMex.Basic.Icc
{
	/// <summary>
	/// Fixed element count of an array field in the ICC binary layout (StructReader/StructWriter).
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class ArraySizeAttribute : Attribute
	{
		public ArraySizeAttribute(int size)
		{
			Size=size;
		}

		public int Size { get; }
	}
}
