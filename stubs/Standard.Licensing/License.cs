// Stand-in for the Standard.Licensing package (not served here): License with Load, Save,
// ToString, VerifySignature and the AdditionalAttributes / ProductFeatures lookups the program
// calls. The licence is XML (<License> with <LicenseAttributes>/<Attribute name="..">,
// <ProductFeatures>/<Feature name=".."> and <Signature>, base64). VerifySignature is a real
// ECDSA/SHA-256 check of the licence XML without its Signature element; any failure is false.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace Standard.Licensing
{
    public class License
    {
        readonly XElement xmlData;

        License(XElement xmlData) { this.xmlData = xmlData; }

        public static License Load(string xmlString) => new License(XElement.Parse(xmlString, LoadOptions.None));
        public static License Load(TextReader reader) => new License(XElement.Load(reader, LoadOptions.None));

        public void Save(TextWriter writer) => xmlData.Save(writer);
        public override string ToString() => xmlData.ToString();

        public LicenseAttributes AdditionalAttributes => new LicenseAttributes(xmlData.Element("LicenseAttributes"), "Attribute");
        public LicenseAttributes ProductFeatures => new LicenseAttributes(xmlData.Element("ProductFeatures"), "Feature");

        public bool VerifySignature(string publicKey)
        {
            try
            {
                byte[] signature = Convert.FromBase64String(xmlData.Element("Signature").Value);
                var signed = new XElement(xmlData);
                signed.Element("Signature").Remove();
                byte[] data = Encoding.UTF8.GetBytes(signed.ToString(SaveOptions.DisableFormatting));
                using (var ecdsa = ECDsa.Create())
                {
                    ecdsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(publicKey), out _);
                    return ecdsa.VerifyData(data, signature, HashAlgorithmName.SHA256, DSASignatureFormat.Rfc3279DerSequence);
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public class LicenseAttributes
    {
        readonly XElement container;
        readonly string childName;

        internal LicenseAttributes(XElement container, string childName)
        {
            this.container = container;
            this.childName = childName;
        }

        // The value of the child with that name attribute, or null.
        public string Get(string key) =>
            container?.Elements(childName).FirstOrDefault(e => (string)e.Attribute("name") == key)?.Value;
    }
}
