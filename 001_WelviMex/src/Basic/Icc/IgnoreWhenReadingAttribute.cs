using System;

namespace WelviMex.Basic.Icc
{
	/// <summary>
	/// The field is written by StructWriter but skipped by StructReader.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class IgnoreWhenReadingAttribute : Attribute
	{
	}
}
