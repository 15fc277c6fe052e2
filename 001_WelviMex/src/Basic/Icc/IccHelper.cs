using WelviMex.Basic.Properties;
using System.IO;

namespace WelviMex.Basic.Icc
{
	/// <summary>
	/// Provides handy methods for icc treatment.
	/// </summary>
	public class IccHelper
	{

		/// <summary>
		/// Returns the desc from a stream
		/// </summary>
		/// <param name="iccStream"></param>
		/// <returns></returns>
		public static string GetICCDesc(Stream iccStream)
		{
			string desc=Resources.ProfileDescTagIsUndefined;
			// Any failure during reading returns the default text. The stream is not closed here.
			try
			{
				IccProfile testProfile=new IccProfile();
				testProfile.ReadProfile(iccStream);
                // The first profile description tag found is used. Text returns it without the
                // trailing NUL.
                object obj = testProfile.GetTag(IccFormat.icTagSignature.icSigProfileDescriptionTag);
                IccTagDesc tagDesc= obj as IccTagDesc;
				if (tagDesc!=null)
					desc=tagDesc.Text;
			}
			catch(System.Exception)
			{
			}
			return desc;
		}
	}
}
