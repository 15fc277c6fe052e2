using System;

namespace WelviMex.Basic.Icc
{
	/// <summary>
	/// Base class for all the different tag types.
	/// </summary>
	[Serializable]
	public class IccTag:EdlObject
	{
		/// <summary>
		/// Raw tag bytes, including the tag base header. This is the only form of a tag that
		/// IccProfile writes out.
		/// </summary>
		private byte[] binData;
		private IccFormat.icTagSignature sigTagName;
		private IccFormat.icTagBase tagBase;

		public IccTag(IccFormat.icTagSignature sigTagName)
		{
			SigTagName=sigTagName;
				
		}

		/// <summary>
		/// Parsing happens here, inside the base constructor. A subclass's field initialisers have
		/// already run by then, but its constructor body has not.
		/// </summary>
		public IccTag(IccFormat.icTagSignature sigTagName, byte[] binData)
		{
			SigTagName=sigTagName;
			BinData=binData;
			ParseBinData();
		}
		#region Read/write to/from file
		/// <summary>
		/// Parse the BinData array for application use
		/// </summary>
		protected StructReader ParseTagBase()
		{
			// The returned reader sits just past the tag base, so a subclass reads its own fields
			// from there.
			StructReader reader=new StructReader(new System.IO.MemoryStream(binData));
			tagBase=new IccFormat.icTagBase();
			object obj=tagBase;
			reader.ReadObject(ref obj);
			return reader;
		}

		/// <summary>
		/// Tagbase puts the right sig in the header
		/// </summary>
		/// <param name="sig"></param>
		/// <returns></returns>
		protected StructWriter GenerateTagBase(IccFormat.icTagTypeSignature sig)
		{
			// The capacity is only a starting size. The stream grows as needed, and ToArray later
			// returns only the bytes written.
			StructWriter writer=new StructWriter(new System.IO.MemoryStream(100000));
			tagBase=new IccFormat.icTagBase();
			tagBase.sig=sig;
			object obj=tagBase;
			writer.WriteObject(ref obj);
			return writer;
		}

		/// <summary>
		/// Fetches bin data from the stream
		/// </summary>
		/// <param name="writer"></param>
		protected void CloseCreateBinData(StructWriter writer)
		{
			BinData=((System.IO.MemoryStream)writer.BaseStream).ToArray();
		}

		/// <summary>
		/// Parses the BinData for use by the application
		/// </summary>
		public virtual void ParseBinData()
		{
		}

		/// <summary>
		/// Generates BinData from app data.
		/// </summary>
		public virtual void CreateBinData()
		{
		}
		#endregion
		#region public Properties

		/// <summary>
		/// Bin data to be read/written to a file
		/// </summary>
		public byte[] BinData
		{
			get
			{
				return binData;
			}
			protected  set
			{
				binData=value;
			}
		}

		/// <summary>
		/// The icc tag name, maybe should be an enum
		/// </summary>
		public IccFormat.icTagSignature SigTagName
		{
			get
			{
				return sigTagName;
			}
			set
			{
				sigTagName=value;
			}
		}

		internal IccFormat.icTagBase TagBase
		{
			get
			{
				return tagBase;
			}
			private set
			{
				tagBase=value;
			}
		}
		#endregion
		#region static methods
		/// <summary>
		/// Looks at the data to return the appropriate tag type
		/// </summary>
		/// <param name="sigTagName"></param>
		/// <param name="tagData"></param>
		/// <returns></returns>
		public static IccTag CreateTagFromBin(IccFormat.icTagSignature sigTagName, byte[] tagData)
		{
			// Only the tag base is read here, to choose the class. The chosen class then reparses
			// the whole array from the start.
			StructReader reader=new StructReader(new System.IO.MemoryStream(tagData));
			IccFormat.icTagBase tagBase=new IccFormat.icTagBase();
			object obj=tagBase;
			reader.ReadObject(ref obj);

			IccTag tag;
			switch (tagBase.sig)
			{
				case IccFormat.icTagTypeSignature.icSigLut16Type:
					tag=new IccTagLut16(sigTagName, tagData);
					break;
				case IccFormat.icTagTypeSignature.icSigLut8Type:
					tag=new IccTagLut8(sigTagName, tagData);
					break;
				case IccFormat.icTagTypeSignature.icSigXYZType:
					tag=new IccTagXYZ(sigTagName, tagData);
					break;
				case IccFormat.icTagTypeSignature.icSigTextType:
					tag=new IccTagText(sigTagName, tagData);
					break;
				case IccFormat.icTagTypeSignature.icSigTextDescriptionType:
					tag=new IccTagDesc(sigTagName, tagData);
					break;
				// Unknown types keep their raw bytes. The base CreateBinData does nothing, so
				// these bytes are written back unchanged.
				default:
					tag=new IccTag(sigTagName, tagData);
					break;
			}
			return tag;
		}

		/// <summary>
		/// Tests if the index is valid in the clut
		/// </summary>
		/// <param name="L"></param>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <param name="gamut"></param>
		/// <param name="index"></param>
		/// <returns></returns>
		private static bool IsInGamut(int L, int a, int b, IccTagLut8 gamut, out int index)
		{
			// The gamut clut is read as a clutPts³ cube with one byte per cell, where zero means
			// in gamut. Positions off the cube count as out of gamut, so every in-gamut cell on a
			// face counts as a boundary cell.
			int clutPts=gamut.ClutPoints;
			index=-1;
			if (L<0 || L>=clutPts ||
				a<0 || a>=clutPts ||
				b<0 || b>=clutPts )
				return false;
			// Example with clutPts 33 and L=1, a=2, b=3: 1*1089 + 2*33 + 3 = 1158.
			index=L*clutPts*clutPts+a*clutPts+b;
			return gamut.Clut[index]==0;
		}

		/// <summary>
		/// Walks the gamut, returns a list of element where at least one of the 6 neighbour is not in gamut
		/// </summary>
		/// <param name="gamut"></param>
		/// <param name="tag"></param>
		/// <param name="allInGamut"></param>
		/// <returns></returns>
		public static System.Collections.Generic.List<GamutElement> GamutToList(IccTagLut8 gamut, IccTagLut16 tag, out int allInGamut)
		{
			System.Collections.Generic.List<GamutElement> results=new System.Collections.Generic.List<GamutElement>();
			allInGamut=0;
			// Used as the stride into the 16-bit clut. This relies on the tag's clut sharing the
			// gamut's grid and having at least three output channels.
			int outputChans= tag.OutputTables.Length;
			if (gamut!=null)
			{
				int clutPts=gamut.ClutPoints;
				for (int L=0; L<clutPts; L++)
				{
					for (int a=0; a<clutPts; a++)
					{
						for (int b=0; b<clutPts; b++)
						{
							int index;
							if (IsInGamut(L,a,b,gamut, out index))
							{
								allInGamut++;
								int index2;
								// if just one of the 6 neighbours is dfferent add to the list
								if (!IsInGamut(L+1,a,b,gamut, out index2) ||
									!IsInGamut(L-1,a,b,gamut, out index2) ||
									!IsInGamut(L,a+1,b,gamut, out index2) ||
									!IsInGamut(L,a-1,b,gamut, out index2) ||
									!IsInGamut(L,a,b+1,gamut, out index2) ||
									!IsInGamut(L,a,b-1,gamut, out index2))
								{
									GamutElement newElem=new GamutElement();
									newElem.lab=new MathNet.Numerics.LinearAlgebra.Vector(3);
									
									//scale to lab
									newElem.lab[0]=100.0/(clutPts-1)*L;
									// With clutPts 33: a=0 gives -128, a=32 gives 127, and a=16
									// gives -0.5.
									newElem.lab[1]=255.0/(clutPts-1)*a-128.0;  // A*
									newElem.lab[2]=255.0/(clutPts-1)*b-128.0;  // B*

									int indexIn16BitLut=index*outputChans;
									MathNet.Numerics.LinearAlgebra.Vector rgb=HeMe.NewVect3(
										tag.Clut[indexIn16BitLut],
										tag.Clut[indexIn16BitLut+1],
										tag.Clut[indexIn16BitLut+2]);

									// Brings 16-bit values into 0..1.
									newElem.rgb=rgb/65535.0;

									results.Add(newElem);
								}
							}
						}
					}
				}
			}

			return results;
		}
		/// <summary>
		/// Lazy way of fetching a 16 bit lut tag, does only part of the jobs.
		/// For 8 bit, it created a 16 bit equivalent
		/// </summary>
		/// <returns></returns>
		public static IccTagLut16 Return16BitLutTagQuickNDirty(object inputTag)
		{
			IccTagLut16 returnedTag=null;
			
			// Exact type comparison, so a subclass of either LUT type, or any other type, returns
			// null. A null argument throws.
			if (inputTag.GetType()==typeof(IccTagLut16))
			{
				returnedTag=inputTag as IccTagLut16;
			}
			else if (inputTag.GetType()==typeof(IccTagLut8))
			{
				returnedTag= Convert8to16LutTagQuickNDirty (inputTag as IccTagLut8);
			}

			return returnedTag;
		}

		/// <summary>
		/// Lazy way of fetching a 16 bit lut tag, does only part of the jobs.
		/// For 8 bit, it created a 16 bit equivalent
		/// </summary>
		/// <returns></returns>
		private static IccTagLut16 Convert8to16LutTagQuickNDirty(IccTagLut8 lut8Bit)
		{
			// The signature is always BToA1, whatever the source tag's signature was.
			IccTagLut16 retVal=new IccTagLut16(IccFormat.icTagSignature.icSigBToA1Tag);
			retVal.ClutPoints=lut8Bit.ClutPoints;
			ushort[] clut16=new ushort[lut8Bit.Clut.Length];
			for (int i=0; i<clut16.Length; i++)
			{
				// Multiplying by 0x101 stretches 0..255 onto 0..65535 exactly: 0xFF becomes 0xFFFF
				// and 0x80 becomes 0x8080.
				clut16[i]=(ushort)(lut8Bit.Clut[i]*0x101);
			}
			retVal.Clut=clut16;
			// The 8-bit curves are not carried over. Two-entry identity tables with the same
			// channel counts replace them.
			retVal.InputTables=IccTagLut16.GenDefaultTable(lut8Bit.InputTables.Length);
			retVal.OutputTables=IccTagLut16.GenDefaultTable(lut8Bit.OutputTables.Length);
			return retVal;
		}
		#endregion
	}
}
