/*
 * Builds activation requests and turns server replies into LicenseResponseCl results.
 * GetLicFromServersAsync tries the servers in turn, sending a PUT of the LicenseRequest to
 * api/license and splitting the total timeout evenly between servers. It stops at the first result
 * coded below eUndefHttpError and appends each skipped server's error to ErrorMsgs.
 * ConvertResponseFromJson handles offline replies through the same code mapping in
 * ConvertServerResponse. The static helpers share no state.
 */
using System;
using System.Threading.Tasks;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Formatting;

using Newtonsoft.Json;
using ActivationServer.DataTypes;

namespace WelviMex.Common
{
public class LicenseHttpClient
{
    /// <summary>
    /// ErrorMsgs only grows, so it accumulates across calls on the same instance.
    /// </summary>
    public string ErrorMsgs { get; private set; } = "";

    /// <summary>
    /// Serializes with default Json.NET settings, so the properties appear as HardwareID,
    /// SerialNumber and Product.
    /// </summary>
    public static string GenLicenseRequestJson (int nProduct, string sHwID, string sSerNo)
    {
        string jsonString = JsonConvert.SerializeObject (GenLicenseRequest (nProduct, sHwID, sSerNo));
        return jsonString;
    }
    static LicenseRequest GenLicenseRequest (int nProduct, string sHwID, string sSerNo)
    {
        var newLicenseRequest = new LicenseRequest() { Product = nProduct, HardwareID = sHwID, SerialNumber = sSerNo };
        return newLicenseRequest;
    }
    /// <summary>
    /// Copies the license text and maps each server code to the client code of the same name; an
    /// unknown code becomes eDummy. ErrorMsg stays null. A null serverResponse throws on its first
    /// use, and both callers catch that.
    /// </summary>
    static LicenseResponseCl ConvertServerResponse (ActivationServer.DataTypes.LicenseResponse serverResponse)
    {
        LicenseResponseCl clResponse = new LicenseResponseCl ();
        clResponse.License = serverResponse.License;
        switch (serverResponse.LicResult)
        {
        case ActivationServer.DataTypes.LicenseResponse.eLicResult.eDummy:
            clResponse.LicResult = LicenseResponseCl.eLicServerResponse.eDummy;
            break;
        case ActivationServer.DataTypes.LicenseResponse.eLicResult.eNewLic:
            clResponse.LicResult = LicenseResponseCl.eLicServerResponse.eNewLic;
            break;
        case ActivationServer.DataTypes.LicenseResponse.eLicResult.eRenewLic:
            clResponse.LicResult = LicenseResponseCl.eLicServerResponse.eRenewLic;
            break;
        case ActivationServer.DataTypes.LicenseResponse.eLicResult.eCodeInvalid:
            clResponse.LicResult = LicenseResponseCl.eLicServerResponse.eCodeInvalid;
            break;
        case ActivationServer.DataTypes.LicenseResponse.eLicResult.eCodeExhausted:
            clResponse.LicResult = LicenseResponseCl.eLicServerResponse.eCodeExhausted;
            break;
        case ActivationServer.DataTypes.LicenseResponse.eLicResult.eWrongProduct:
            clResponse.LicResult = LicenseResponseCl.eLicServerResponse.eWrongProduct;
            break;
        default:
            clResponse.LicResult = LicenseResponseCl.eLicServerResponse.eDummy;
            break;
        }
        return clResponse;
    }
    /// <summary>
    /// Any parse or mapping failure, including input that deserializes to null, becomes
    /// eInvalidResponseFile with the full exception text in ErrorMsg.
    /// </summary>
    public static LicenseResponseCl ConvertResponseFromJson (string jsonResponse)
    {
        LicenseResponseCl clResponse;
        try
        {
            ActivationServer.DataTypes.LicenseResponse serverResponse = JsonConvert.DeserializeObject<ActivationServer.DataTypes.LicenseResponse>(jsonResponse);
            clResponse = ConvertServerResponse (serverResponse);
        }
        catch (Exception e)
        {
            clResponse = new LicenseResponseCl ();
            clResponse.LicResult = LicenseResponseCl.eLicServerResponse.eInvalidResponseFile;
            clResponse.ErrorMsg = e.ToString ();
        }
        
        return clResponse;
    }

    /// <summary>
    /// timeOutSecAll is split with integer division. For example, 180 over the three built-in
    /// servers gives 60 seconds each, and 180 over 7 servers gives 25 each.
    /// </summary>
    public async Task<LicenseResponseCl> GetLicFromServersAsync (int product, string sHwID, string key, int timeOutSecAll = 180)
    {
        var requestBody = GenLicenseRequest (product, sHwID, key);
        LicenseResponseCl clResponse = null;
        try
        {
            string [] serverAdrs = {"https://register1.vendor.example", "https://register2.vendor.example", "https://register3.vendor.example"};
            // A user setting "activationServers" (base URLs, comma- or space-separated) replaces the list.
            string serverSetting = CommonMethods.UserSettingsRead ("activationServers", null) as string;
            // A missing or whitespace-only setting keeps the built-in list. A setting stored as a
            // number reads back as an int, which the as-cast turns into null.
            if (!string.IsNullOrWhiteSpace (serverSetting))
                serverAdrs = serverSetting.Split (new [] {',', ' '}, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < serverAdrs.Length; ++i)
            {
                // Each attempt uses a new HttpClient with its own share of the timeout.
                clResponse = await GetLicFromSingleServerAsync (serverAdrs [i], timeOutSecAll / serverAdrs.Length, requestBody);
                // Codes below eUndefHttpError end the loop, including HTTP status errors 6 to 8.
                // Only eUndefHttpError, eServerNotFound and eSSLError move on to the next server.
                // When all servers fail, the last server's result is returned.
                if ((int)clResponse.LicResult < (int)LicenseResponseCl.eLicServerResponse.eUndefHttpError)
                    break;   // no error, valid result
                ErrorMsgs = ErrorMsgs + serverAdrs [i] + ": " + clResponse.ErrorMsg+"\n";
            }
        }
        catch (Exception ex)
        {
            // This is reached only by failures outside the per-server request handling, such as an
            // invalid server address rejected by new Uri. clResponse then holds the last completed
            // attempt, or null.
            ErrorMsgs += ex.ToString ();
        }
        return clResponse;
    }

    private static async Task<LicenseResponseCl> GetLicFromSingleServerAsync (string url, int timeOutSec, ActivationServer.DataTypes.LicenseRequest request)
    {
        // Each server needs its own client, because BaseAddress and Timeout can be set only before
        // a client sends its first request.
        HttpClient client = new HttpClient ();
        PrepareClient (url, timeOutSec, client);

        LicenseResponseCl res = await PutLicAsync (client, request);
        return res;
    }
    static async Task<LicenseResponseCl> PutLicAsync (HttpClient client, ActivationServer.DataTypes.LicenseRequest licenseRequest)
    {
        LicenseResponseCl res = new LicenseResponseCl();
        try
        {
            // The relative "api/license" resolves against BaseAddress. A base address with a path
            // keeps that path only if it ends in a slash.
            HttpResponseMessage response = await client.PutAsJsonAsync ("api/license", licenseRequest);
            if (response.IsSuccessStatusCode)
            {
                // A body that cannot be read as a LicenseResponse lands in the general catch as
                // eUndefHttpError.
                var serverResponse = await response.Content.ReadAsAsync<ActivationServer.DataTypes.LicenseResponse>();
                res = ConvertServerResponse (serverResponse);
            }
            else
            {
                // Only statuses not listed below carry the reason phrase in ErrorMsg, so 404 and
                // 503 leave ErrorMsg null.
                switch (response.StatusCode)
                {
                case HttpStatusCode.NotFound:
                    res.LicResult = LicenseResponseCl.eLicServerResponse.eHttpStatusNotFoundOnServer;
                    break;
                case HttpStatusCode.ServiceUnavailable:
                    res.LicResult = LicenseResponseCl.eLicServerResponse.eHttpStatusCodeServiceUnavail;
                    break;
                default:
                    res.LicResult = LicenseResponseCl.eLicServerResponse.eHttpStatusCodeUndef;
                    res.ErrorMsg = response.ReasonPhrase;
                    break;
                }
            }
        }
        catch (HttpRequestException e)
        {
            // Any HResult other than the two listed becomes eUndefHttpError. All three resulting
            // codes make GetLicFromServersAsync try the next server.
            switch (e.HResult)
            {
            case unchecked((int)0x80004005):
                res.LicResult = LicenseResponseCl.eLicServerResponse.eServerNotFound;
                break;
            case unchecked((int)0x80131501):
                res.LicResult = LicenseResponseCl.eLicServerResponse.eSSLError;
                break;
            default:
                res.LicResult = LicenseResponseCl.eLicServerResponse.eUndefHttpError;
                break;
            }
            // The HResult is appended in hex; for example, an HResult of -1 prints as FFFFFFFF.
            res.ErrorMsg = e.Message + string.Format ("(HResult:{0:X})", e.HResult);
        }
        catch (Exception ex)
        {
            // A request timeout surfaces here as a cancellation exception, so it counts as
            // eUndefHttpError and the next server is tried.
            res.LicResult = LicenseResponseCl.eLicServerResponse.eUndefHttpError;
            res.ErrorMsg = ex.Message;
        }
        return res;
    }

    static void PrepareClient (string url, int timeOutSec, HttpClient client)
    {
        // The Accept header is cleared and then set to JSON only.
        client.BaseAddress = new Uri (url);
        client.Timeout = TimeSpan.FromSeconds (timeOutSec);
        client.DefaultRequestHeaders.Accept.Clear ();
        client.DefaultRequestHeaders.Accept.Add (new MediaTypeWithQualityHeaderValue ("application/json"));
    }
}
}
