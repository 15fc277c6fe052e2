/*
 * Holds a lut8Type tag, the 8-bit counterpart of the 16-bit lut: input curves, 3x3 matrix, byte
 * grid and output curves, parsed from and written to the tag bytes in that order. Every curve has
 * exactly 256 entries, so unlike the 16-bit form no entry counts are stored, and the table setters
 * reject any other length. ParseBinData bounds each read by the remaining tag bytes before
 * allocating.
 */
using WelviMex.Basic;
using System;
using WelviMex.Basic.Properties;
using MathNet.Numerics.LinearAlgebra;


namespace WelviMex.Basic.Icc
{
	/// <summary>
	/// Lut 8 bit tag from version 2, does not support Version4 media white and black point
	/// </summary>
	[Serializable]
	public class IccTagLut8 : IccTag
	{
		byte[][] inputTables;
		byte[][] outputTables;
		byte clutPoints;
		byte[] clut;
		/// <summary>
		/// Overwritten by ParseBinData; there is no property for it, so tags built in code write
		/// the matrix set here unless ParseBinData runs.
		/// </summary>
		Matrix eMatrix=new Matrix(3, 1.0);

		public IccTagLut8(IccFormat.icTagSignature sig, byte[] bin):base(sig, bin)
		{
		}

		public IccTagLut8(IccFormat.icTagSignature sig):base(sig)
		{
		}

		/// <summary>
		/// Parses the data into the lut arrays
		/// </summary>
		public override void ParseBinData()
		{
			StructReader reader=ParseTagBase();
			IccFormat.icLut8 lut8=new IccFormat.icLut8();
			object obj=lut8;
			reader.ReadObject(ref obj);

			clutPoints=lut8.clutPoints;
			byte inputChan=lut8.inputChan;
			byte outputChan=lut8.outputChan;

			eMatrix[0,0]=IccProfile.S15f16toD(lut8.e00);
			eMatrix[0,1]=IccProfile.S15f16toD(lut8.e01);
			eMatrix[0,2]=IccProfile.S15f16toD(lut8.e02);
			eMatrix[1,0]=IccProfile.S15f16toD(lut8.e10);
			eMatrix[1,1]=IccProfile.S15f16toD(lut8.e11);
			eMatrix[1,2]=IccProfile.S15f16toD(lut8.e12);

			eMatrix[2,0]=IccProfile.S15f16toD(lut8.e20);
			eMatrix[2,1]=IccProfile.S15f16toD(lut8.e21);
			eMatrix[2,2]=IccProfile.S15f16toD(lut8.e22);

			// Each curve is 256 one-byte entries, so 3 input channels need 768 bytes.
			if ((long)inputChan*256>reader.BaseStream.Length-reader.BaseStream.Position)
				throw new System.IO.InvalidDataException("lut8Type input tables exceed the tag data");
			inputTables=new byte[inputChan][];
			for (int i=0; i<inputChan; i++)
			{
				inputTables[i]=new byte[256];
				obj=inputTables[i];
				reader.ReadObject(ref obj);
			}
			long available=reader.BaseStream.Length-reader.BaseStream.Position;
			long clutLength=1;
			// Grid size is clutPoints^inputChan, checked after each step. With 33 points and 3
			// inputs that is 35937 points, and with 3 outputs 107811 bytes.
			for (int i=0; i<inputChan; i++)
			{
				clutLength*=clutPoints;
				if (clutLength>available)
					throw new System.IO.InvalidDataException("lut8Type clut exceeds the tag data");
			}
			if (clutLength*outputChan>available)
				throw new System.IO.InvalidDataException("lut8Type clut exceeds the tag data");
			// One byte per output value. For a single-output grid, IccTag.IsInGamut finds point
			// (L, a, b) at L*n*n + a*n + b, with the last input varying fastest.
			clut=new byte[(int)(clutLength*outputChan)];
			obj=clut;
			reader.ReadObject(ref obj);

			if ((long)outputChan*256>reader.BaseStream.Length-reader.BaseStream.Position)
				throw new System.IO.InvalidDataException("lut8Type output tables exceed the tag data");
			outputTables=new byte[outputChan][];
			for (int i=0; i<outputChan; i++)
			{
				outputTables[i]=new byte[256];
				obj=outputTables[i];
				reader.ReadObject(ref obj);
			}
		}

		/// <summary>
		/// Generates the bin data for the lut 8
		/// </summary>
		public override void CreateBinData()
		{
			StructWriter writer=GenerateTagBase(IccFormat.icTagTypeSignature.icSigLut8Type);
			IccFormat.icLut8 lut8=new IccFormat.icLut8();
			object obj=lut8;
			// Channel counts come from the table arrays, which must both be set; the cast to byte
			// keeps only the low eight bits of a count above 255.
			lut8.inputChan=(byte)inputTables.Length;
			lut8.outputChan=(byte)outputTables.Length;
			lut8.clutPoints=clutPoints;

			lut8.e00= IccProfile.DtoS15f16(eMatrix[0,0]);
			lut8.e01= IccProfile.DtoS15f16(eMatrix[0,1]);
			lut8.e02= IccProfile.DtoS15f16(eMatrix[0,2]);

			lut8.e10= IccProfile.DtoS15f16(eMatrix[1,0]);
			lut8.e11= IccProfile.DtoS15f16(eMatrix[1,1]);
			lut8.e12= IccProfile.DtoS15f16(eMatrix[1,2]);

			lut8.e20= IccProfile.DtoS15f16(eMatrix[2,0]);
			lut8.e21= IccProfile.DtoS15f16(eMatrix[2,1]);
			lut8.e22= IccProfile.DtoS15f16(eMatrix[2,2]);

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

		public byte[][] InputTables
		{
			get
			{
				return inputTables;
			}
			set
			{
				CheckInOutTable(value);
				inputTables=value;
				
			}

		}

		public byte[][] OutputTables
		{
			get
			{
				return outputTables;
			}
			set
			{
				CheckInOutTable(value);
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

		public byte[] Clut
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
		/// Requires exactly 256 entries in every curve; an empty array passes.
		/// </summary>
		private void CheckInOutTable(byte[][] tables)
		{
			for (int i=0; i<tables.Length; i++)
			{
				if (tables[i].Length!=256)
					throw new Exception(Resources.Error_In_lut8Type_we_need_256_items);
			}
		}

		/// <summary>
		/// Identity curves: entry i holds i, so each channel maps 0..255 onto itself.
		/// </summary>
		public static byte[][] GenDefaultTable(int nChannels)
		{
			byte[][] defTable=new byte[nChannels][];
			for (int chan=0; chan<nChannels; chan++)
			{
				defTable[chan]=new byte[256];
				for (int i=0; i<256; i++)
					defTable[chan][i]=(byte)i;
			}
			return defTable;
		}
	}
}
