/*
 * Activation server reply: a result code and the license text, which LicenseHttpClient maps onto
 * LicenseResponseCl codes.
 */
namespace ActivationServer.DataTypes
{
    public class LicenseResponse
    {
        public enum eLicResult
        {
            eDummy = 0,
            eNewLic = 1,
            eRenewLic = 2,
            eCodeInvalid = 3,
            eCodeExhausted = 4,
            eWrongProduct = 5,
        };

        public eLicResult LicResult { get; set; }
        public string License { get; set; }
    }
}
