// Stand-in for iTextSharp 5 (iTextSharp.text, iTextSharp.text.pdf, iTextSharp.text.pdf.security), which is not
// served here. It holds only the types and members that src/ calls, and each hands the real work on to the served
// port iTextSharp.LGPLv2.Core, referenced under the extern alias lgpl. It is not iText's code.
extern alias lgpl;
using System;
using System.Collections.Generic;
using System.IO;
using L = lgpl::iTextSharp.text;
using LP = lgpl::iTextSharp.text.pdf;

namespace iTextSharp.text
{
    public class Rectangle : L.Rectangle
    {
        public Rectangle(float urx, float ury) : base(urx, ury) { }
        public Rectangle(float llx, float lly, float urx, float ury) : base(llx, lly, urx, ury) { }
        internal Rectangle(L.Rectangle rect) : base(rect) { }
    }

    public class Image
    {
        internal L.Image Inner;

        public static Image GetInstance(String filename)
        {
            return new Image { Inner = L.Image.GetInstance(filename) };
        }
    }
}

namespace iTextSharp.text.pdf
{
    public class PdfName : LP.PdfName
    {
        public static readonly PdfName CONTENTS = new PdfName("Contents");
        public static readonly PdfName BYTERANGE = new PdfName("ByteRange");
        public static readonly PdfName DA = new PdfName("DA");
        public static readonly PdfName ADOBE_PPKMS = new PdfName("Adobe.PPKMS");
        public static readonly PdfName ETSI_CADES_DETACHED = new PdfName("ETSI.CAdES.detached");

        public PdfName(String name) : base(name) { }
    }

    public class PdfString : LP.PdfString
    {
        public PdfString(String value) : base(value) { }
        public PdfString(byte[] bytes) : base(bytes) { }

        public new PdfString SetHexWriting(bool hexWriting)
        {
            base.SetHexWriting(hexWriting);
            return this;
        }
    }

    public class PdfDate : LP.PdfDate
    {
        public PdfDate() { }
        public PdfDate(DateTime date) : base(date) { }
    }

    public class PdfDictionary : LP.PdfDictionary { }

    public class PdfSignature : LP.PdfSignature
    {
        public PdfSignature(PdfName filter, PdfName subFilter) : base(filter, subFilter) { }

        // Written as /Prop_Build << /App << /Name /creator >> >>.
        public String SignatureCreator
        {
            set
            {
                LP.PdfDictionary app = new LP.PdfDictionary();
                app.Put(LP.PdfName.Name, new LP.PdfName(value));
                LP.PdfDictionary build = new LP.PdfDictionary();
                build.Put(new LP.PdfName("App"), app);
                Put(new LP.PdfName("Prop_Build"), build);
            }
        }
    }

    public static class PdfAnnotation
    {
        public const int FLAGS_PRINT = LP.PdfAnnotation.FLAGS_PRINT;
    }

    public static class PdfDeveloperExtension
    {
        public static readonly LP.PdfDeveloperExtension ESIC_1_7_EXTENSIONLEVEL2 = LP.PdfDeveloperExtension.Esic17Extensionlevel2;
    }

    public class PdfFormField
    {
        internal readonly LP.PdfFormField Inner;

        private PdfFormField(LP.PdfFormField inner) { Inner = inner; }

        public static PdfFormField CreateSignature(LP.PdfWriter writer)
        {
            return new PdfFormField(LP.PdfFormField.CreateSignature(writer));
        }

        public void SetWidget(Rectangle rect, PdfName highlight) { Inner.SetWidget(rect, highlight); }
        public void Put(PdfName key, LP.PdfObject value) { Inner.Put(key, value); }
        public int Flags { set { Inner.Flags = value; } }
        public String FieldName { set { Inner.FieldName = value; } }
        public int Page { set { Inner.Page = value; } }
    }

    public class PdfReader : LP.PdfReader
    {
        public PdfReader(String filename) : base(filename) { }
        public PdfReader(byte[] pdfIn) : base(pdfIn) { }

        public new AcroFields AcroFields { get { return new AcroFields(base.AcroFields); } }

        public new Rectangle GetPageSizeWithRotation(int index)
        {
            return new Rectangle(base.GetPageSizeWithRotation(index));
        }
    }

    public class AcroFields
    {
        public class FieldPosition
        {
            public int page;
            public Rectangle position;
        }

        private readonly LP.AcroFields fields;

        internal AcroFields(LP.AcroFields fields) { this.fields = fields; }

        public int TotalRevisions { get { return fields.TotalRevisions; } }
        public List<String> GetSignatureNames() { return new List<String>(fields.GetSignatureNames()); }
        public List<String> GetBlankSignatureNames() { return new List<String>(fields.GetBlankSignatureNames()); }
        public bool RemoveField(String name) { return fields.RemoveField(name); }
        public int GetRevision(String name) { return fields.GetRevision(name); }
        public bool SignatureCoversWholeDocument(String name) { return fields.SignatureCoversWholeDocument(name); }

        // The port gives five numbers a widget: page, left, bottom, right, top.
        public IList<FieldPosition> GetFieldPositions(String name)
        {
            float[] pos = fields.GetFieldPositions(name);
            if (pos == null)
                return null;
            List<FieldPosition> ret = new List<FieldPosition>();
            for (int k = 0; k + 4 < pos.Length; k += 5)
                ret.Add(new FieldPosition { page = (int)pos[k], position = new Rectangle(pos[k + 1], pos[k + 2], pos[k + 3], pos[k + 4]) });
            return ret;
        }

        /// <summary>
        /// Here the entries are copied into a new dictionary, so changes to the result do not reach
        /// the document. iTextSharp 5 returns the field's own dictionary.
        /// </summary>
        public PdfDictionary GetSignatureDictionary(String name)
        {
            LP.PdfDictionary v = fields.GetSignatureDictionary(name);
            if (v == null)
                return null;
            PdfDictionary dic = new PdfDictionary();
            dic.Merge(v);
            return dic;
        }
    }

    public class PdfStamper
    {
        private readonly LP.PdfStamper stamper;
        private PdfSignatureAppearance appearance;

        private PdfStamper(LP.PdfStamper stamper, PdfReader reader)
        {
            this.stamper = stamper;
            Reader = reader;
        }

        public PdfStamper(PdfReader reader, Stream os) : this(new LP.PdfStamper(reader, os), reader) { }
        public PdfStamper(PdfReader reader, Stream os, char pdfVersion, bool append) : this(new LP.PdfStamper(reader, os, pdfVersion, append), reader) { }

        public static PdfStamper CreateSignature(PdfReader reader, Stream os, char pdfVersion, String tempFile, bool append)
        {
            return new PdfStamper(LP.PdfStamper.CreateSignature(reader, os, pdfVersion, tempFile, append), reader);
        }

        public PdfReader Reader { get; }
        public AcroFields AcroFields { get { return new AcroFields(stamper.AcroFields); } }
        public LP.PdfWriter Writer { get { return stamper.Writer; } }

        public PdfSignatureAppearance SignatureAppearance
        {
            get { return appearance ??= new PdfSignatureAppearance(stamper.SignatureAppearance); }
        }

        public void AddAnnotation(PdfFormField annot, int page) { stamper.AddAnnotation(annot.Inner, page); }
        public void Close() { stamper.Close(); }
    }

    public class PdfSignatureAppearance
    {
        public enum RenderingMode { DESCRIPTION, NAME_AND_DESCRIPTION, GRAPHIC_AND_DESCRIPTION, GRAPHIC }

        private readonly LP.PdfSignatureAppearance sap;

        internal PdfSignatureAppearance(LP.PdfSignatureAppearance sap) { this.sap = sap; }

        public RenderingMode SignatureRenderingMode { get; set; }
        public String ReasonCaption { get; set; } = "Reason: ";
        public String LocationCaption { get; set; } = "Location: ";
        public DateTime SignDate { get { return sap.SignDate; } set { sap.SignDate = value; } }
        public String Reason { get { return sap.Reason; } set { sap.Reason = value; } }
        public String Location { get { return sap.Location; } set { sap.Location = value; } }
        public String Contact { get { return sap.Contact; } set { sap.Contact = value; } }
        public String SignatureCreator { get { return sap.SignatureCreator; } set { sap.SignatureCreator = value; } }
        public bool Acro6Layers { set { sap.Acro6Layers = value; } }
        public Image SignatureGraphic { set { sap.SignatureGraphic = value.Inner; } }
        public Image Image { set { sap.Image = value.Inner; } }
        public float ImageScale { set { sap.ImageScale = value; } }
        public PdfSignature CryptoDictionary { set { sap.CryptoDictionary = value; } }
        public Org.BouncyCastle.X509.X509Certificate Certificate { set { sap.SetCrypto(null, new[] { value }, null, null); } }

        public void SetVisibleSignature(String fieldName) { sap.SetVisibleSignature(fieldName); }
        public void SetVisibleSignature(Rectangle pageRect, int page, String fieldName) { sap.SetVisibleSignature(pageRect, page, fieldName); }
        public void AddDeveloperExtension(LP.PdfDeveloperExtension de) { sap.AddDeveloperExtension(de); }
        public bool IsPreClosed() { return sap.IsPreClosed(); }
        public Stream GetRangeStream() { return sap.RangeStream; }
        public void Close(PdfDictionary update) { sap.Close(update); }

        public void PreClose(Dictionary<PdfName, int> exclusionSizes)
        {
            // The port has no graphic-only mode: the graphic is drawn with an empty description.
            sap.Render = SignatureRenderingMode == RenderingMode.NAME_AND_DESCRIPTION ? LP.PdfSignatureAppearance.SignatureRender.NameAndDescription
                : SignatureRenderingMode == RenderingMode.DESCRIPTION ? LP.PdfSignatureAppearance.SignatureRender.Description
                : LP.PdfSignatureAppearance.SignatureRender.GraphicAndDescription;
            if (SignatureRenderingMode == RenderingMode.GRAPHIC)
                sap.Layer2Text = "";
            else if (sap.CertChain != null)
            {
                String text = "Digitally signed by " + LP.PdfPkcs7.GetSubjectFields(sap.CertChain[0]).GetField("CN")
                    + "\nDate: " + sap.SignDate.ToString("yyyy.MM.dd HH:mm:ss zzz");
                if (Reason != null)
                    text += "\n" + ReasonCaption + Reason;
                if (Location != null)
                    text += "\n" + LocationCaption + Location;
                sap.Layer2Text = text;
            }
            lgpl::System.util.NullValueDictionary<LP.PdfName, int> exc = null;
            if (exclusionSizes != null)
            {
                exc = new lgpl::System.util.NullValueDictionary<LP.PdfName, int>();
                foreach (KeyValuePair<PdfName, int> entry in exclusionSizes)
                    exc.Add(entry.Key, entry.Value);
            }
            sap.PreClose(exc);
        }
    }
}

namespace iTextSharp.text.pdf.security
{
    public enum CryptoStandard { CMS, CADES }

    public interface ICrlClient
    {
        ICollection<byte[]> GetEncoded(Org.BouncyCastle.X509.X509Certificate checkCert, String url);
    }

    /// <summary>
    /// Empty here, whereas iTextSharp 5's IOcspClient declares GetEncoded(checkCert, rootCert, url)
    /// returning the OCSP response bytes.
    /// </summary>
    public interface IOcspClient { }

    public static class CertificateInfo
    {
        public static LP.PdfPkcs7.X509Name GetSubjectFields(Org.BouncyCastle.X509.X509Certificate cert)
        {
            return LP.PdfPkcs7.GetSubjectFields(cert);
        }
    }
}
