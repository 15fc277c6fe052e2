/*
 * Holds a lut16Type tag as its input curves, 3x3 matrix, colour lookup grid and output curves, and
 * converts it to and from the tag's byte layout. ParseBinData reads the header, then the input
 * tables, the grid and the output tables in that order, checking each size against the bytes left
 * before allocating. CreateBinData writes the same fields in the same order. The table setters
 * require every curve to have one length, and GenDefaultTable builds two-point ramps for tags
 * assembled in code, such as the 8-to-16 bit conversion in IccTag.
 */
using WelviMex.Basic;
using WelviMex.Basic.Icc;
using WelviMex.Basic.Properties;
using System;

using MathNet.Numerics.LinearAlgebra;


namespace WelviMex.Basic.Icc
{
	/// <summary>
	/// 16 bit lut
	/// </summary>
	[Serializable]
	public class IccTagLut16 : IccTag
	{
		ushort[][] inputTables;
		ushort [][] outputTables;
		byte clutPoints;
		ushort[] clut;
		/// <summary>
		/// Replaced cell by cell from the tag data in ParseBinData; a tag built without parsing
		/// writes the matrix it was constructed with.
		/// </summary>
		Matrix eMatrix=new Matrix(3, 1.0);

		public IccTagLut16(IccFormat.icTagSignature sig, byte[] bin):base(sig, bin)
		{
		}

		public IccTagLut16(IccFormat.icTagSignature sig):base(sig)
		{
		}
		/// <summary>
		/// Parse the 16 bit Lut tag
		/// </summary>
		public override void ParseBinData()
		{
			StructReader reader=ParseTagBase();
			IccFormat.icLut16 lut16=new IccFormat.icLut16();
			object obj=lut16;
			reader.ReadObject(ref obj);

			clutPoints=lut16.clutPoints;
			byte inputChan=lut16.inputChan;
			byte outputChan=lut16.outputChan;
			int inputEnt=lut16.inputEnt;
			int outputEnt=lut16.outputEnt;

			eMatrix[0,0]=IccProfile.S15f16toD(lut16.e00);
			eMatrix[0,1]=IccProfile.S15f16toD(lut16.e01);
			eMatrix[0,2]=IccProfile.S15f16toD(lut16.e02);
			eMatrix[1,0]=IccProfile.S15f16toD(lut16.e10);
			eMatrix[1,1]=IccProfile.S15f16toD(lut16.e11);
			eMatrix[1,2]=IccProfile.S15f16toD(lut16.e12);

			eMatrix[2,0]=IccProfile.S15f16toD(lut16.e20);
			eMatrix[2,1]=IccProfile.S15f16toD(lut16.e21);
			eMatrix[2,2]=IccProfile.S15f16toD(lut16.e22);

			// Each input entry is two bytes, so 3 channels of 256 entries need 1536 bytes; the
			// long cast keeps the product from overflowing int.
			if ((long)inputChan*inputEnt*2>reader.BaseStream.Length-reader.BaseStream.Position)
				throw new System.IO.InvalidDataException("lut16Type input tables exceed the tag data");
			inputTables=new ushort[inputChan][];
			for (int i=0; i<inputChan; i++)
			{
				inputTables[i]=new ushort[inputEnt];
				obj=inputTables[i];
				reader.ReadObject(ref obj);
			}
			long available=reader.BaseStream.Length-reader.BaseStream.Position;
			long clutLength=1;
			// The grid has clutPoints^inputChan points. Checking after each multiplication keeps
			// the product no larger than the data, and so within long. Example: 17 points and 3
			// inputs give 4913 points, which times 3 outputs times 2 bytes is 29478 bytes.
			for (int i=0; i<inputChan; i++)
			{
				clutLength*=clutPoints;
				if (clutLength>available)
					throw new System.IO.InvalidDataException("lut16Type clut exceeds the tag data");
			}
			if (clutLength*outputChan*2>available)
				throw new System.IO.InvalidDataException("lut16Type clut exceeds the tag data");
			// The int cast holds because the size was just bounded by the remaining tag bytes.
			clut=new ushort[(int)(clutLength*outputChan)];
			obj=clut;
			reader.ReadObject(ref obj);

			if ((long)outputChan*outputEnt*2>reader.BaseStream.Length-reader.BaseStream.Position)
				throw new System.IO.InvalidDataException("lut16Type output tables exceed the tag data");
			outputTables=new ushort[outputChan][];
			for (int i=0; i<outputChan; i++)
			{
				outputTables[i]=new ushort[outputEnt];
				obj=outputTables[i];
				reader.ReadObject(ref obj);
			}
		}

		/// <summary>
		/// Generates the 16 bit bin data for saving
		/// </summary>
		public override void CreateBinData()
		{
			StructWriter writer=GenerateTagBase(IccFormat.icTagTypeSignature.icSigLut16Type);
			IccFormat.icLut16 lut16=new IccFormat.icLut16();
			object obj=lut16;
			lut16.inputChan=(byte)inputTables.Length;
			// Entry counts come from table 0 alone, which the uniform-length check in the setters
			// makes valid for all tables; both table arrays must be set and non-empty before this
			// runs.
			lut16.inputEnt=(ushort)inputTables[0].Length;
			lut16.outputChan=(byte)outputTables.Length;
			lut16.outputEnt=(ushort)outputTables[0].Length;
			lut16.clutPoints=clutPoints;

			// Rounded to s15Fixed16: 1.0 becomes 65536 and 0.5 becomes 32768.
			lut16.e00= IccProfile.DtoS15f16(eMatrix[0,0]);
			lut16.e01= IccProfile.DtoS15f16(eMatrix[0,1]);
			lut16.e02= IccProfile.DtoS15f16(eMatrix[0,2]);

			lut16.e10= IccProfile.DtoS15f16(eMatrix[1,0]);
			lut16.e11= IccProfile.DtoS15f16(eMatrix[1,1]);
			lut16.e12= IccProfile.DtoS15f16(eMatrix[1,2]);

			lut16.e20= IccProfile.DtoS15f16(eMatrix[2,0]);
			lut16.e21= IccProfile.DtoS15f16(eMatrix[2,1]);
			lut16.e22= IccProfile.DtoS15f16(eMatrix[2,2]);

			writer.WriteObject(ref obj);
			for (int i=0; i<inputTables.Length; i++)
			{
				obj=inputTables[i];
				writer.WriteObject(ref obj);
			}
			obj=clut;
			writer.WriteObject(ref obj);
			for (int i=0; i<outputTables.Length; i++)
			{
				obj=outputTables[i];
				writer.WriteObject(ref obj);
			}
			CloseCreateBinData(writer);
		}

		public ushort[][] InputTables
		{
			get
			{
				return inputTables;
			}
			set
			{
				CheckArrayUniformity(value);
				inputTables=value;
				
			}

		}

		public ushort[][] OutputTables
		{
			get
			{
				return outputTables;
			}
			set
			{
				CheckArrayUniformity(value);
				outputTables=value;
			}
		}

		public byte ClutPoints
		{
			get
			{
				return clutPoints;
			}
			set
			{
				 clutPoints=value;
			}
		}

		public ushort[] Clut
		{
			get
			{
				return clut;
			}
			set
			{
				clut=value;
			}
			
		}

		/// <summary>
		/// Throws when any table length differs from the first; an empty array passes.
		/// </summary>
		private void CheckArrayUniformity(ushort[][] tables)
		{
			for (int i=1; i<tables.Length; i++)
			{
				if (tables[i].Length!=tables[0].Length)
					throw new Exception(Resources.Error_Non_uniform_1DLUT);
			}
		}

		/// <summary>
		/// Each channel gets the two-entry curve {0, 0xFFFF}, a straight line from 0 to full scale.
		/// </summary>
		public static ushort[][] GenDefaultTable(int nChannels)
		{
			ushort[][] defTable=new ushort[nChannels][];
			for (int chan=0; chan<nChannels; chan++)
			{
				defTable[chan]=new ushort[] {0, 0xFFFF};
			}
			return defTable;
		}
	}
}
