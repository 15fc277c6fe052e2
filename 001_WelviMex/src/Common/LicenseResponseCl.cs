/*
 * Client-side activation result: codes 0 to 5 mirror the server codes, 6 to 11 mark HTTP and
 * transport failures, 12 an unreadable reply and 13 a license that failed its check. Only new or
 * renewed licenses count as success.
 */
namespace WelviMex.Common
{
public class LicenseResponseCl
{
    public enum eLicServerResponse
    {
        eDummy = 0,
        eNewLic = 1,
        eRenewLic = 2,
        eCodeInvalid = 3,
        eCodeExhausted = 4,
        eWrongProduct = 5,
        eHttpStatusNotFoundOnServer = 6,
        eHttpStatusCodeServiceUnavail = 7,
        eHttpStatusCodeUndef = 8,
        eUndefHttpError = 9,
        eServerNotFound = 10,
        eSSLError = 11,
        eInvalidResponseFile = 12,
        eInvalidLicense = 13,
        eExceptionInClient = 14,
    }
    public eLicServerResponse LicResult { get; set; }
    public string License { get; set; }

    public string ErrorMsg { get; set; }

    public bool IsResultSuccess => LicResult == eLicServerResponse.eNewLic || LicResult == eLicServerResponse.eRenewLic;
}
}
