/*
 * Creates the fixtures the tests read: unique temporary paths, iTextSharp-generated A4 PDFs, a
 * tiny BMP and one self-signed RSA certificate held in a static field. Each call writes a fresh
 * file, and nothing here removes it.
 */
extern alias lgpl;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using L = lgpl::iTextSharp.text;

// Test PDFs, a picture and a self-signed certificate, made on the spot.
static class TestFiles
{
    /// <summary>
    /// Built once per test process with a 2048-bit RSA key, SHA-256 and PKCS#1 padding. Its
    /// validity starts a day back and runs a year ahead.
    /// </summary>
    public static readonly X509Certificate2 Cert = new CertificateRequest("CN=Fulano de Tal, O=Teste", RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
        .CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));

    public static string NewPath(string extension = ".pdf")
    {
        // A GUID name keeps files from colliding in the temp folder.
        return Path.Combine(Path.GetTempPath(), Guid.NewGuid() + extension);
    }

    public static string Pdf(int pages = 2, bool landscape = false)
    {
        string path = NewPath();
        using (FileStream fs = new FileStream(path, FileMode.Create))
        {
            // A4 is 595 by 842 points, and Rotate makes it 842 by 595.
            L.Document doc = new L.Document(landscape ? L.PageSize.A4.Rotate() : L.PageSize.A4);
            lgpl::iTextSharp.text.pdf.PdfWriter.GetInstance(doc, fs);
            doc.Open();
            for (int page = 1; page <= pages; page++)
            {
                // iText ignores NewPage on a still-empty page, so the page count equals pages, as
                // the three-page test checks.
                doc.NewPage();
                doc.Add(new L.Paragraph("Pagina " + page));
            }
            doc.Close();
        }
        return path;
    }

    // A 2x2 24-bit BMP.
    public static string Bmp()
    {
        string path = NewPath(".bmp");
        using (BinaryWriter w = new BinaryWriter(File.Create(path)))
        {
            // File size 54 + 16: a 54-byte header and 16 bytes of pixels, with the pixel data
            // starting at offset 54.
            w.Write((byte)'B'); w.Write((byte)'M'); w.Write(54 + 16); w.Write(0); w.Write(54);
            // A 40-byte info header: 2 by 2 pixels, one plane, 24 bits per pixel, no compression
            // and 16 bytes of image data.
            w.Write(40); w.Write(2); w.Write(2); w.Write((short)1); w.Write((short)24); w.Write(0); w.Write(16); w.Write(2835); w.Write(2835); w.Write(0); w.Write(0);
            // Each row holds two 3-byte pixels plus two padding bytes to reach a multiple of four,
            // 8 bytes in all, so two rows give the 16 above.
            for (int row = 0; row < 2; row++)
                w.Write(new byte[] { 0, 0, 255, 255, 0, 0, 0, 0 });
        }
        return path;
    }
}
