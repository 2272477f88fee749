/*
 * Exercises the DotNetFuncs signing and form-field functions against PDFs, images and a
 * certificate built by TestFiles. Results are checked by reopening the outputs with iTextSharp
 * and, for timestamps, by parsing the embedded CMS signature with BouncyCastle. Small helpers list
 * field names, count image objects and provide output paths that already hold a megabyte of zeros,
 * so that overwriting can be checked. Positions are in PDF points on A4 pages of 595 by 842.
 */
extern alias lgpl;
using System;
using System.IO;
using System.Linq;
using GalriRix;
using iTextSharp.text.pdf;
using Org.BouncyCastle.Asn1;
using ContentInfo = Org.BouncyCastle.Asn1.Cms.ContentInfo;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Cms;
using Xunit;

public unsafe class DotNetFuncsTests
{
    /// <summary>
    /// Wraps getSignFieldsNames into a string array, and the null-conditional keeps a null result
    /// null, which several tests assert to mean no matching field. With onlyBlank true it lists
    /// unsigned fields, and with false the tests get back signed ones such as Signature1.
    /// </summary>
    static string[] Names(string path, bool onlyBlank)
    {
        return DotNetFuncs.getSignFieldsNames(path, onlyBlank)?.Cast<string>().ToArray();
    }

    static int Images(string path)
    {
        PdfReader reader = new PdfReader(path);
        int images = 0;
        // Object number 0 heads the PDF free list, so the scan starts at 1. It checks every
        // indirect object for a stream whose Subtype is Image, whichever page uses it.
        for (int i = 1; i < reader.XrefSize; i++)
            if (reader.GetPdfObject(i) is lgpl::iTextSharp.text.pdf.PdfStream stream && PdfName.Image.Equals(stream.Get(PdfName.Subtype)))
                images++;
        reader.Close();
        return images;
    }

    // An output path that already holds a larger file.
    static string Occupied()
    {
        string path = TestFiles.NewPath();
        // Writes 1 << 20 = 1,048,576 zero bytes, far more than any test PDF, so a later size check
        // shows whether writing replaced the old content.
        File.WriteAllBytes(path, new byte[1 << 20]);
        return path;
    }

    static string Signed()
    {
        string output = Occupied();
        // A return of 1 is the success value of SignHashed.
        Assert.Equal(1, DotNetFuncs.SignHashed(TestFiles.Pdf(), output, false, true, TestFiles.Cert, null, "Teste", "Brasil"));
        return output;
    }

    [Fact]
    public void SignsInvisibleAndIsSigned()
    {
        string output = Signed();
        Assert.True(DotNetFuncs.isSigned(output, null));
        // An invisible signature gets the library's own field name.
        Assert.Equal(new[] { "Signature1" }, Names(output, false));
        // The unsigned source must report false, so the check proves more than that the file
        // opens.
        Assert.False(DotNetFuncs.isSigned(TestFiles.Pdf(), null));
    }

    [Fact]
    public void SignsVisibleAtPagePosition()
    {
        string output = TestFiles.NewPath();
        // The position string gives the page and the box corners in points, and the assertion
        // below reads them back in the same order after the page number.
        DotNetFuncs.SignHashed(TestFiles.Pdf(), output, true, true, TestFiles.Cert, null, false, null, 0, null, null, "page=1_left=100_bottom=200_right=300_top=260", null, "Teste", "Brasil");
        Assert.True(DotNetFuncs.isSigned(output, null));
        // A visible signature placed by position creates a field named Assinatura, and its first
        // five values are page, left, bottom, right and top.
        Assert.Equal(new float[] { 1, 100, 200, 300, 260 }, DotNetFuncs.getPositionByFieldPosiName(output, "Assinatura").Take(5));
    }

    [Fact]
    public void SignsIntoExistingBlankFieldWhateverItsCase()
    {
        string withField = TestFiles.NewPath(), output = TestFiles.NewPath();
        DotNetFuncs.insertSignField(TestFiles.Pdf(), withField, "page=2_left=50_bottom=50_right=250_top=100", "Campo1");
        // The field was created as Campo1 but is named here in capitals, so the match must ignore
        // case. No position string is passed, so the field's own box is kept.
        DotNetFuncs.SignHashed(withField, output, true, true, TestFiles.Cert, null, false, null, 0, null, null, null, "CAMPO1", "Teste", "Brasil");
        Assert.True(DotNetFuncs.isSigned(output, null));
        // After signing no blank field remains, and the signed list holds the field under its
        // original spelling.
        Assert.Null(Names(output, true));
        Assert.Equal(new[] { "Campo1" }, Names(output, false));
        Assert.Equal(new float[] { 2, 50, 50, 250, 100 }, DotNetFuncs.getPositionByFieldPosiName(output, "Campo1").Take(5));
    }

    [Fact]
    public void SignsWithImage()
    {
        string output = TestFiles.NewPath();
        DotNetFuncs.SignHashed(TestFiles.Pdf(), output, true, false, TestFiles.Cert, null, TestFiles.Bmp(), "Teste", "Brasil");
        Assert.True(DotNetFuncs.isSigned(output, null));
        // One picture gives exactly one image stream in the output.
        Assert.Equal(1, Images(output));

        string withBackground = TestFiles.NewPath();
        // A second picture passed as background with GRAPHIC rendering adds a second image object,
        // so the count is 2.
        DotNetFuncs.SignHashed(TestFiles.Pdf(), withBackground, true, TestFiles.Cert, null, TestFiles.Bmp(), TestFiles.Bmp(), PdfSignatureAppearance.RenderingMode.GRAPHIC, "Teste", "Brasil");
        Assert.Equal(2, Images(withBackground));
    }

    [Fact]
    public void SignsWithTimeStampOfFirstTsaThatAnswers()
    {
        using TsaServer tsa = new TsaServer();
        string output = TestFiles.NewPath();
        // The first URL is expected not to answer, so a timestamp can only come from the local
        // TsaServer, which is next in the list.
        String[] tsaUrls = { "http://127.0.0.1:1/", tsa.Url };
        DotNetFuncs.SignHashed(TestFiles.Pdf(), output, false, true, TestFiles.Cert, null, true, tsaUrls, 5000, null, null, null, null, "Teste", "Brasil");
        Assert.True(DotNetFuncs.isSigned(output, null));
        PdfReader reader = new PdfReader(output);
        // CONTENTS of the signature dictionary holds the CMS SignedData. It is read raw through
        // GetOriginalBytes and parsed below.
        byte[] contents = reader.AcroFields.GetSignatureDictionary("Signature1").GetAsString(PdfName.CONTENTS).GetOriginalBytes();
        reader.Close();
        SignerInformation signer = new CmsSignedData(ContentInfo.GetInstance(new Asn1InputStream(contents).ReadObject())).GetSignerInfos().GetSigners().First();
        // The timestamp token sits among the first signer's unsigned attributes, while the signed
        // attributes carry a signing-certificate-v2 reference.
        Assert.NotNull(signer.UnsignedAttributes[PkcsObjectIdentifiers.IdAASignatureTimeStampToken]);
        Assert.NotNull(signer.SignedAttributes[PkcsObjectIdentifiers.IdAASigningCertificateV2]);

        // With only the unanswering URL given, signing fails with IOException.
        Assert.Throws<IOException>(() => DotNetFuncs.SignHashed(TestFiles.Pdf(), TestFiles.NewPath(), false, true, TestFiles.Cert, null, true, new[] { "http://127.0.0.1:1/" }, 5000, null, null, null, null, "Teste", "Brasil"));
    }

    [Fact]
    public void IsSignedOnlyWhileTheSignatureCoversTheWholeUnchangedFile()
    {
        string output = Signed();
        byte[] bytes = File.ReadAllBytes(output);
        // A byte of the binary comment on the header's second line: the file still reads.
        bytes[11] ^= 1;
        string modified = TestFiles.NewPath();
        File.WriteAllBytes(modified, bytes);
        // Any changed byte inside the signed range makes the check fail, even though the file
        // still parses.
        Assert.False(DotNetFuncs.isSigned(modified, null));

        string appended = TestFiles.NewPath();
        // Adding a field after signing appends a new revision, so the signature no longer spans
        // the whole file.
        DotNetFuncs.insertSignField(output, appended, null, "Outro");
        Assert.False(DotNetFuncs.isSigned(appended, null));
        // The second argument is a comma-separated option list. Revision alone still rejects the
        // appended file, and the file passes only when CoversWholeDocument is added.
        Assert.False(DotNetFuncs.isSigned(appended, "Revision"));
        Assert.True(DotNetFuncs.isSigned(appended, "Revision,CoversWholeDocument"));
    }

    [Fact]
    public void InsertsFindsListsAndDeletesSignFields()
    {
        // The first and deleted outputs start as occupied paths, so the final length check proves
        // that each write replaced the old content.
        string first = Occupied(), second = TestFiles.NewPath(), deleted = Occupied();
        DotNetFuncs.insertSignField(TestFiles.Pdf(), first, null, null);
        DotNetFuncs.insertSignField(first, second, null, null);
        // With null names the second inserted field gets 2ª Assinatura, and ordering by length
        // fixes the order for comparison.
        Assert.Equal(new[] { "Assinatura", "2ª Assinatura" }, Names(second, true).OrderBy(n => n.Length));
        // Neither field is signed, so the signed-field list is null rather than empty.
        Assert.Null(Names(second, false));
        Assert.True(DotNetFuncs.hasField(second, "Assinatura"));
        // Last page, bottom left, and the second field beside the first.
        Assert.Equal(new float[] { 2, 10, 10, 280, 60, 2, 595, 842 }, DotNetFuncs.getPositionByFieldPosiName(second, "assinatura"));
        // Each box is 270 by 50 points, and the second starts at 290, 10 points after the first
        // ends at 280. The lookup above also shows that names match without regard to case.
        Assert.Equal(new float[] { 2, 290, 10, 560, 60 }, DotNetFuncs.getPositionByFieldPosiName(second, "2ª Assinatura").Take(5));

        // deleteField returns 1 after removing the named field and leaves the other in place.
        Assert.Equal(1, DotNetFuncs.deleteField(second, deleted, "Assinatura"));
        Assert.False(DotNetFuncs.hasField(deleted, "Assinatura"));
        Assert.True(DotNetFuncs.hasField(deleted, "2ª Assinatura"));
        // Nothing of the larger file that stood at the output paths is left behind.
        Assert.True(new FileInfo(first).Length < 1 << 20 && new FileInfo(deleted).Length < 1 << 20);
    }

    [Fact]
    public void NumPaginasPdfGivesPagesAndDimensions()
    {
        string path = TestFiles.Pdf(3, true);
        // The call writes into three stack ints. For landscape A4 the second and third come back
        // as 842 and 595, A4's sides swapped by Rotate.
        int* dim = stackalloc int[3];
        Assert.Equal(3, DotNetFuncs.numPaginasPdf(path, 9, dim));
        Assert.Equal(new[] { 1, 842, 595 }, new[] { dim[0], dim[1], dim[2] });
        // The overload without a buffer gives the same page count.
        Assert.Equal(3, DotNetFuncs.numPaginasPdf(path));
    }

    [Fact]
    public void VerificaPosicaoAvoidsExistingFieldsUnlessIgnored()
    {
        string withField = TestFiles.NewPath();
        DotNetFuncs.insertSignField(TestFiles.Pdf(), withField, null, "Campo1");
        // Results are fractions of the 595 by 842 page. With the field at its default spot the
        // suggested point moves right to 386/595, while the vertical value is 1 - 10/842.
        float[] pos = DotNetFuncs.verificaPosicao(withField, 0, 0, false, 0, true, false, false);
        Assert.Equal(386f / 595f, pos[0], 3);
        Assert.Equal(1 - 10f / 842f, pos[1], 3);
        // With the last flag set the existing field is ignored, and the left edge returns to
        // 10/595.
        Assert.Equal(10f / 595f, DotNetFuncs.verificaPosicao(withField, 0, 0, false, 0, true, false, true)[0], 3);
        // A requested free position stays; one over the field moves along its row.
        Assert.Equal(new[] { 0.5f, 0.5f }, DotNetFuncs.verificaPosicao(withField, 0.5f, 0.5f, true, 0, true, false, false));
        // Asking for 20/595 and 1 - 20/842 lands on the field, so only the horizontal value
        // changes, to 396/595.
        pos = DotNetFuncs.verificaPosicao(withField, 20f / 595f, 1 - 20f / 842f, true, 0, true, false, false);
        Assert.Equal(396f / 595f, pos[0], 3);
        Assert.Equal(1 - 20f / 842f, pos[1], 3);
    }

    [Fact]
    public void ComputeSigLocationFromSector()
    {
        // The page width less 30 points on each side, split into three columns: (595 - 60) / 3 ≈
        // 178.33 points.
        float w = (595f - 60) / 3;
        // Sector 4 falls in the first column between heights 564 and 654. Sector 17 falls in the
        // second column near the bottom, from 56 to 146, and both boxes are 90 points tall.
        Assert.Equal(new[] { 30, 564, 30 + w, 654 }, DotNetFuncs.computeSigLocationFromSector(false, 842, 595, 4));
        Assert.Equal(new[] { 30 + w, 56, 30 + 2 * w, 146 }, DotNetFuncs.computeSigLocationFromSector(false, 842, 595, 17));
    }

    [Fact]
    public void ConvertePosicaoClampsSwapsAndScales()
    {
        PdfReader reader = new PdfReader(TestFiles.Pdf());
        // A stamper over an in-memory stream gives convertePosicao the page data without writing a
        // file.
        PdfStamper stp = new PdfStamper(reader, new MemoryStream());
        // page=last resolves to 2 on the two-page file, and left 300 with right 100 come back
        // swapped.
        Assert.Equal(new float[] { 2, 100, 20, 300, 70 }, DotNetFuncs.convertePosicao(stp, "page=last_left=300_bottom=20_right=100_top=70"));
        // Without a page key the page defaults to 1.
        Assert.Equal(new float[] { 1, 100, 20, 300, 70 }, DotNetFuncs.convertePosicao(stp, "left=100_bottom=20_right=300_top=70"));
        // maxhpos and maxvpos turn the values into fractions of 100 of the page: 10/100 × 595 =
        // 59.5, 10/100 × 842 = 84.2, 50/100 × 595 = 297.5 and 20/100 × 842 = 168.4.
        Assert.Equal(new float[] { 1, 59.5f, 84.2f, 297.5f, 168.4f }, DotNetFuncs.convertePosicao(stp, "page=first_left=10_bottom=10_right=50_top=20_maxhpos=100_maxvpos=100"));
        stp.Close();
    }
}
