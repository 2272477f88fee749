// Stand-in for a time-stamp authority (RFC 3161), for runs and tests of time-stamped signing: an HttpListener on
// 127.0.0.1 that answers each time-stamp query with a real token, signed by a key and certificate it makes itself.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using X509EnhancedKeyUsageExtension = System.Security.Cryptography.X509Certificates.X509EnhancedKeyUsageExtension;
using CertificateRequest = System.Security.Cryptography.X509Certificates.CertificateRequest;
using System.Threading.Tasks;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.Utilities.Collections;
using Org.BouncyCastle.X509;

public sealed class TsaServer : IDisposable
{
    private readonly HttpListener listener = new HttpListener();
    private readonly TimeStampResponseGenerator generator;
    private int serial;

    public string Url { get; }

    public TsaServer()
    {
        RSA rsa = RSA.Create(2048);
        CertificateRequest certReq = new CertificateRequest("CN=TSA de teste", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        certReq.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.8") }, true));
        // The token certificate is self-signed and made anew for each server. Its tokens therefore
        // chain to no certificate a verifier already trusts, unlike those of a public TSA.
        X509Certificate cert = new X509CertificateParser().ReadCertificate(certReq.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1)).RawData);
        TimeStampTokenGenerator tokenGen = new TimeStampTokenGenerator(DotNetUtilities.GetRsaKeyPair(rsa).Private, cert, TspAlgorithms.Sha256, "1.2.3.4.1");
        tokenGen.SetCertificates(CollectionUtilities.CreateStore(new List<X509Certificate> { cert }));
        generator = new TimeStampResponseGenerator(tokenGen, TspAlgorithms.Allowed);

        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Url = "http://127.0.0.1:" + port + "/";
        listener.Prefixes.Add(Url);
        listener.Start();
        Task.Run(Serve);
    }

    private async Task Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext ctx;
            try { ctx = await listener.GetContextAsync(); }
            catch (Exception) { return; }
            MemoryStream body = new MemoryStream();
            ctx.Request.InputStream.CopyTo(body);
            TimeStampRequest req = new TimeStampRequest(body.ToArray());
            byte[] resp;
            lock (generator)
                resp = generator.Generate(req, BigInteger.ValueOf(++serial), DateTime.UtcNow).GetEncoded();
            ctx.Response.ContentType = "application/timestamp-reply";
            ctx.Response.OutputStream.Write(resp, 0, resp.Length);
            ctx.Response.Close();
        }
    }

    public void Dispose()
    {
        listener.Close();
    }
}
