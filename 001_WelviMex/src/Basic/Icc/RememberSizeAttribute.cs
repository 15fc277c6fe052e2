using System;

namespace WelviMex.Basic.Icc
{
	/// <summary>
	/// Marks a count field whose value is the element count of the following array fields that
	/// have no ArraySize (StructReader/StructWriter).
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class RememberSizeAttribute : Attribute
	{
	}
}
