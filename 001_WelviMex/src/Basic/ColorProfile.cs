/*
 * Describes a color profile either as a known sRGB or Adobe RGB tag or as raw ICC bytes, and helps
 * locate and compare cached ICC files. ColorProfileLB recognizes the embedded sRGB and Adobe RGB
 * resources by byte equality. GetByteArray turns the tag back into bytes, and GetDescription reads
 * the description from them. ColorProfileCache builds paths under the common application data
 * folder and compares bytes with a file's contents.
 */
using System;
using System.IO;
using WelviMex.Common;

namespace WelviMex.Basic
{
    class ColorProfileCache
    {
        static string GetIccCacheFolder()
        {
            string commonApplicationData = HeMe.GetSpecialFolderPathShowExMB(Environment.SpecialFolder.CommonApplicationData);
            return Path.Combine(commonApplicationData, GlobalCnsts.ColympProfileCacheDir);
        }
        static string GetFullPath(string nameInCache)
        {
            return GetIccCacheFolder() + nameInCache + ".icc";
        }

        static bool IsProfileEqual(byte[] profileOne, string fileNameOther)
        {
            bool retVal = false;
            try
            {
                // FileShare.ReadWrite lets the read succeed while another process has the file
                // open for writing.
                using (FileStream fs = new FileStream(fileNameOther, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    byte[] profileOther = HeMe.StreamToArray(fs);
                    retVal = HeMe.ValueEqual(profileOne, profileOther);
                }
            }
            catch (Exception)
            {
                // Any failure, including a missing file, counts as not equal.
                retVal = false; //in use
            }
            return retVal;
        }
    }
    [Serializable]
    public class ColorProfileLB
    {
        public enum eColorSpace { sRGB, AdobeRGB, iccBased = 999 }
        private eColorSpace colorSpace = eColorSpace.sRGB;
        private byte[] iccProfileData = null;
        public ColorProfileLB(byte[] iccData, bool checkIfArgbOrSrgb)
        {
            // A match stores only the tag and drops the bytes; everything else is kept as
            // iccBased.
            if (checkIfArgbOrSrgb)
            {
                if(HeMe.ValueEqual(iccData, Properties.Resources.WPF_sRGB))
                {
                    colorSpace = eColorSpace.sRGB;
                    return;
                }
                if (HeMe.ValueEqual(iccData, Properties.Resources.WPF_aRGB))
                {
                    colorSpace = eColorSpace.AdobeRGB;
                    return;
                }
            }
            colorSpace = eColorSpace.iccBased;
            iccProfileData = iccData;
        }
        public ColorProfileLB(eColorSpace theColorSpace)
        {
            colorSpace = theColorSpace;
        }
        public byte[] GetByteArray()
        {
            switch (colorSpace)
            {
                case eColorSpace.sRGB:
                    return Properties.Resources.WPF_sRGB;
                case eColorSpace.AdobeRGB:
                    // Detection matched WPF_aRGB, but these bytes come from WPF_aRGB_inclDesc, so
                    // they can differ from the bytes passed in.
                    return Properties.Resources.WPF_aRGB_inclDesc;
                case eColorSpace.iccBased:
                    // This is null when the eColorSpace constructor was given iccBased, and
                    // GetDescription then throws from the MemoryStream constructor.
                    return iccProfileData;
                default:
                    return null;
            }
        }
        public string GetDescription()
        {
            return Icc.IccHelper.GetICCDesc(new MemoryStream(GetByteArray()));
        }

    }
}
