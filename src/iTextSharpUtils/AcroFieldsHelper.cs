/*
 * Prepares a signature field of a PDF for checking. It builds a CustomPdfPKCS7 from the field's
 * /Contents and feeds it, in order, every byte range that /ByteRange lists, so the caller only has
 * to call Verify.
 */
using System;
using iTextSharp.text.pdf;
using iTextSharpUtils.LorririaCustom;

namespace iTextSharpUtils
{
    //Verifica as assinaturas dos fields de um PDF com o CustomPdfPKCS7.
    public class AcroFieldsHelper
    {
        private readonly AcroFields acroFields;
        private readonly PdfReader reader;

        public AcroFieldsHelper(AcroFields acroFields, PdfReader reader)
        {
            this.acroFields = acroFields;
            this.reader = reader;
        }

        //Retorna a assinatura do field já alimentada com as faixas assinadas do arquivo (ByteRange), ou null.
        public CustomPdfPKCS7 VerifySignature(String name)
        {
            PdfDictionary v = acroFields.GetSignatureDictionary(name);
            // A name with no signature dictionary, such as an unsigned or unknown field, gives
            // null.
            if (v == null)
                return null;
            CustomPdfPKCS7 pkcs7 = new CustomPdfPKCS7(v.GetAsString(PdfName.CONTENTS).GetOriginalBytes());
            var byteRange = v.GetAsArray(PdfName.BYTERANGE);
            var rf = reader.SafeFile;
            byte[] buf = new byte[8192];
            try
            {
                rf.ReOpen();
                // /ByteRange holds offset and length pairs. [0 840 960 120] feeds bytes 0–839,
                // then 960–1079, skipping the /Contents hex in between; an odd last number is
                // ignored.
                for (int k = 0; k + 1 < byteRange.Size; k += 2)
                {
                    rf.Seek(byteRange.GetAsNumber(k).IntValue);
                    int length = byteRange.GetAsNumber(k + 1).IntValue;
                    int rd;
                    // Reading stops early if the file ends before the stated length.
                    while (length > 0 && (rd = rf.Read(buf, 0, Math.Min(length, buf.Length))) > 0)
                    {
                        pkcs7.Update(buf, 0, rd);
                        length -= rd;
                    }
                }
            }
            finally
            {
                // Runs even when reading fails, so the reader's file is not left open.
                rf.Close();
            }
            return pkcs7;
        }
    }
}
