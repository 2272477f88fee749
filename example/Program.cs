extern alias lgpl;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using GalriRix;
using static n_signPDFMethod;

// The host's part: what a PowerBuilder script does with n_signPDF, on the PDF given on the command line
// (made, with a blank signature field, when it does not exist yet); then one signature by the library.
string pdf = args.Length > 0 ? args[0] : "exemplo.pdf";
if (!File.Exists(pdf))
{
    // insertSignField reads one file and writes another, so the one-paragraph PDF goes to a
    // temporary name (exemplo.pdf.tmp). That file is deleted once pdf exists.
    string blank = pdf + ".tmp";
    using (FileStream fs = new FileStream(blank, FileMode.Create))
    {
        lgpl::iTextSharp.text.Document doc = new lgpl::iTextSharp.text.Document();
        lgpl::iTextSharp.text.pdf.PdfWriter.GetInstance(doc, fs);
        doc.Open();
        doc.Add(new lgpl::iTextSharp.text.Paragraph("Exemplo"));
        doc.Close();
    }
    DotNetFuncs.insertSignField(blank, pdf, null, "Campo1");
    File.Delete(blank);
}
// For exemplo.pdf this gives exemplo.sem-campo.pdf, and the line below gives exemplo.assinado.pdf.
string semCampo = Path.ChangeExtension(pdf, ".sem-campo.pdf");
string assinado = Path.ChangeExtension(pdf, ".assinado.pdf");

using (PowerBuilderHost host = new PowerBuilderHost())
{
    int ret;
    // Only this call prints the session's exception, because DeleteField is the call here that
    // works on files.
    Console.WriteLine("DeleteField(Campo1) -> " + host.Call(DeleteField, out ret, pdf, semCampo, "Campo1") + ", returned " + ret + (host.Exception != null ? ", exception: " + host.Exception : ""));
    Console.WriteLine("SetOptionFlag(true) -> " + host.Call(SetOptionFlag, out ret, true) + ", returned " + ret);
    Console.WriteLine("SetExtraFlag(true) -> " + host.Call(SetExtraFlag, out ret, true) + ", returned " + ret);
    Console.WriteLine("GetExtraFlag() -> " + host.Call(GetExtraFlag, out ret) + ", returned " + ret);
    Console.WriteLine("SetLongValue(42) -> " + host.Call(SetLongValue, out ret, 42) + ", returned " + ret);
    Console.WriteLine("GetLongValue() -> " + host.Call(GetLongValue, out ret) + ", returned " + ret);
    Console.WriteLine("ReleaseBuffer() -> " + host.Call(ReleaseBuffer, out ret) + ", returned " + ret);
}

// The validity starts a day back, so the certificate is already in force when the signature is
// made.
X509Certificate2 cert = new CertificateRequest("CN=Exemplo", RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
    .CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
Console.WriteLine("SignHashed -> " + DotNetFuncs.SignHashed(semCampo, assinado, true, true, cert, null, "Exemplo", "Brasil") + " (" + assinado + ")");
Console.WriteLine("isSigned -> " + DotNetFuncs.isSigned(assinado, null));
