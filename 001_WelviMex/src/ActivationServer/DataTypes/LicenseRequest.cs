/*
 * Activation request body: product number, hardware identifier and serial number.
 */
namespace ActivationServer.DataTypes
{
    public class LicenseRequest
    {
        public string HardwareID { get; set; }
        public string SerialNumber { get; set; }
        public int Product { get; set; }
    }
}
