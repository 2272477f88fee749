/*
 * Builds detached CMS or CAdES signatures of PDF byte ranges with BouncyCastle, while the RSA
 * signing itself runs through the certificate's .NET private key via
 * X509Certificate2SignatureFactory. getSreamEncodingSign reads the whole stream, adds a
 * signing-certificate-v2 attribute only for CAdES, and embeds the signer certificate and any given
 * CRLs. When asked, it then hands the result to adicionaCarimboDeTempo, which tries each TSA URL
 * in turn and attaches the first valid token. encontraPosicao separately chooses where a signature
 * field goes.
 */
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Ess;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.Utilities.Collections;
using Org.BouncyCastle.X509;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.security;
using CmsAttribute = Org.BouncyCastle.Asn1.Cms.Attribute;
using CmsAttributeTable = Org.BouncyCastle.Asn1.Cms.AttributeTable;

namespace GalriRix
{
    public partial class DotNetFuncs
    {
        //Retorna a página e a posição (left, bottom, right, top) do field indicado (nome sem distinção de caixa)
        //ou, se não existir, a posição dada por strPos; sem nome de field, obtém um nome ainda não usado.
        static public float[] encontraPosicao(PdfStamper stp, String strPos, ref String fieldName)
        {
            // fieldName is passed by ref, so a generated name reaches the caller and is the one
            // later used for the field.
            if (String.IsNullOrEmpty(fieldName))
                fieldName = GetSignFieldName(stp);
            else
            {
                // The lookup also takes the name by ref, so the name the caller gets back comes
                // from it when a field is found.
                float[] fieldPos = getPositionByFieldPosiName(stp.Reader, ref fieldName);
                if (fieldPos != null)
                    return fieldPos;
            }
            // The test ignores case, so "Page=2,..." and "page=2,..." both go to convertePosicao.
            // strPos must not be null once no field is found, since ToLower would throw.
            if (strPos.ToLower().Contains("page="))
                return convertePosicao(stp, strPos);
            return pesquisaPosicao(stp, strPos, 0, 0, 0, 0, false, false);
        }

        //Gera a assinatura CMS destacada (SHA-256) do conteúdo, com o carimbo de tempo da primeira TSA que responder.
        static public byte[] getSreamEncodingSign(Stream data, X509Certificate2 cert, Boolean withTimeStamp, String[] tsaUrls, Int32 tsaTimeOut, CryptoStandard sigtype, ICollection<byte[]> crlBytes)
        {
            MemoryStream conteudo = new MemoryStream();
            byte[] buf = new byte[8192];
            int n;
            // Read returning 0 marks the end; the bytes are gathered because
            // CmsProcessableByteArray needs them all at once.
            while ((n = data.Read(buf, 0, buf.Length)) > 0)
                conteudo.Write(buf, 0, n);

            Org.BouncyCastle.X509.X509Certificate bcCert = new X509CertificateParser().ReadCertificate(cert.RawData);
            Asn1EncodableVector atributos = new Asn1EncodableVector();
            // For CMS the table stays empty, and BouncyCastle's default generator still adds
            // content type, signing time and message digest. CAdES adds the SHA-256 hash of the
            // certificate's DER bytes.
            if (sigtype == CryptoStandard.CADES)
                atributos.Add(new CmsAttribute(PkcsObjectIdentifiers.IdAASigningCertificateV2,
                    new DerSet(new SigningCertificateV2(new EssCertIDv2(DigestUtilities.CalculateDigest("SHA-256", cert.RawData))))));

            CmsSignedDataGenerator gen = new CmsSignedDataGenerator();
            gen.AddSignerInfoGenerator(new SignerInfoGeneratorBuilder()
                .WithSignedAttributeGenerator(new DefaultSignedAttributeTableGenerator(new CmsAttributeTable(atributos)))
                .Build(new X509Certificate2SignatureFactory(cert.GetRSAPrivateKey()), bcCert));
            // Only the signer's own certificate is embedded, not its chain.
            gen.AddCertificates(CollectionUtilities.CreateStore(new List<Org.BouncyCastle.X509.X509Certificate> { bcCert }));
            if (crlBytes != null)
                gen.AddCrls(CollectionUtilities.CreateStore(crlBytes.Select(crl => new X509CrlParser().ReadCrl(crl)).ToList()));
            // false leaves the content out (detached), since the PDF itself holds the bytes that
            // were signed.
            CmsSignedData assinatura = gen.Generate(new CmsProcessableByteArray(conteudo.ToArray()), false);
            if (withTimeStamp)
                assinatura = adicionaCarimboDeTempo(assinatura, tsaUrls, tsaTimeOut);
            return assinatura.GetEncoded();
        }

        //Pede à TSA um carimbo de tempo da assinatura e o anexa como atributo não assinado; tsaTimeOut em milissegundos.
        static private CmsSignedData adicionaCarimboDeTempo(CmsSignedData assinatura, String[] tsaUrls, Int32 tsaTimeOut)
        {
            // The generator has one signer, so the first is the only one to time-stamp.
            SignerInformation signer = assinatura.GetSignerInfos().GetSigners().First();
            TimeStampRequestGenerator reqGen = new TimeStampRequestGenerator();
            reqGen.SetCertReq(true);
            // The imprint is the SHA-256 of the signature value, not of the document. The random
            // 64-bit nonce lets Validate check that the reply answers this very request.
            TimeStampRequest req = reqGen.Generate(TspAlgorithms.Sha256, DigestUtilities.CalculateDigest("SHA-256", signer.GetSignature()), new BigInteger(64, new SecureRandom()));
            Exception falha = null;
            using (HttpClient http = new HttpClient())
            {
                // Zero or less keeps HttpClient's default timeout. For example, 5000 gives 5
                // seconds for each URL tried.
                if (tsaTimeOut > 0)
                    http.Timeout = TimeSpan.FromMilliseconds(tsaTimeOut);
                // A null or empty list skips the loop and ends in the IOException below with no
                // inner exception.
                foreach (String url in tsaUrls ?? new String[0])
                {
                    try
                    {
                        ByteArrayContent pedido = new ByteArrayContent(req.GetEncoded());
                        pedido.Headers.ContentType = new MediaTypeHeaderValue("application/timestamp-query");
                        // .Result blocks and wraps failures in AggregateException, and a non-2xx
                        // status throws. Both are caught below, so the next URL is tried.
                        HttpResponseMessage resposta = http.PostAsync(url, pedido).Result.EnsureSuccessStatusCode();
                        TimeStampResponse tsResp = new TimeStampResponse(resposta.Content.ReadAsByteArrayAsync().Result);
                        tsResp.Validate(req);
                        // A response that refuses the request carries no token, so it counts as a
                        // failure and the next TSA is tried.
                        if (tsResp.TimeStampToken == null)
                            throw new TspException("A TSA " + url + " recusou o pedido: " + tsResp.GetStatusString());
                        CmsAttribute carimbo = new CmsAttribute(PkcsObjectIdentifiers.IdAASignatureTimeStampToken,
                            new DerSet(Asn1Object.FromByteArray(tsResp.TimeStampToken.GetEncoded())));
                        // The token is an unsigned attribute, so adding it leaves the signature
                        // valid. Any earlier unsigned attributes are replaced by this single one.
                        signer = SignerInformation.ReplaceUnsignedAttributes(signer, new CmsAttributeTable(new Asn1EncodableVector(carimbo)));
                        return CmsSignedData.ReplaceSigners(assinatura, new SignerInformationStore(signer));
                    }
                    catch (Exception e)
                    {
                        // Each failure overwrites the previous one, so only the last TSA's error
                        // becomes the inner exception.
                        falha = e;
                    }
                }
            }
            throw new IOException("Nenhuma TSA forneceu o carimbo de tempo", falha);
        }

        //Assina pela chave privada do certificado no .NET, que serve também as chaves não exportáveis de cartões e tokens.
        private class X509Certificate2SignatureFactory : ISignatureFactory, IStreamCalculator<IBlockResult>
        {
            private readonly RSA rsa;
            /// <summary>
            /// Holds the bytes BouncyCastle writes to Stream (the encoded signed attributes) until
            /// GetResult signs them. The object is both factory and calculator, so it serves one
            /// calculation at a time.
            /// </summary>
            private MemoryStream dados;

            public X509Certificate2SignatureFactory(RSA rsa)
            {
                this.rsa = rsa;
            }

            public Object AlgorithmDetails
            {
                // Must agree with the SHA-256 and PKCS#1 v1.5 used in GetResult, or the stated
                // algorithm would not match the signature.
                get { return new AlgorithmIdentifier(PkcsObjectIdentifiers.Sha256WithRsaEncryption, DerNull.Instance); }
            }

            public Stream Stream
            {
                get { return dados; }
            }

            public IStreamCalculator<IBlockResult> CreateCalculator()
            {
                // Each new calculation starts from an empty buffer, so bytes from a previous
                // signature are not signed again.
                dados = new MemoryStream();
                return this;
            }

            public IBlockResult GetResult()
            {
                return new SimpleBlockResult(rsa.SignData(dados.ToArray(), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
            }
        }
    }
}
