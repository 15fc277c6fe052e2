/*
 * Manages the activation license. Init2 loads a stored license file and CheckLicense validates it.
 * ActivateOnlineAsync and ProcessOfflineResponse get a license from the servers or from an offline
 * reply, save it and recheck it. GenerateOfflineRequest builds the matching request JSON.
 * CheckLicense resets IsDV to true and clears it only when the signature verifies and the
 * license's hardware attribute equals GetIdentifier. PartOfTrafo records how far that check got.
 * Activation time, serial number and the offline-request flag are kept in user settings.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Security.Cryptography;
using System.Runtime.InteropServices;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Foundation;
using CoreFoundation;

using Standard.Licensing ;

using WelviMex.Basic;
using WelviMex.Basic.Properties;
using WelviMex.Common;
using ActivationServer.DataTypes;

namespace WelviMex.Common
{
public class LiPo
{
    public string LicProtSerialNumberFromRegistry 
    {
        get => ""; 
    }

    /// <summary>
    /// IsDV starts true, so before Init2 or an activation ActivationTime reports the not-yet text.
    /// </summary>
    public  bool IsDV { get; private set; } = true;
    string FeaturesJson { get; set; } = "";
    /// <summary>
    /// Languages holds the raw "Lang" value from the features JSON, split on commas by
    /// IsLanguageAllowed. It is assigned only after the signature and hardware checks pass.
    /// </summary>
    string Languages { get; set; } = "";

    /// <summary>
    /// CheckLicense requires License to be set. Both callers assign it first, and Init2 returns
    /// before this call when no file was loaded.
    /// </summary>
    void CheckLicense ()
    {
        // Resetting first means a failed check leaves the license treated as not activated, even
        // if an earlier check passed.
        IsDV = true;
        PartOfTrafo = 10;
        // The signature is verified against the embedded public key. On failure PartOfTrafo stays
        // at 10 and the remaining fields keep their earlier values.
        bool check = License.VerifySignature ("MFkwEwPBGyRLxd0RJWPMBvNAbj1VXWoDNvXZlqcdRVKgnE6v3X6HU7Abs1qw6A4MGuKqrpLnOM1lan2ZY+im2JE9t66lCnR39C5MLfTz0pbKQjgMmV7qAgywLO==");
        if (!check)
            return;
        PartOfTrafo = 20;
        // The license carries the hardware identifier it was issued for, and it must equal this
        // machine's value. A license issued for another machine stops here with PartOfTrafo at 20.
        string identifier = License.AdditionalAttributes.Get ("HwIDAttrib");
        if (GetIdentifier () != identifier)
            return;

        FeaturesJson = License.ProductFeatures.Get ("FeaturesJson");
        try
        {
            // A null FeaturesJson becomes an empty string, which fails to parse. A missing Lang
            // token returns null, which throws on ToString. Both cases leave Languages empty
            // instead of failing the check.
            JObject json = JObject.Parse (FeaturesJson ?? "");
            Languages = json.SelectToken ("Lang").ToString ();
        }
        catch (Exception)
        {
            Languages = "";
        }

        PartOfTrafo = 100;
        IsDV = false;
        // IsDV is false at this point, so the Activated type is always chosen here.
        EdlDocument.CurrentLicInfo = new LicInfo (IsDV ? LicInfo.enmLicType.Demo : LicInfo.enmLicType.Activated, License, ActivationTime,
            FeaturesJson);
    }
    /// <summary>
    /// Init2 loads the license file and checks it. A missing file leaves PartOfTrafo at 0 with the
    /// earlier state unchanged. A read or parse error goes to HeMe.ExceptionMessageBox and also
    /// returns before the check.
    /// </summary>
    public void Init2()
    {
        string licenseFile = GlobalCnsts.ColympProtFilePathLB;
        PartOfTrafo = 0;
        try
        {
            if (!File.Exists (licenseFile))
            {
                return;
            }
            using (var sr = File.OpenText (licenseFile))
            {
                License = Standard.Licensing.License.Load (sr);
            }
        }
        catch (Exception ex)
        {
            HeMe.ExceptionMessageBox (ex);
            return;
        }
        CheckLicense ();
    }
    public string SerialNumberFromRegistry  
    {
        get
        {
            // A missing setting yields the empty-string default. A value stored as a number is
            // read back as an int, and the as-cast turns it into null.
            object val = CommonMethods.UserSettingsRead (GlobalCnsts.serialNumberKey, "");
            return val as string;
        }
        set => CommonMethods.UserSettingsWrite (GlobalCnsts.serialNumberKey, value);
    }

    public Standard.Licensing.License License { get; private set; }

    public string ActivationTime 
    { 
        get
        {
            if (IsDV)
                return Resources.Activation_notYet;
            // This returns an empty string when no activation date has been stored.
            return CommonMethods.UserSettingsRead (GlobalCnsts.activationDateKey, "") as string; 
        }
        private set => CommonMethods.UserSettingsWrite (GlobalCnsts.activationDateKey, value);
    }

    /// <summary>
    /// The flag is stored as an int; a missing setting, or one stored as a string, reads as 0.
    /// </summary>
    public int OfflineActivationRequestDone
    { 
        get => CommonMethods.UserSettingsRead (GlobalCnsts.offlineActReqDoneKey, 0) as int? ?? 0; 
        set => CommonMethods.UserSettingsWrite (GlobalCnsts.offlineActReqDoneKey, value); 
    }

    public string ErrorMessages  { get; private set; }
    
    /// <summary>
    /// GetIdentifier reads the platform serial number from the IOKit registry and hashes its UTF-8
    /// bytes with SHA-256. The 32 bytes become 64 hex characters without dashes, which are passed
    /// to HeMe.Left with 8. If the device or property is unavailable, the fixed fallback string is
    /// hashed instead, so every such machine gets the same identifier.
    /// </summary>
    static string GetIdentifier ()
    {
        const string platformExpertDevice = "IOPlatformExpertDevice";

        var device = IOServiceGetMatchingService (0, IOServiceMatching (platformExpertDevice));
        var uuid = "42";

        if (device != 0)
        {
            var key = new NSString ("IOPlatformSerialNumber");
            var serialNumber = IORegistryEntryCreateCFProperty (device, key.Handle, IntPtr.Zero, 0);
            if (serialNumber != IntPtr.Zero)
                uuid = CFString.FromHandle (serialNumber);

            // This releases the service object returned by IOServiceGetMatchingService.
            IOObjectRelease (device);
        }

        using (var sha = SHA256.Create ())
        {
            return HeMe.Left (System.BitConverter.ToString (sha.ComputeHash (Encoding.UTF8.GetBytes (uuid))).Replace ("-", string.Empty), 8);
        }
    }
    /// <summary>
    /// Sends this machine's identifier and the serial number to the servers. A new or renewed
    /// license is saved and rechecked. For any other result, ErrorMessages receives the per-server
    /// errors the client collected.
    /// </summary>
    public async Task<LicenseResponseCl> ActivateOnlineAsync (string serialNumber)
    {
        LicenseHttpClient activationClient = new LicenseHttpClient ();
        string identifier = GetIdentifier ();
        LicenseResponseCl res = await activationClient.GetLicFromServersAsync (GlobalCnsts.licenseProductID, identifier, serialNumber);
        if (res.IsResultSuccess)
        {
            SaveAndCheckLicense (res);
            ErrorMessages = "";
        }
        else
        {
            ErrorMessages = activationClient.ErrorMsgs;
        }
        return res;
    }

    /// <summary>
    /// Stores the activation time, parses the license text, writes it to the license file and then
    /// runs CheckLicense. A failed write is reported, but the license in memory is still checked. A
    /// license that fails the check turns res into eInvalidLicense, so callers see the failure
    /// through their result.
    /// </summary>
    void SaveAndCheckLicense (LicenseResponseCl res)
    {
        IsDV = false;
        // The current local time is stored as text, even when the later check fails.
        ActivationTime = DateTime.Now.ToString ();
        License = Standard.Licensing.License.Load (res.License);

        string licenseFile = GlobalCnsts.ColympProtFilePathLB;
        // File.CreateText fails when the folder is missing, so this call must come first.
        HeMe.EnsureFolderInFileNamePath (licenseFile);
        try
        {
            using (var sw = File.CreateText (licenseFile))
            {
                License.Save (sw);
            }
        }
        catch (Exception ex)
        {
            HeMe.ExceptionMessageBox (ex);
        }

        CheckLicense ();
        if (IsDV)
        {
            res.LicResult = LicenseResponseCl.eLicServerResponse.eInvalidLicense;
        }
    }

    /// <summary>
    /// Produces the same LicenseRequest JSON that the online path sends with PUT.
    /// ProcessOfflineResponse accepts the matching LicenseResponse JSON.
    /// </summary>
    public string GenerateOfflineRequest (string serialNumber)
    {
        string identifier = GetIdentifier ();
        string requestJson = LicenseHttpClient.GenLicenseRequestJson (GlobalCnsts.licenseProductID, identifier, serialNumber);
        return requestJson;
    }
    /// <summary>
    /// A malformed reply becomes eInvalidResponseFile, and the exception text goes to
    /// ErrorMessages. A well-formed reply that is neither new nor renewed sets ErrorMessages to
    /// null, because ConvertServerResponse sets no ErrorMsg.
    /// </summary>
    public LicenseResponseCl ProcessOfflineResponse (string responseJson)
    {
        LicenseResponseCl res = LicenseHttpClient.ConvertResponseFromJson (responseJson);
        if (res.IsResultSuccess)
        {
            SaveAndCheckLicense (res);   
        }
        else
        {
            ErrorMessages = res.ErrorMsg;
        }
        return res;
    }


#region BetaTestCode
    public static DateTime? BetaTestPeriod = null;
    public static bool IsBetaTestVersion => BetaTestPeriod != null;
    /// <summary>
    /// With no period set, MinValue is compared, so IsBetaTestExpired is true whenever
    /// BetaTestPeriod is null.
    /// </summary>
    public static bool IsBetaTestExpired => (BetaTestPeriod ?? DateTime.MinValue) < DateTime.Now;
#endregion BetaTestCode


    /// <summary>
    /// These are the IOKit entry points that GetIdentifier uses. They are bound by an absolute
    /// framework path, so they resolve only on macOS.
    /// </summary>
    [DllImport ("/System/Library/Frameworks/IOKit.framework/IOKit")]
    extern static uint IOServiceGetMatchingService (uint masterPort, IntPtr matching);

    [DllImport ("/System/Library/Frameworks/IOKit.framework/IOKit")]
    extern static IntPtr IOServiceMatching (string s);

    [DllImport ("/System/Library/Frameworks/IOKit.framework/IOKit")]
    extern static IntPtr IORegistryEntryCreateCFProperty (uint entry, IntPtr key, IntPtr allocator, uint options);

    [DllImport ("/System/Library/Frameworks/IOKit.framework/IOKit")]
    extern static int IOObjectRelease (uint o);

    /// <summary>
    /// Progress marker written by Init2 and CheckLicense: 0 before loading, 10 before the signature
    /// check, 20 after it passes and 100 after the hardware match.
    /// </summary>
    public double PartOfTrafo { get; set; }

    /// <summary>
    /// The match is exact and case-sensitive against the comma-separated list, or against an "all"
    /// entry. Entries are not trimmed, so "de, fr" allows "de" and " fr" but not "fr". An empty
    /// Languages splits into one empty entry, which allows only an empty lang.
    /// </summary>
    public bool IsLanguageAllowed (string lang)
    {
        string [] allowedLanguages = Languages.Split (',');
        if (allowedLanguages.Contains (lang) || allowedLanguages.Contains ("all"))
        {
            return true;
        }
        return false;
    }
}
}
