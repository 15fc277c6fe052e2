/*
 * Wraps another simulator and passes its Lab results through a 3-D table loaded from an embedded
 * ICC profile. SimulateLabAt, NativeToLab and FindBlackPointLAB return table-mapped values, while
 * native, XYZ and LabCalc calls go straight to the wrapped simulator.
 */
using System;
using MathNet.Numerics.LinearAlgebra;
using WelviMex.Basic;
using WelviMex.Basic.Icc;

namespace WelviMex.ProfilerBasic
{
	public class MunselSim : IColorSim
	{
		IColorSim other;
		MultiDim labToMunsell;

		public MunselSim(IColorSim other, MultiDim labToMunsell)
		{
			this.other = other;
			this.labToMunsell = labToMunsell;
		}

		public ColorCalcLab LabCalc {
			get {
				return other.LabCalc;
			}
		}

		public Vector LabToNative (Vector lab)
		{
			throw new NotImplementedException ();
		}

		/// <summary>
		/// Scales L to 0..1 and a, b from -128..127 to 0..1 before interpolating the table, so
		/// a=-128 gives 0 and a=127 gives 1.
		/// </summary>
		public Vector LabToMunsell(Vector lab)
		{
			Vector scaledLab = lab.Clone ();
			scaledLab [0] /= 100;
			scaledLab [1] = (scaledLab [1] + 128) / (127 + 128);
			scaledLab [2] = (scaledLab [2] + 128) / (127 + 128);

			return labToMunsell.CalcInterpol (scaledLab);
		}

		public Vector NativeToLab (Vector native)
		{
			return LabToMunsell (other.NativeToLab (native));
		}

		public Vector SimulateLabAt (Vector rgb01)
		{
			return NativeToLab (SimulateNativeAt (rgb01));
		}

		public Vector SimulateNativeAt (Vector rgb01)
		{
			return other.SimulateNativeAt (rgb01);
		}

		public Vector SimulateXYZAt (Vector rgb01)
		{
			return other.SimulateXYZAt (rgb01);
		}

		public Vector FindBlackPointLAB ()
		{
			return LabToMunsell (other.FindBlackPointLAB ());
		}

		/// <summary>
		/// Reads the embedded profile's A2B0 Lut16 into a table of Lab vectors. Returns null if
		/// that tag is missing or is not a Lut16.
		/// </summary>
		public static MultiDim LoadMunsellLut()
		{
			IccProfile profile = new IccProfile ();
			MultiDim lut = null;
			try
			{
				profile.ReadProfile (new System.IO.MemoryStream (Basic.Properties.Resources.CIELab_to_UPLab2));

				var itTagWP = profile.GetTag(IccFormat.icTagSignature.icSigAToB0Tag) as IccTagLut16;
				if (itTagWP != null)
				{
					lut = new MultiDim (3, itTagWP.ClutPoints);
					lut.CopyLutFromUShortArray(itTagWP.Clut, 3);
					foreach (var vect in lut.Lut)
					{
						// L uses the full 16-bit range here, so 65535 maps to 100.
						vect[0] *= 100.0 / 65535.0;
						// a and b map as v / 256 - 128 (legacy 16-bit Lab). For example, 32768 maps to 0.
						vect[1] = (vect[1] / 256) - 128;
						vect[2] = (vect[2] / 256) - 128;
					}
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
			return lut;
		}
	}
}
