using System;
using System.IO;

namespace WelviMex.Basic.Icc
{
	/// <summary>
	/// Parsed version of the IccProfile data structures defined in IccFormat.cs, for usefull processing.
	/// </summary>
	[Serializable]
	public class IccProfile : EdlObject
	{
		private IccFormat.icHeader header=new IccFormat.icHeader();
		private IccFormat.icColorSpaceSignature devColorSpace=IccFormat.icColorSpaceSignature.icSigRgbData;
		private IccFormat.icColorSpaceSignature pcs=IccFormat.icColorSpaceSignature.icSigLabData;
		private IccFormat.icProfileClassSignature deviceClass=IccFormat.icProfileClassSignature.icSigOutputClass;
		private System.Collections.Generic.List<IccTag> tags=new System.Collections.Generic.List<IccTag>();
		private bool isV4;
		private IccFormat.icTagList toc=new IccFormat.icTagList();

		#region Create/read/write
		/// <summary>
		/// Reads a file
		/// </summary>
		/// <param name="filename"></param>
		public void ReadProfile(string  filename)
		{
			using (FileStream fs=new FileStream(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read))
			{
				ReadProfile(fs);
			}
		}

		public void ReadProfile(System.IO.Stream stream)
		{
			StructReader reader=new StructReader(stream);
			// Read the IccProfile
			object obj=header;
			reader.ReadObject(ref obj);
			obj=toc;
			reader.ReadObject(ref obj);
			// The tag count is the length of the array the reader filled, not a separate count
			// field.
			int nTags=(int)toc.tags.Length;
			tags.Clear();
			for (int i=0; i<nTags; i++)
			{
				long tagOffset=toc.tags[i].offset;
				long tagSize=toc.tags[i].size;
				// Offset and size are widened to long, so their sum cannot overflow. The check
				// happens before seeking.
				if (tagOffset+tagSize>reader.BaseStream.Length)
					throw new InvalidDataException("Tag data lies outside the profile");
				reader.BaseStream.Position=tagOffset;
				byte[] tagData=new byte[tagSize];
				reader.Read(tagData, 0, tagData.Length);
				tags.Add(IccTag.CreateTagFromBin(toc.tags[i].sig, tagData));
			}
		}
		
		public void WriteProfile(string filename)
		{
			System.IO.File.WriteAllBytes(filename, GenProfileBytes());
		}

		/// <summary>
		/// Generates the Byte array of the data structures, mainly for rights
		/// </summary>
		/// <returns></returns>
		public byte[] GenProfileBytes()
		{
			// Table Of Contents
			toc.count=(uint)tags.Count;
			// Placeholder entries give the toc its final size, so the first pass can measure where
			// tag data starts.
			toc.tags=new IccFormat.icTag[toc.count];
			for (int i=0; i<toc.count; i++)
			{
				toc.tags[i]=new IccFormat.icTag();
			}
			object obj;
			// This first pass only measures the header plus toc length, and its bytes are
			// discarded.
			StructWriter writer=new StructWriter(new System.IO.MemoryStream());
			obj=header;
			writer.WriteObject(ref obj);
			obj=toc;
			writer.WriteObject(ref obj);

			// compute offsets
			uint offset=(uint)writer.BaseStream.Position;
			for (int i=0; i<tags.Count; i++)
			{
				tags[i].CreateBinData();
				uint bytes=(uint)tags[i].BinData.Length;
				toc.tags[i].sig=tags[i].SigTagName;
				toc.tags[i].size=bytes;
				// Each tag is padded to a multiple of 4, for example 13 to 16. The toc keeps the
				// unpadded size.
				bytes=((bytes+3)/4)*4;
				toc.tags[i].offset=offset;
				offset+=bytes;
			}
			// The header size covers all padding, including the last tag's.
			header.size=offset;
			byte[] iccBytes;
			using (System.IO.MemoryStream stream=new System.IO.MemoryStream())
			{
				// The second pass writes the header and toc again, now holding the real offsets
				// and sizes.
				StructWriter writer2=new StructWriter(stream);
				obj=header;
				writer2.WriteObject(ref obj);
				obj=toc;
				writer2.WriteObject(ref obj);
				for (int i=0; i<tags.Count; i++)
				{
					writer2.Write(tags[i].BinData);
					// This padding must match the rounding used when the offsets were computed, or
					// the toc offsets drift.
					WritePaddingBytes(writer2);
				}
				iccBytes=stream.ToArray();
			}
			return iccBytes;
		}

		/// <summary>
		/// Adds a new tag to the Profile
		/// </summary>
		/// <param name="tag"></param>
		public void AddTag(IccTag tag)
		{
			// Only the first tag with the same signature is removed, and the new tag goes at the
			// end.
			for (int i=0; i<tags.Count; i++)
			{
				if (tags[i].SigTagName==tag.SigTagName)
				{
					tags.RemoveAt(i);
					break;
				}					
			}
			tags.Add(tag);
		}

		/// <summary>
		/// Retruns the first tag of the specified type
		/// </summary>
		/// <param name="tagName"></param>
		/// <returns></returns>
		public IccTag GetTag(IccFormat.icTagSignature tagName)
		{
			IccTag tag=null;
			foreach (IccTag iccTag in tags)
			{
				if (iccTag.SigTagName==tagName)
				{
					tag=iccTag;
					break;
				}
			}
			return tag;
		}

		/// <summary>
		/// Inits the profile data structures to usefull values
		/// </summary>
		public void Init()
		{
			Init(System.DateTime.Today);
		}

		/// <summary>
		/// Inits the profile data structures to usefull values
		/// </summary>
		public void Init(System.DateTime date)
		{
			header.cmmId=0;
			// IsV4 is read here, so set it before calling Init.
			header.version=IsV4?IccFormat.icVersionNumberV4:IccFormat.icVersionNumber;
			header.deviceClass=deviceClass;
			header.colorSpace=devColorSpace;
			header.pcs=pcs;
			header.date=new IccFormat.icDateTimeNumber();
			header.date.year=(ushort)date.Year;
			header.date.month=(ushort)date.Month;
			header.date.day=(ushort)date.Day;
			header.date.hours=(ushort)date.Hour;
			header.date.minutes=(ushort)date.Minute;
			header.date.seconds=(ushort)date.Second;
			header.magic=IccFormat.icMagicNumber;
			header.platform=IccFormat.icPlatformSignature.icSigMicrosoft;
			header.flags=0;
			header.manufacturer=IccFormat.icMagicWelviMex;
			header.model=0;
			header.attributes=0;
			header.renderingIntent=0;
			header.illuminant=new IccFormat.icXYZNumber();
			header.illuminant.X=0xF6D6;
			header.illuminant.Y=0x00010000;
			header.illuminant.Z=0x0000D32D;
			header.creator=IccFormat.icMagicWelviMex;
			
		}
		#endregion
		#region properties

		public IccFormat.icHeader Header
		{
			get
			{
				return header;
			}
		}

		public bool IsV4
		{
			get
			{
				return isV4;
			}
			set
			{
				isV4=value;
			}
		}
		
		public IccFormat.icColorSpaceSignature DevColorSpace
		{
			get
			{
				return devColorSpace;
			}
			set
			{
				devColorSpace=value;
			}
		}

		public IccFormat.icColorSpaceSignature Pcs
		{
			get
			{
				return pcs;
			}
			set
			{
				pcs=value;
			}
		}

		public IccFormat.icProfileClassSignature DeviceClass
		{
			get
			{
				return deviceClass;
			}
			set
			{
				deviceClass=value;
			}
		}

		public System.Collections.Generic.List<IccTag> Tags
		{
			get
			{
				return tags;
			}
			set
			{
				tags=value;
			}
		}

		#endregion
		#region static Methods

		/// <summary>
		/// Converts a double value to a signed 15 integer useful for Icc s15Fixed16Numbers
		/// </summary>
		/// <param name="d"></param>
		/// <returns></returns>
		public static int DtoS15f16(double d)
		{
			// Rounds half up: 1.0 gives 65536, and -0.5 gives -32768.
			return (int)Math.Floor(d*0x10000+0.5);
		}
		/// <summary>
		/// Converts a double value to a signed 16 integer useful for Icc u16Fixed16Numbers
		/// </summary>
		/// <returns></returns>
		private static uint DtoU16f16(double d)
		{
			return (uint)(d*0x10000+0.5);
		}
		
		/// <summary>
		/// Converts an fixed 15 byte value to a double
		/// </summary>
		/// <param name="s15Fixed16"></param>
		/// <returns></returns>
		public static double S15f16toD(int s15Fixed16)
		{
			// Example: 0x00010000 gives 1.0.
			return s15Fixed16/65536.0;
		}

		/// <summary>
		/// Converts an unsigned fixed 16 byte value to a double
		/// </summary>
		/// <param name="u16Fixed16"></param>
		/// <returns></returns>
		public static double U16f16toD(int u16Fixed16)
		{
			return u16Fixed16/65536.0;
		}

		/// <summary>
		/// Pads the icc data structures to 4 bytes multiple length
		/// </summary>
		/// <param name="writer"></param>
		public static void WritePaddingBytes(StructWriter writer)
		{
			// Zeros to the next multiple of 4: position 13 gives 3 pads, and 16 gives 0.
			int nPads=(int)((4-writer.BaseStream.Position%4))%4;
			for (int g=0; g<nPads; g++)
			{
				writer.Write((byte)0);
			}
		}
		#endregion
	}
}
