using System;
using System.Linq;
using System.IO;

using Foundation;

using WelviMex.Basic;
using WelviMex.Basic.Properties;

namespace WelviMex.Common
{
    public class CommonMethods
    {
        public enum ImageFileType { ImageNoRaw, ImageInclRaw, ImageRaw }

        /// <summary>
        /// Only string and int can be stored. Any other type, including null, throws. Bools are
        /// stored as 1/0 ints.
        /// </summary>
        static public void UserSettingsWrite (string key, object o)
        {
            if (o is string)
            {
                NSUserDefaults.StandardUserDefaults.SetString ((string)o, key);
            }
            else if (o is int)
            {
                NSUserDefaults.StandardUserDefaults.SetInt ((int)o, key);
            }
            else
            {
                throw new Exception (Resources.Error_Invalid_FormatUserSettings);
            }
        }
        static public object UserSettingsRead (string key, object defaultVal)
        {
            object val;
            NSObject obj = NSUserDefaults.StandardUserDefaults [key];
            // Stored numbers always come back as int. A missing key or any other stored type
            // returns defaultVal.
            if (obj is NSNumber)
            {
                val = (int) (NSNumber)obj;
            }
            else if (obj is NSString)
            {
                val = (string) (NSString)obj;
            }
            else
            {
                val = defaultVal;
            }
            return val;
        }

        /// <summary>
        /// Shared between colymp and lordazaPrinter process
        /// </summary>
        /// <param name="showPrintPreview">If set to <c>true</c> show print preview.</param>
        static public void UserSettingsSetShowPrintPreview (bool showPrintPreview)
        {
            // The key text must stay equal to GlobalCnsts.showPrintPreviewKey.
            UserSettingsWrite ("showPrintPreview", showPrintPreview ? 1 : 0);
        }
        static public bool UserSettingsGetShowPrintPreview ()
        {
            // An absent setting reads as null here and so defaults to showing the preview.
            int val = UserSettingsRead ("showPrintPreview", null) as int? ?? 1;
            return val != 0;
        }
        static public bool IsImageFile (string fileName, ImageFileType imgFileType)
        {
            // GetExtension keeps the dot, e.g. ".tif". Anything shorter than three characters,
            // including an empty extension or no file name at all, is rejected.
            string ext = Path.GetExtension (fileName)?.ToLower () ?? "";
            if (ext.Length < 3)
                return false;
            // This is a substring search in the dialog filter text, not a match against a list of
            // extensions.
            bool isPlainImg = GlobalCnsts.ImageFilterOpen.Contains (ext);
            bool isImg = GlobalCnsts.ImageFilterInclRaw.Contains (ext);
            switch (imgFileType)
            {
            case ImageFileType.ImageNoRaw:
                return isPlainImg;
            case ImageFileType.ImageInclRaw:
                return isImg;
            case ImageFileType.ImageRaw:
                // Raw means the extension is in the raw-inclusive filter but not in the plain
                // image filter.
                return isImg && !isPlainImg;
            }
            return false;
        }

        static public bool IsPcfFile (string fileName)
        {
            // Case-insensitive, because the extension is lowercased before comparing with ".pcf";
            // no file name is no pcf file.
            return Path.GetExtension (fileName)?.ToLower () == GlobalCnsts.PrinterConfigExt;
        }
    }
}
