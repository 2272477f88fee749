using System;
using System.Collections.Generic;
using System.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;

namespace iTextSharpUtils.LorririaCustom
{
    //Assinatura CMS destacada de um field de assinatura do PDF, verificada com o BouncyCastle.
    public class CustomPdfPKCS7
    {
        private readonly ContentInfo contents;
        private readonly SignerInformation signer;
        private readonly IDigest messageDigest;

        //Lê a assinatura até o fim do seu objeto ASN.1 (o resto do /Contents é preenchimento com zeros).
        //Um algoritmo de resumo desconhecido lança SecurityUtilityException ("not recognised").
        public CustomPdfPKCS7(byte[] contents)
        {
            this.contents = ContentInfo.GetInstance(new Asn1InputStream(contents).ReadObject());
            signer = new CmsSignedData(this.contents).GetSignerInfos().GetSigners().First();
            messageDigest = DigestUtilities.GetDigest(signer.DigestAlgorithmID.Algorithm);
        }

        public void Update(byte[] buf, int off, int len)
        {
            messageDigest.BlockUpdate(buf, off, len);
        }

        //Confere o resumo das faixas assinadas e a assinatura do signatário com o seu certificado.
        public bool Verify()
        {
            Dictionary<String, byte[]> hashes = new Dictionary<String, byte[]> { { signer.DigestAlgorithmID.Algorithm.Id, DigestUtilities.DoFinal(messageDigest) } };
            CmsSignedData cms = new CmsSignedData(hashes, contents);
            SignerInformation signerInfo = cms.GetSignerInfos().GetFirstSigner(signer.SignerID);
            Org.BouncyCastle.X509.X509Certificate cert = cms.GetCertificates().EnumerateMatches(signer.SignerID).FirstOrDefault();
            try
            {
                return cert != null && signerInfo.Verify(cert);
            }
            catch (CmsException)
            {
                return false;
            }
        }
    }
}
