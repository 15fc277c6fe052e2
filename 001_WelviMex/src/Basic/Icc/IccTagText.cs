/*
 * Reads and writes a textType tag as plain ASCII text following the tag base, and keeps a trailing
 * NUL on the stored string.
 */
using System;
using System.Text;

namespace WelviMex.Basic.Icc
{
	/// <summary>
	/// For ascii text tags
	/// </summary>
	[Serializable]
	public class IccTagText:IccTag
	{
		string text;

		public IccTagText(IccFormat.icTagSignature sig, byte[] bin):base(sig, bin)
		{
		}

		public IccTagText(IccFormat.icTagSignature sig):base(sig)
		{
		}

		public override void ParseBinData()
		{
			StructReader reader=ParseTagBase();
			// The text runs to the end of the tag data, so all bytes left after the tag base are
			// read.
			int textLength = (int) (reader.BaseStream.Length - reader.BaseStream.Position);
			byte[] asciiString=reader.ReadBytes(textLength);
			text=System.Text.Encoding.ASCII.GetString(asciiString);
		}

		public override void CreateBinData()
		{
			StructWriter writer=GenerateTagBase(IccFormat.icTagTypeSignature.icSigTextType);
			byte[] asciiString=System.Text.Encoding.ASCII.GetBytes(text);
			writer.Write(asciiString);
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
				// Appends one NUL unless one is already present, so written tags end with a zero
				// byte.
				if (value.EndsWith("\0"))
					text=value;
				else
					text=value+ "\0";
			}
		}
	}
}
