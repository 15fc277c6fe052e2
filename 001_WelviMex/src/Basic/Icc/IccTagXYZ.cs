/*
 * Stores a single XYZ triple from an XYZType tag, converting each component between s15Fixed16 and
 * double.
 */
using WelviMex.Basic;
using System;
using MathNet.Numerics.LinearAlgebra;


namespace WelviMex.Basic.Icc
{
	/// <summary>
	/// XYZ tag
	/// </summary>
	[Serializable]
	public class IccTagXYZ:IccTag
	{
		private MathNet.Numerics.LinearAlgebra.Vector xyz=new MathNet.Numerics.LinearAlgebra.Vector(3);
		public IccTagXYZ(IccFormat.icTagSignature sig, byte[] bin):base(sig, bin)
		{
		}

		public IccTagXYZ(IccFormat.icTagSignature sig):base(sig)
		{
		}

		public override void ParseBinData()
		{
			StructReader reader=ParseTagBase();
			IccFormat.icXYZNumber xyzNum=new IccFormat.icXYZNumber();
			object obj=xyzNum;
			reader.ReadObject(ref obj);
			// Only the first XYZ number after the tag base is read.
			xyz[0]=IccProfile.S15f16toD(xyzNum.X);
			xyz[1]=IccProfile.S15f16toD(xyzNum.Y);
			xyz[2]=IccProfile.S15f16toD(xyzNum.Z);
		}

		public override void CreateBinData()
		{
			StructWriter writer=GenerateTagBase(IccFormat.icTagTypeSignature.icSigXYZType);
			IccFormat.icXYZNumber xyzNum=new IccFormat.icXYZNumber();
			object obj=xyzNum;
			// Rounded to nearest: 0.9642 times 65536 is 63189.81, stored as 63190. Any vector with
			// at least three entries works, since only indices 0 to 2 are read.
			xyzNum.X= IccProfile.DtoS15f16(xyz[0]);
			xyzNum.Y= IccProfile.DtoS15f16(xyz[1]);
			xyzNum.Z= IccProfile.DtoS15f16(xyz[2]);
			writer.WriteObject(ref obj);
			CloseCreateBinData(writer);
		}

		public MathNet.Numerics.LinearAlgebra.Vector Xyz
		{
			get
			{
				return xyz; 
			}
			set
			{
				xyz=value;
			}
		}
	}
}
