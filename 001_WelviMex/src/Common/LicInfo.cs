/*
 * Serializable snapshot of the license type, the license text from License.ToString, the
 * activation time and the features JSON, taken at construction. A null license throws in the
 * constructor.
 */
using System;
using WelviMex.ZenmeLia.Codebook.Application;
using Standard.Licensing;

namespace WelviMex.Common
{
[Serializable]
public class LicInfo
{
    public enum enmLicType { Undef, Demo, Activated }
    enmLicType licType;
    string lic;
    string activationTime;
    string featuresJson;

    public LicInfo (enmLicType licType, License lic, string activationTime, string featuresJson)
    {
        this.licType = licType;
        this.lic = lic.ToString ();
        this.activationTime = activationTime;
        this.featuresJson = featuresJson;
    }
}
}
