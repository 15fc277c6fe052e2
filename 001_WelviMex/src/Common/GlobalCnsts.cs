/*
 * Central constants for product names, setting keys, file paths, list limits, the dcraw command
 * line and file dialog filters. Filters pair a localized label with a pattern list as
 * "label|patterns", and several filters are joined with "|" into longer filters. The filter
 * strings also serve as extension lists, because CommonMethods.IsImageFile checks extensions
 * against them.
 */
using System.IO;
using System.Windows;
using Microsoft.Win32;

using WelviMex.Basic;
using WelviMex.Basic.Properties;

namespace WelviMex.Common
{
public class GlobalCnsts
{
    /// <summary>
    /// The indented names are setting keys. LiPo passes serialNumberKey, activationDateKey and
    /// offlineActReqDoneKey to CommonMethods.UserSettingsRead and UserSettingsWrite.
    /// showPrintPreviewKey equals the literal key CommonMethods uses for the print preview setting,
    /// so renaming either one orphans stored values.
    /// </summary>
    public const string 
        CompanyName = "welviMex",
        SolutionName = "colymp",
        ProfName = "colymp",
        ProfNameExe = "lordazaProfiler.exe",
        PrinterName = "lordazaPrinterXPS",
        PrinterNameOld = "lordazaPrinter",
        SupportEmailAddress = "support@vendor.example",
        RegisterEmailAddress = "register2@vendor.example",
        WelviMexFax = "+00 0000 00000001",
        WelviMexTelephone = "+00 0000 00000000",
        ColympURL = "https://www.vendor.example",
        DocSubfolder = "Documentation",
        PrinterConfigExt = ".pcf",

        ColympRegBaseKey = @"Software\welviMex\colymp",
            ColympDocPathKey = "colympDocPath",
            ColympIccPathKey = "colympIccPath",
            ColympImgPathKey = "colympImgPath",
            ColympTempPathKey = "TempDir",
            ColympAppDataKey = "AppDataPath",
            showPrintPreviewKey = "showPrintPreview",
            languageSettingKey = "languageSetting",
            languageManualKey = "languageManual",
            activationDateKey = "dateOfActivation",
            serialNumberKey = "serialNumber",
            offlineActReqDoneKey = "offlineActReqDone",
            languageDocKey = "languageSettingDoc",
            ColympTempFolder = "colympTemp",
            docDir = "AdditionalFiles",
            NameManualDE = "ManualMac_de.pdf",
            NameManualEN = "ManualMac_en.pdf",
            NameManualFR = "ManualMac_fr.pdf";

    /// <summary>
    /// LiPo both loads the activation license from ColympProtFilePathLB and saves it there, so that
    /// path must stay the same between versions. The other three are relative paths built with the
    /// platform's separator.
    /// </summary>
    public static readonly string 
        ColympProtFilePathLB = "/Users/Shared/.welviMex/.colymp/.colymp_35.lic",
        ColympProfileCacheDir = Path.Combine (CompanyName, SolutionName, "ProfileCache"),
        ColympMruFilePath = Path.Combine (CompanyName, SolutionName, "mrulist.xml"),
        IccSubDirMac = Path.Combine ("Library", "ColorSync", "Profiles");
    public enum enmPlatform { eWin, eMac }
    /// <summary>
    /// Because platform is const, comparisons against it are fixed when the code is compiled.
    /// </summary>
    public const enmPlatform platform = enmPlatform.eMac;
    /// <summary>
    /// licenseProductID is sent as Product in both activation paths of LiPo, the online request and
    /// the offline request JSON.
    /// </summary>
    public const int 
        licenseProductID = 2,
        EdlMaxMruItems = 40, 
        EdlMaxMruItemsDef = 25, 
        EdlMaxMruInMenu = 15;
    /// <summary>
    /// In dcrawOptionsFormat, {0} takes the input file name inside escaped quotes, so a path with
    /// spaces stays a single argument.
    /// </summary>
    public const string 
        dcrawName = "dcraw_emu",
        printTestImage = "AdditionalFiles/ColympPrintTest.jpg",
        dcrawOptionsFormat = "-c 0 -Z - -T -t 0 -w -W -h -o 3 -g 2.2 0 \"{0}\"";
    /// <summary>
    /// Labels come from localized resources, so the text changes with the UI language while the
    /// patterns after the bar stay fixed.
    /// </summary>
    static public string PrinterConfigFilter => Resources.Filter_CalibrationFiles + " (*.pcf)|*.pcf";
    static public string IccFilter => Resources.Filter_ICCFiles + " (*.icc)|*.icc";
    static public string FilterTiff => Resources.Filter_SaveImgTiff + "|*.tif;*.tiff";
    static public string FilterJpeg => Resources.Filter_SaveImgJpeg + "|*.jpg;*.jpeg";
    static public string FilterAllImg => Resources.Filter_SaveImgAll 
        + "|*.tif;*.tiff;*.png;*.gif;*.jpeg;*.jpg;*.bmp ";
    /// <summary>
    /// ImageFilterSave joins three label and pattern pairs: TIFF, JPEG, then all images, in that
    /// order.
    /// </summary>
    static public string ImageFilterSave => FilterTiff + "|" + FilterJpeg  + "|" + FilterAllImg;
    /// <summary>
    /// IsImageFile runs a substring Contains on ImageFilterOpen, so adding or removing a pattern
    /// here changes which files count as plain images. For example, ".tif" and ".tiff" both match.
    /// </summary>
    static public string ImageFilterOpen => FilterAllImg;
    static public string FilterAllImgIncRaw => Resources.Filter_RawImgAll 
        + "|*.tif;*.tiff;*.png;*.gif;*.jpeg;*.jpg;*.bmp;*.3fr;*.arw;*.bay;*.bmq;*.cine;*.cr2;*.cr3;*.crw;*.cs1;*.dc2;*.dcr;*.dng;*.erf;*.fff;*.hdr;*.ia;*.iiq;*.k25;*.kc2;*.kdc;*.mdc;*.mef;*.mos;*.mrw;*.nef;*.nrw;*.orf;*.pef;*.pxn;*.qtk;*.raf;*.raw;*.rdc;*.rw2;*.sr2;*.srf;*.sti;*.x3f";
    static public string FilterAllRaw => Resources.Filter_RawImgAllRaw
        + "|*.3fr;*.arw;*.bay;*.bmq;*.cine;*.cr2;*.cr3;*.crw;*.cs1;*.dc2;*.dcr;*.dng;*.erf;*.fff;*.hdr;*.ia;*.iiq;*.k25;*.kc2;*.kdc;*.mdc;*.mef;*.mos;*.mrw;*.nef;*.nrw;*.orf;*.pef;*.pxn;*.qtk;*.raf;*.raw;*.rdc;*.rw2;*.sr2;*.srf;*.sti;*.x3f";
    static public string FilterImgNonRaw => Resources.Filter_RawImgAllNonRaw 
        + "|*.tif;*.tiff;*.png;*.gif;*.jpeg;*.jpg;*.bmp";
    static public string FilterAll => Resources.Filter_RawImgAllFiles
        + "|*.*";
    /// <summary>
    /// Raw extensions appear here but not in ImageFilterOpen, and IsImageFile's ImageRaw case
    /// relies on that split. For example, ".nef" gives isImg true and isPlainImg false, so it
    /// counts as raw.
    /// </summary>
    static public string ImageFilterInclRaw => FilterAllImgIncRaw + "|" + FilterAllRaw + "|" + FilterImgNonRaw + "|" + FilterAll;
}
}
