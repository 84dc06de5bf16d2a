// Stand-in for the vendor's licence library (LorlevoServerUtilities, Lorlevo.Helper), written for CalviRa
// from its callers; not the vendor's code. A licence is a block after the image data of the product's logo:
// a marker, then the licence fields encrypted (AES) with the code given to SetCode.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Lorlevo.Helper
{
    public class Crypto
    {
        /// <summary>
        /// The same text gives the same result
        /// </summary>
        public string EncryptedString(string sText)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(sText)));
            }
        }
    }
}

namespace LorlevoServerUtilities
{
    public enum LorlevoLicType { WLM, DevelopersLicense, Trial, Commercial, Evaluation }

    public enum LorlevoSupportType { NONE, STANDARD }

    public class ProductInfo
    {
        public string Info = "";
        public string ProductID = "";
        public LorlevoLicType LicenseType = LorlevoLicType.Trial;
        public DateTime TrialExpirationDate = DateTime.Today;
        public string VersionID = "";
        public LorlevoSupportType SupportAgreement = LorlevoSupportType.NONE;
        public DateTime SupportExpirationDate = DateTime.MinValue;

        public bool TrialExpired
        {
            get { return TrialExpirationDate < DateTime.Today; }
        }
    }

    public class LorlevoUtilities
    {
        private const string sMarker = "LORLEVO-LICENSE:";
        private const int iTrialDays = 30;
        private static readonly Encoding Latin1 = Encoding.GetEncoding("iso-8859-1");
        private byte[] bKey = new byte[32];

        public void SetCode(string sCode)
        {
            using (SHA256 sha = SHA256.Create())
            {
                bKey = sha.ComputeHash(Encoding.UTF8.GetBytes(sCode));
            }
        }

        /// <summary>
        /// Write the licence after the image data of sFile, in place of an earlier licence block
        /// </summary>
        /// <returns>false when the file can't be read or written</returns>
        public bool Write(string sFile, ProductInfo prod)
        {
            DateTime dtExpiry = prod.LicenseType == LorlevoLicType.Trial ?
                prod.TrialExpirationDate.AddDays(iTrialDays) : prod.TrialExpirationDate;
            string sFields = String.Join("\n", prod.ProductID, prod.LicenseType, dtExpiry.Ticks, prod.VersionID,
                prod.SupportAgreement, prod.SupportExpirationDate.Ticks);
            try
            {
                string sImage = Latin1.GetString(File.ReadAllBytes(sFile));
                int iBlock = sImage.LastIndexOf(sMarker, StringComparison.Ordinal);
                if (iBlock >= 0) sImage = sImage.Substring(0, iBlock);
                using (Aes aes = Aes.Create())
                {
                    aes.Key = bKey;
                    byte[] bData = Encoding.UTF8.GetBytes(sFields);
                    byte[] bCipher = aes.CreateEncryptor().TransformFinalBlock(bData, 0, bData.Length);
                    File.WriteAllBytes(sFile, Latin1.GetBytes(sImage + sMarker + Convert.ToBase64String(aes.IV) +
                        ":" + Convert.ToBase64String(bCipher)));
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Fill prod from the licence block of sFile; a file without one leaves prod as it is
        /// </summary>
        /// <param name="bThrowErrors">throw when the file can't be read or the block doesn't decrypt with the code</param>
        public void Read(string sFile, ProductInfo prod, bool bThrowErrors)
        {
            try
            {
                string sImage = Latin1.GetString(File.ReadAllBytes(sFile));
                int iBlock = sImage.LastIndexOf(sMarker, StringComparison.Ordinal);
                if (iBlock < 0) return;
                string[] arrBlock = sImage.Substring(iBlock + sMarker.Length).Split(':');
                string[] arrFields;
                using (Aes aes = Aes.Create())
                {
                    aes.Key = bKey;
                    aes.IV = Convert.FromBase64String(arrBlock[0]);
                    byte[] bCipher = Convert.FromBase64String(arrBlock[1]);
                    arrFields = Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(bCipher, 0, bCipher.Length)).Split('\n');
                }
                prod.ProductID = arrFields[0];
                prod.LicenseType = (LorlevoLicType)Enum.Parse(typeof(LorlevoLicType), arrFields[1]);
                prod.TrialExpirationDate = new DateTime(Int64.Parse(arrFields[2]));
                prod.VersionID = arrFields[3];
                prod.SupportAgreement = (LorlevoSupportType)Enum.Parse(typeof(LorlevoSupportType), arrFields[4]);
                prod.SupportExpirationDate = new DateTime(Int64.Parse(arrFields[5]));
            }
            catch
            {
                if (bThrowErrors) throw;
            }
        }
    }
}
