using Eto.Drawing;
using MathNet.Numerics.LinearAlgebra;


namespace WelviMex.Basic.Icc
{
	/// <summary>
	/// One element of a gamut, with the Lab and resulting RGB
	/// </summary>
	public class GamutElement
	{
		/// <summary>
		/// As filled by GamutToList: L spans 0..100, a and b span about -128..127, and rgb lies in
		/// 0..1.
		/// </summary>
		public MathNet.Numerics.LinearAlgebra.Vector lab;
		public MathNet.Numerics.LinearAlgebra.Vector rgb;
		
		public GamutElement()
		{
		}
	}
}
