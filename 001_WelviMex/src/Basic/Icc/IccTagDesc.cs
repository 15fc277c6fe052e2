/*
 * Reads and writes a textDescriptionType tag. Parsing keeps only the ASCII description, while
 * writing stores the text both as ASCII and as UTF-16, each with its own count.
 */
using System;
using System.Text;

namespace WelviMex.Basic.Icc
{
	/// <summary>
	/// Tag desc, has some unicode, but we barely care
	/// </summary>
	[Serializable]
	public class IccTagDesc:IccTag
	{
		string text;
		public IccTagDesc(IccFormat.icTagSignature sig, byte[] bin):base(sig, bin)
		{
		}

		public IccTagDesc(IccFormat.icTagSignature sig):base(sig)
		{
		}

		public override void ParseBinData()
		{
			StructReader reader=ParseTagBase();
			IccFormat.icTextDescription textDesc=new IccFormat.icTextDescription();
			object obj=textDesc;
			reader.ReadObject(ref obj);
			// Only the ASCII part is kept; the Unicode fields read into textDesc are dropped.
			text=System.Text.Encoding.ASCII.GetString(textDesc.desc);
		}

		public override void CreateBinData()
		{
			StructWriter writer=GenerateTagBase(IccFormat.icTagTypeSignature.icSigTextDescriptionType);
			IccFormat.icTextDescription textDesc=new IccFormat.icTextDescription();

			// ICC Ascii
			textDesc.desc=System.Text.Encoding.ASCII.GetBytes(text);
			textDesc.count= (uint) textDesc.desc.Length;

			//Unicode
			byte[] ucDesc=System.Text.Encoding.Unicode.GetBytes (text);
			// Counts UTF-16 code units, not bytes: "Lab\0" gives 8 bytes and ucCount 4, so the
			// short array holds exactly the bytes copied next.
			textDesc.ucCount=(uint)ucDesc.Length/2;
			textDesc.ucDesc=new short[textDesc.ucCount];
			Buffer.BlockCopy(ucDesc, 0, textDesc.ucDesc, 0, ucDesc.Length);

			object obj=textDesc;
			writer.WriteObject(ref obj);
			CloseCreateBinData(writer);
		}

		public string Text
		{
			get
			{
				return HeMe.StripZeroTrailing(text);
			}
			set
			{
				if (value.EndsWith("\0"))
					text=value;
				else
					text=value+ "\0";
			}
		}
	}
}
