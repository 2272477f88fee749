/*
 * Reads, stamps and signs PDF files with iTextSharp, using BouncyCastle certificate types for the
 * signer's certificate. Signature placement comes from one of three routes: parsing a textual
 * position spec into a page rectangle (convertePosicao), searching row by row or column by column
 * for a spot that overlaps no existing signature widget (pesquisaPosicao), or mapping a numbered
 * sector onto a three-column grid (computeSigLocationFromSector). SignHashed opens the input,
 * configures the appearance and the signature dictionary, and reserves a fixed-size Contents slot.
 * It then passes the byte-range stream to getSreamEncodingSign and writes the zero-padded result
 * into that slot. The remaining helpers insert or delete fields, list signature names, test
 * whether a signature covers the latest revision, and report page counts and sizes; most of them
 * open their own PdfReader and close it in a finally block.
 */
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Prng;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.security;
using iTextSharpUtils;
using iTextSharpUtils.LorririaCustom;
using Org.BouncyCastle.X509.Store;
using System.Linq;


using Org.BouncyCastle.Asn1.Tsp;
using Org.BouncyCastle.Utilities;
using Org.BouncyCastle.Utilities.Encoders;
namespace GalriRix
{
    public partial class DotNetFuncs
    {
       
        /// <summary>
        /// Gathers the encoded CRLs that every non-null client returns for the certificate, passing
        /// a null URL to each. It returns null, never an empty list, both when crlList is null and
        /// when no client yields anything.
        /// </summary>
        private static ICollection<byte[]> ProcessCrl(Org.BouncyCastle.X509.X509Certificate cert, ICollection<ICrlClient> crlList) {
	        if (crlList == null) {
		        return null;
	        }
	        List<byte[]> crlBytes = new List<byte[]>();
	        foreach (ICrlClient cc in crlList) {
		        if (cc == null){
			         continue;
                }

		        // A null result from one client is skipped, so the remaining clients still
		        // contribute.
		        ICollection<byte[]> b = cc.GetEncoded(cert, null);
		        if (b == null){
			         continue;
                }

		        crlBytes.AddRange(b);
	        }
	        // Returning null here matters to SignHashed: its loop tests for null to decide whether
	        // to try the next certificate in the chain.
	        if (crlBytes.Count == 0){
		         return null;
            }

	        return crlBytes;
        }

        /// <summary>
        /// Shortcut that uses the default spec "_Last_Left_Bottom_PesqHori". nomeField is passed by
        /// reference, so the callee may change the caller's field name.
        /// </summary>
        static public float[] encontraPosicao(PdfStamper stp, ref String nomeField)
        {
            return encontraPosicao(stp, "_Last_Left_Bottom_PesqHori", ref nomeField);
        }

        //Retorna a página(0..n) e a posição (left, bottom, right, top) de um field do arquivo PDF.
	    static public float[] obtemPosicaoField(PdfStamper stp, ref String strNomeField) {
		    // Looks for an existing field first (exact name, then a trimmed, case-insensitive
		    // match). Only when that finds nothing does it fall back to the default position
		    // search.
		    float[] fTextPos = getPositionByFieldPosiName(stp.Reader, ref strNomeField);
		    if (fTextPos == null)
                fTextPos = encontraPosicao(stp, "_Last_Left_Bottom_PesqHori", ref strNomeField);
		    return fTextPos;
	    }

        //Recebe uma posição no formatodas configurações do certificado e retorna uma array de valores float
        // [página, left, bottom, right, top]
        static public float[] convertePosicao(PdfStamper stp, String strPos) {
            float[] ret;
            //Iniclaiza a página com o valor posteriormente obtido de strPos.
            float page = getValueFromStrPos(strPos, "page=");
            Rectangle pageSize;
            float left, right, bottom, top;
            float max_x_pos, max_y_pos;
        
            // maxvpos and maxhpos give the scale of the caller's coordinate grid. When only one is
            // given, the next lines copy it to the other, so afterwards both are zero or both are
            // nonzero. Missing keys read as 0, because getValueFromStrPos converts a null string
            // to 0.
            max_y_pos = getValueFromStrPos(strPos, "maxvpos=");
            max_x_pos = getValueFromStrPos(strPos, "maxhpos=");

            if (max_x_pos == 0)
            {
                if (max_y_pos != 0)
                    max_x_pos = max_y_pos;
            }
            if (max_y_pos == 0)
                max_y_pos = max_x_pos;

            left = getValueFromStrPos(strPos, "left=");
            bottom = getValueFromStrPos(strPos, "bottom=");

            right = getValueFromStrPos(strPos, "right=");
            top = getValueFromStrPos(strPos, "top=");

            // "last" parses to 1e18 and is clamped here to the final page. "first" and a missing
            // page both parse to 0 and become page 1.
            if (page > stp.Reader.NumberOfPages)
                page = stp.Reader.NumberOfPages;
            if (page < 1)
                page = 1;

            pageSize = stp.Reader.GetPageSizeWithRotation((Int32)page);
        
            // Scaling runs only when a grid size was given; otherwise the values are taken as PDF
            // points. Example: "page=2_left=100_bottom=50_right=300_top=150_maxhpos=1000" on a
            // 595x842 page gives left 59.5, right 178.5, bottom 42.1, top 126.3.
            if (max_y_pos != 0) {
                left = (Single)(pageSize.Right * ((Double)left / (Double)max_x_pos));
                right = (Single)(pageSize.Right * ((Double)right / (Double)max_x_pos));
                bottom = (Single)(pageSize.Top * ((Double)bottom / (Double)max_y_pos));
                top = (Single)(pageSize.Top * ((Double)top / (Double)max_y_pos));
            }
        
            // Clamps every edge to the page. A zero or negative right becomes 270 and a zero or
            // negative top becomes 50, and both are then capped at the page size.
            if (left < 0)
                left = 0;
            if (left > pageSize.Right)
                left = pageSize.Right;
            if (right <= 0)
                right = 270;
            if (right > pageSize.Right)
                right = pageSize.Right;
            if (bottom < 0)
                bottom = 0;
            if (bottom > pageSize.Top)
                bottom = pageSize.Top;
            if (top <= 0)
                top = 50;
            if (top > pageSize.Top)
                top = pageSize.Top;

            // Swapping keeps left <= right and bottom <= top even when a default overtook the
            // given value. For example, left=400 with right=0 becomes right=270, and the swap
            // yields left 270, right 400.
            if (left > right) {
                Single tmp = left;
                left = right;
                right = tmp;
            }
        
            if (bottom > top) {
                Single tmp = bottom;
                bottom = top;
                top = tmp;
            }

            // Layout of the result is [page, left, bottom, right, top], the same as
            // pesquisaPosicao returns.
            ret = new float[5];
            ret[0] = page;
            ret[1] = left;
            ret[2] = bottom;
            ret[3] = right;
            ret[4] = top;
            return ret;
        }
    
	    // Obtém o valor de uma variável de uma string. A string deve estar no formato [{}{}]*\"le*ri\"[{}{}]*.
	    static public string getStrValueFromStrPos(String strPos, String var) {
		    String val;
		    // Only the copy of strPos is lowercased, so var must already be lowercase to match.
		    // The value starts after the next "=". If a double quote appears anywhere after it,
		    // the value instead starts just past that quote and ends at the next quote or
		    // underscore. Examples: left="10" gives 10, and left=10_bottom=5 gives 10.
		    Int32 t = strPos.ToLower().IndexOf(var);
		    if (t >= 0) {
			    t = strPos.IndexOf("=", t);
			    if (t >= 0) {
				    t++;
				    Int32 q = strPos.IndexOf("\"", t);
				    Int32 t2;
				    if (q < 0) {
					    t2 = strPos.IndexOf("_", t);
				    } else {
					    t = q + 1;
					    t2 = strPos.IndexOf("\"", t);
					    if (t2 < 0)
						    t2 = strPos.IndexOf("_", t);
				    }

				    // A key with no closing quote or underscore after its value, such as the last
				    // key in the string, takes the rest of the string.
				    if (t >= 0) {
					    if (t2 >= 0)
						    val = strPos.Substring(t, t2 - t);
					    else
						    val = strPos.Substring(t);
				    } else {
					   // A null return means the key or its "=" is absent. getValueFromStrPos
					   // turns that null into 0.
					   val = null;
				    }
			    } else {
				    val = null;
			    }
		    } else {
			    val = null;
		    }
		    return val;
	    }

	    static public float getValueFromStrPos(String strPos, String var) {
		    float val;
		    String strVal = getStrValueFromStrPos(strPos, var);
		    if (var.ToLower().Equals("page=") && strVal != null) {
			    if (strVal.ToLower().Equals("first")) {
				    val = 0;
			    } else if (strVal.ToLower().Equals("last")) {
				    // This large sentinel is clamped by convertePosicao to the document's page
				    // count.
				    val = 1000000000000000000;
			    } else {
				    val = (float)Convert.ToDouble(strVal);
			    }
		    } else {
			    val = (float)Convert.ToDouble(strVal);
		    }
		    return val;
	    }
    
        //Verifica se dois retângulos se sobrepõem.
        static public Boolean rectSobrepostos(Rectangle fieldRect2Test, Rectangle fieldRectSign)
        {
            // Each flag checks whether one edge coordinate of one rectangle lies inside the closed
            // span of the other. Flags 1 and 2 test the signature's edges against fieldRect2Test,
            // and flags 3 and 4 test the reverse, so rectangles that only touch count as
            // overlapping.
            Boolean hLimist_1, hLimist_2, hLimist_3, hLimist_4;
            Boolean vLimist_1, vLimist_2, vLimist_3, vLimist_4;

            // A pair such as (hLimist_1 && vLimist_1) means the signature's bottom-left corner
            // lies inside the tested rectangle.
            hLimist_1 = (fieldRect2Test.Left <= fieldRectSign.Left && fieldRectSign.Left <= fieldRect2Test.Right);
            vLimist_1 = (fieldRect2Test.Bottom <= fieldRectSign.Bottom && fieldRectSign.Bottom <= fieldRect2Test.Top);

            hLimist_2 = (fieldRect2Test.Left <= fieldRectSign.Right && fieldRectSign.Right <= fieldRect2Test.Right);
            vLimist_2 = (fieldRect2Test.Bottom <= fieldRectSign.Top && fieldRectSign.Top <= fieldRect2Test.Top);

            hLimist_3 = (fieldRectSign.Left <= fieldRect2Test.Left && fieldRect2Test.Left <= fieldRectSign.Right);
            vLimist_3 = (fieldRectSign.Bottom <= fieldRect2Test.Bottom && fieldRect2Test.Bottom <= fieldRectSign.Top);

            hLimist_4 = (fieldRectSign.Left <= fieldRect2Test.Right && fieldRect2Test.Right <= fieldRectSign.Right);
            // The last two terms catch a cross shape where no corner lies inside the other
            // rectangle. Example: test (0,0,100,10) and sign (40,-20,60,30) match through
            // hLimist_1, hLimist_2, vLimist_3 and vLimist_4.
            vLimist_4 = (fieldRectSign.Bottom <= fieldRect2Test.Top && fieldRect2Test.Top <= fieldRectSign.Top);

            //Testa se algum canto de um retângulo está dentro do outro ou se os retângulos se cruzam
            return (hLimist_1 && vLimist_1) || (hLimist_1 && vLimist_2) || (hLimist_2 && vLimist_2) || (hLimist_2 && vLimist_1) ||
                (hLimist_3 && vLimist_3) || (hLimist_3 && vLimist_4) || (hLimist_4 && vLimist_4) || (hLimist_4 && vLimist_3) ||
                (hLimist_1 && hLimist_2 && vLimist_4 && vLimist_3) ||
                (vLimist_2 && vLimist_1 && hLimist_3 && hLimist_4);
        }

	    //Pesquisa uma posição livre para a assinatura, sem sobrepor os campos de assinatura existentes.
	    static public float[] pesquisaPosicao(PdfStamper stp, String strPos, Single origemX, Single  origemY, Single  tamSignX, Single  tamSignY, Boolean firstPage, Boolean ignoreBlancFealds) {
            // A nonpositive size falls back to 270x50 points.
            Single signWidth = tamSignX;
            Single signHeight = tamSignY;
		    Rectangle pgRect = null;

		    //Ajusta o tamanho se tiverem mal definido.
		    if (tamSignX <= 0) signWidth = 270;
            if (tamSignY <= 0) signHeight = 50;

            // The obstacles are the signed fields, plus the blank signature fields unless
            // ignoreBlancFealds is set. All their widget positions are fetched once, before the
            // search starts.
            List<String> fieldNamesOut = stp.AcroFields.GetSignatureNames();
            if(!ignoreBlancFealds) {
                List<string> listaCixasBlancas = stp.Reader.AcroFields.GetBlankSignatureNames();
                fieldNamesOut.AddRange(listaCixasBlancas);
            }
		    // This array runs parallel to fieldNamesOut. A null entry means that name has no
		    // widget positions and is skipped.
		    IList<AcroFields.FieldPosition>[] fieldRectsOut = new IList<AcroFields.FieldPosition>[fieldNamesOut.Count];
		    Int32 t = 0;
		    foreach (String nameField in fieldNamesOut) {
			    IList<AcroFields.FieldPosition> IL = stp.AcroFields.GetFieldPositions(nameField);
			    fieldRectsOut[t++] = IL;
		    }

		    // Direction flags are substring tests on the lowercased spec. With no "first", the
		    // search starts at the last page and moves backward. "right" starts at the right edge
		    // and steps left, and "top" starts at the top and steps down. "pesqvert" walks columns
		    // instead of rows. For "_Last_Left_Bottom_PesqHori" the search runs from the last
		    // page, bottom-left corner, row by row.
		    Int32 ParaDireita =  (strPos.ToLower().IndexOf("first") < 0)?-1:1;
		    Int32 SentidoHorizontal = (strPos.ToLower().IndexOf("right") < 0) ? 1 : -1;
		    Int32 SentidoVertical =  (strPos.ToLower().IndexOf("top") < 0) ? 1 : -1;
            Int32 PesqHorizontal = (strPos.ToLower().IndexOf("pesqvert") < 0)?1:0;

		    Int32 pg_Desloc =  (ParaDireita<0)?stp.Reader.NumberOfPages: 1;
		    Int32 pg = pg_Desloc;
		    if(pg > 0 && pg <= stp.Reader.NumberOfPages)
			    pgRect = stp.Reader.GetPageSizeWithRotation(pg);
		    // A nonpositive origin becomes a 10-point margin from the starting corner. Example: on
		    // a 595-wide page, searching right to left with width 270, origemX = 595 - 270 - 10 =
		    // 315.
		    if (origemX <= 0) origemX = (SentidoHorizontal < 0)? pgRect.Right - signWidth - 10: pgRect.Left + 10;
		    if (origemY <= 0) origemY = (SentidoVertical < 0)? pgRect.Top - signHeight - 10: pgRect.Bottom + 10;

		    Rectangle signRect = new Rectangle(0,0);
		    // Each pass builds the candidate rectangle at the current origin. It stops at the
		    // first one that overlaps no obstacle widget on the current page.
		    while(pg > 0 && pg <= stp.Reader.NumberOfPages){
			    signRect.Left = origemX;
			    signRect.Right = signWidth + origemX;
			    signRect.Bottom = origemY;
			    signRect.Top = signHeight + origemY;
			    Boolean livre = true;
			    if(fieldRectsOut != null && fieldRectsOut.Length > 0){
				    Int32 q=0;
				    while( livre && q<fieldRectsOut.Length) {
					    IList<AcroFields.FieldPosition> IL = fieldRectsOut[q++];
					    if (IL != null){
						    Int32 w=0;
						    if(IL.Count >0){
							    // The loop walks every widget of one field while the spot is still
							    // free, comparing only widgets on the current page.
							    while( livre ){
								    if(IL[w].page == pg){
									    livre = !rectSobrepostos(signRect, IL[w].position);
								    }
								    w++;
								    if(w>=IL.Count)
									    break;
							    }
						    }
					    }
				    }
			    }
			    if (livre)
				    break;

			    // Row-wise search steps one width plus a 10-point gap along the row. When the next
			    // slot leaves the page, X resets to the starting edge and Y moves one row. When
			    // the rows run out, control falls through to the next page. Example: width 270 on
			    // a 595-wide page tries X=10 and X=290; X=570 overflows, so each row holds two
			    // slots.
			    if (PesqHorizontal == 1){
				    origemX += (signWidth+10)*SentidoHorizontal;
				    if(!((signWidth+10)+origemX > pgRect.Right || origemX-10 < pgRect.Left))
					    continue;

				    if (SentidoHorizontal < 0){
					    origemX = pgRect.Right - signWidth - 10;
				    }else{
					    origemX = pgRect.Left + 10;
				    }

				    origemY += (signHeight + 10)*SentidoVertical;
				    if(!((signHeight+10)+origemY > pgRect.Top || origemY-10 < pgRect.Bottom))
					    continue;
			    }else{
				    // Column-wise mirror of the row search: step along Y first, then reset Y and
				    // move one column in X.
				    origemY += (signHeight + 10)*SentidoVertical;
				    if(!((signHeight+10)+origemY > pgRect.Top || origemY-10 < pgRect.Bottom))
					    continue;
				    if (SentidoVertical < 0){
					    origemY = pgRect.Top - signHeight - 10;
				    }else{
					    origemY = pgRect.Bottom + 10;
				    }
				    origemX += (signWidth+10)*SentidoHorizontal;
				    if(!((signWidth+10)+origemX > pgRect.Right || origemX-10 < pgRect.Left))
					    continue;
			    }

			    // Moves to the next page in the search direction and resets the origin to the
			    // starting corner. If pg leaves the valid range, pgRect keeps the previous page
			    // and the while condition ends the search.
			    pg += ParaDireita;
			    if(pg > 0 && pg <= stp.Reader.NumberOfPages)
				    pgRect = stp.Reader.GetPageSizeWithRotation(pg);// Caso seja possível uma nova página.

			    if (SentidoHorizontal < 0){
				    origemX = pgRect.Right - signWidth - 10;
			    }else{
				    origemX = pgRect.Left + 10;
			    }

			    if (SentidoVertical < 0){
				    origemY = pgRect.Top - signHeight - 10;
			    }else{
				    origemY = pgRect.Bottom + 10;
			    }
		    }
		    float[] ret;
		    if (pg > 0 && pg <= stp.Reader.NumberOfPages){
			    ret = new float[5];
			    ret[0] = pg;
			    ret[1] = origemX;
			    ret[2] = origemY;
			    ret[3] = signWidth+origemX;
			    ret[4] = signHeight+origemY;
		    }else{
			    // When no free spot exists on any page, the result falls back to the starting
			    // corner of the first page in search order, even though that spot overlaps
			    // something.
			    pg = (ParaDireita>0)?1:stp.Reader.NumberOfPages;
			    if(pg > 0 && pg <= stp.Reader.NumberOfPages)
				    pgRect = stp.Reader.GetPageSizeWithRotation(pg);
			    origemX = (SentidoHorizontal < 0)? pgRect.Right - signWidth - 10: pgRect.Left + 10;
			    origemY = (SentidoVertical < 0)? pgRect.Top - signHeight - 10: pgRect.Bottom + 10;

			    ret = new float[5];
			    ret[0] = pg;
			    ret[1] = origemX;
			    ret[2] = origemY;
			    ret[3] = signWidth+origemX;
			    ret[4] = signHeight+origemY;

		    }

		    return ret;
	    }

        // verifica se a posição existe
        static public float[] verificaPosicao(String pathIn, float signPosX, float signPosY, Boolean hasPosXY, Int32 sector, Boolean smallSign, Boolean firstPage, Boolean ignoreFields)
        {
            // The position spec is fixed to the default here, so the search always starts on the
            // last page, bottom-left.
            String posSign = "_Last_Left_Bottom_PesqHori";
            float[] newPositions;
            //Antes de efetuar a assinatura, vamos verificar se a posição que estamos tentando escrever a assinatura está sobreposta a outras assinaturas, caso esteja ocorrendo, alterar a posição da assinatura.
            MemoryStream memoStream = new MemoryStream();
            // The stamper writes to a MemoryStream. It exists only so pesquisaPosicao can query
            // pages and fields; nothing is saved to disk.
            PdfReader pdfReader = new PdfReader(pathIn);
            PdfStamper pdfStamper = new PdfStamper(pdfReader, memoStream);
            float height;
            if (smallSign == true){
                height = 45;
            }else{
                height = 90;
            }
            float X = signPosX;
            float Y = signPosY;
            Rectangle requestedPage = pdfStamper.Reader.GetPageSizeWithRotation(1);
            // Inputs are fractions of page 1's size, with Y measured from the top, hence 1 -
            // signPosY. Example: 0.5 and 0.25 on a 595x842 page give origin (297.5, 631.5). When
            // hasPosXY is false, 0 is passed and the search picks its corner. The width is 178
            // points and the height is 45 or 90.
            newPositions = DotNetFuncs.pesquisaPosicao(pdfStamper, posSign, hasPosXY ? signPosX * requestedPage.Right : 0, hasPosXY ? (1 - signPosY) * requestedPage.Top : 0, 178, height, firstPage, ignoreFields);
            if (newPositions != null)
            {
                Rectangle pageSize = pdfStamper.Reader.GetPageSizeWithRotation(1);
                float pageWidth = pageSize.Right;
                float pageHeight = pageSize.Top;
                // Converts the found corner back to fractions of page 1, with Y counted from the
                // top; the multiply by 1000 and divide by 1000 cancel out. Example: left 315 on a
                // 595-wide page gives 0.529. The page number found by the search is not returned.
                X = ((newPositions[1] * 1000) / pageWidth) / 1000;
                Y = 1 - ((newPositions[2] * 1000) / pageHeight) / 1000;
            }
		    float[] backToUser = new float[2];
		    backToUser[0] = X;
		    backToUser[1] = Y;
		    if(pdfStamper != null)
			    pdfStamper.Close();
		    if(pdfReader != null)
			    pdfReader.Close();
		    if(memoStream != null)
			    memoStream.Close();
		    return backToUser;

        }

        /// <summary>
        /// Returns [left, bottom, right, top] for sector cells numbered from 1, three columns per
        /// row and counting down from the top. Small signatures use 36 cells (12 rows, 45 high);
        /// large ones use 18 cells (6 rows, 90 high). The column width is (page_width - 60) / 3.
        /// </summary>
        static public float[] computeSigLocationFromSector(bool m_small_signature, double page_height, double page_width, Int32 sector){
            float[] sigLocation = new float[4];
            float height;
            Int32 numRects;
            if (m_small_signature){
                numRects = 36;
                height = 45;
            }else{
                numRects = 18;
                height = 90;
            }
            Double rows = numRects / 3.0;
            Double width = (page_width - 60) / 3.0;

            sigLocation[0] = 30; // left lower corner
            sigLocation[2] = 30; // right upper corner
            if (sector < (numRects - 2)){
                Int32 v = sector/3;
                // Sectors 1-3 give down=1 and 4-6 give down=2, so each group of three fills one
                // row. The last row gets no offset at all, which equals (rows - down) = 0 anyway.
                Int32 down = sector % 3 == 0 ? v : v+1;
                float offset_y = (float)((rows - down) * (page_height - 2 * 40) / rows);
                sigLocation[1] += offset_y;
                sigLocation[3] += offset_y;
            }

            // Remainder 1 is the left column at x=30, remainder 2 the middle, and remainder 0 the
            // right. Example: large signature on a 595x842 page, sector 5 gives width 178.33 and
            // offset_y (6-2)*762/6 = 508. The rectangle is left 208.33, bottom 564, right 386.67,
            // top 654.
            Int32 column = sector % 3;
            if (column == 2){
                float offset_x = (float)width;
                sigLocation[0] += offset_x;
                sigLocation[2] += offset_x;
            }
            if (column == 0){

                Double offset_x = 2 * width;
                sigLocation[0] += (float)offset_x;
                sigLocation[2] += (float)offset_x;
            }
            sigLocation[1] += 56; // Adjust up along frame.

            sigLocation[2] += (Single)width;
            sigLocation[3] += 16 + height +40;
            return sigLocation;
        }

        /// <summary>
        /// Returns 0 when no certificate is given and 1 after a successful signature; any failure
        /// is rethrown after cleanup. The steps are: open the input, create an append-mode signing
        /// stamper, set up the appearance and an ETSI.CAdES.detached dictionary, and reserve the
        /// Contents slot. Then the external encoding of the range stream is written in.
        /// </summary>
        static public Int32 SignHashed(String fileNameIn, String fileNameOut, Boolean assVisivel, X509Certificate2 cardSig, ValueType dateSign, Boolean withTimeStamp, String[] tsaUrlsToAdd, Int32 tsaTimeOut, String pathImgAssin, String pathImgFundo, PdfSignatureAppearance.RenderingMode signRender, String posSign, String fieldName, String motivo2Sign, String localizacaoOfSigner)
        {

            X509Certificate2 cert;
            // The signer certificate is rebuilt from cardSig; with none, nothing is opened or
            // written.
            if (cardSig != null)
                cert = new X509Certificate2(cardSig);
            else
                cert = null;
            if (cert == null){
                return 0;
            }
            
           FileStream fout = null;
            PdfReader reader = null ;
            PdfStamper stp = null;
            PdfSignatureAppearance sap = null;
            CryptoStandard sigtype = CryptoStandard.CADES;
            try{
                // The input is read fully into memory before fileNameOut is created with
                // FileMode.Create. So both paths may name the same file without the source being
                // truncated before it is read.
                reader = new PdfReader(File.ReadAllBytes(fileNameIn));

                fout = new FileStream(fileNameOut, FileMode.Create);

                // Append mode writes an incremental update, keeping earlier revisions and their
                // signatures byte for byte.
                stp = PdfStamper.CreateSignature(reader, fout, '\0', null, true);

                sap = stp.SignatureAppearance;

                // dateSign is a boxed value. Anything other than a DateTime makes this cast throw
                // InvalidCastException.
                if (dateSign != null)
                    sap.SignDate = (DateTime)dateSign;
                else
                    sap.SignDate = DateTime.Now;

                if(!String.IsNullOrEmpty(motivo2Sign))
                    sap.Reason = motivo2Sign;

                if(!String.IsNullOrEmpty(localizacaoOfSigner))
                    sap.Location = localizacaoOfSigner;

                sap.Acro6Layers = true;

                sap.SignatureRenderingMode = signRender;
                //iText sign viabilizando outras informações no campo de assinatura
                if (assVisivel){
                    Rectangle rectAss;
                    int page;
                    float[] fTextPos;
                    // encontraPosicao may rewrite fieldName through the ref parameter, and that
                    // name is used when the field is set below.
                    if (posSign == null)
                        fTextPos = encontraPosicao(stp, "_Last_Left_Bottom_PesqHori", ref fieldName);
                    else
                        fTextPos = encontraPosicao(stp, posSign, ref fieldName);

                    // When no position is found, a 250x50 box at the origin of the last page is
                    // used.
                    if (fTextPos != null){
                        page = (Int32)fTextPos[0];
                        rectAss = new Rectangle(fTextPos[1], fTextPos[2], fTextPos[3], fTextPos[4]);
                    }else{
                        page = reader.NumberOfPages;
                        rectAss = new Rectangle(0,0,250,50);
                    }
                    // A name that matches an existing blank signature field is signed in place,
                    // keeping that field's own rectangle and page.
                    if(stp.AcroFields.GetBlankSignatureNames().IndexOf(fieldName) >=0)//Alteração para funcionar pdf do SEI
                        sap.SetVisibleSignature(fieldName);
                    else
                        sap.SetVisibleSignature(rectAss, page, fieldName);

                    if (pathImgAssin!= null && pathImgAssin.Length > 0)
                        sap.SignatureGraphic = iTextSharp.text.Image.GetInstance(pathImgAssin);

                    if (pathImgFundo!= null && pathImgFundo.Length > 0){
                        sap.Image = iTextSharp.text.Image.GetInstance(pathImgFundo);
                        sap.ImageScale = 0;
                    }
                }

                //Cria o certificado Bouncy Castle a partir do certificado X509Certificate2
                X509CertificateParser cp = new X509CertificateParser();
                // The chain holds only the signer's certificate, converted to BouncyCastle form
                // from its raw DER bytes.
                Org.BouncyCastle.X509.X509Certificate[] chain = new Org.BouncyCastle.X509.X509Certificate[1];
                chain[0] = cp.ReadCertificate(cert.RawData);
                
                //Set the certificate in the signature appereance.
                sap.Certificate = chain[0];

                //Add information to the sign appereance.
                sap.AddDeveloperExtension(PdfDeveloperExtension.ESIC_1_7_EXTENSIONLEVEL2);
                sap.SignatureCreator = "LORRIRIA";
                sap.Contact = "App LORRIRIA";
                sap.ReasonCaption = "Motivo: ";
                sap.LocationCaption = "Local: ";

                PdfSignature dic;
                PdfName format = PdfName.ETSI_CADES_DETACHED;
                // The dictionary copies reason, location, creator and contact from the appearance.
                // Its Name is the CN field of the certificate subject, and Cert is the raw
                // certificate.
                dic = new PdfSignature(PdfName.ADOBE_PPKMS, format);
                if (sap.Reason != null)
                    dic.Reason = sap.Reason;
                if (sap.Location != null)
                    dic.Location = sap.Location;
                dic.SignatureCreator = sap.SignatureCreator;
                if (sap.Contact != null)
                    dic.Contact = sap.Contact;
                // A zero-tick date falls back to the current time.
                if(sap.SignDate != new DateTime(0L))
                    dic.Date = new PdfDate(sap.SignDate);                    
                else
                    dic.Date = new PdfDate(); // time-stamp it now
                dic.Name = CertificateInfo.GetSubjectFields(chain[0]).GetField("CN");
                dic.Cert = cert.RawData;
                sap.CryptoDictionary = dic;

                ICrlClient crlClient = null;
                ICollection<byte[]> crlBytes = null;
                ICollection<ICrlClient> crlList = null;
                IOcspClient ocspClient = null;

                int k = 0;
                // The loop tries each certificate in the chain in turn and stops at the first one
                // for which ProcessCrl returns bytes.
                while (crlBytes == null && k < chain.GetLength(0)){
                    crlBytes = ProcessCrl(chain[k++], crlList);
                }
                int contentEstimated_temp = 0;
                if (crlBytes != null){
                    // The size estimate adds each CRL's length plus 10 bytes, and 4192 bytes each
                    // for OCSP and for a time-stamp. Example: time-stamp only gives 8192 + 4192 =
                    // 12384 bytes.
                    foreach (byte[] element in crlBytes){
                        contentEstimated_temp += element.Length + 10;
                    }
                }

                if (ocspClient != null){
                    contentEstimated_temp += 4192;
                }

                if (withTimeStamp){
                    contentEstimated_temp += 4192;
                }

                int contentEstimated = 8192;
                if (contentEstimated_temp > 0)
                    contentEstimated = 8192 + contentEstimated_temp;

                Dictionary<PdfName, int> exc = new Dictionary<PdfName, int>();
                // The slot is twice the byte count plus 2, because Contents is written as a hex
                // string inside angle brackets. For 12384 bytes that is 24770 characters.
                exc.Add(PdfName.CONTENTS, contentEstimated * 2 + 2);
                // PreClose writes the document with the placeholder and fixes the byte ranges. It
                // must come before GetRangeStream.
                sap.PreClose(exc);

                Stream s = sap.GetRangeStream();
                // The range stream yields every output byte except the reserved Contents slot; the
                // returned encoding signs exactly those bytes.
                byte[] encoding = getSreamEncodingSign(s, cert, withTimeStamp, tsaUrlsToAdd, tsaTimeOut, sigtype, crlBytes);

                if (contentEstimated < encoding.Length)
                    throw new IOException("Espaço reservado insuficiente");

                // Padding to exactly contentEstimated bytes makes the hex string fill the reserved
                // slot. Close expects a Contents value of that length.
                byte[] paddedSig = new byte[contentEstimated];
                for (int i = 0; i < contentEstimated; ++i)
                    paddedSig[i] = 0;
                Array.Copy(encoding, paddedSig, encoding.Length);

                PdfDictionary dic2 = new PdfDictionary();
                dic2.Put(PdfName.CONTENTS, new PdfString(paddedSig).SetHexWriting(true));
                sap.Close(dic2);
                
                return 1;
            } catch (Exception e) {
                // On failure this tries to finish the appearance and stamper so the output stream
                // is released, ignoring secondary errors, and then rethrows the original
                // exception.
                try {
                    if (sap != null){
                        if(sap.IsPreClosed() == false)
                            sap.PreClose(null);
                        sap.Close(null);
                    }
                    if (stp != null) {
                        stp.Close();
                    }
                    if (fout != null)
                    {
                        fout.Flush();
                    }
                }catch (Exception){} 
                throw e;
            } finally{
                // Runs on success and failure alike, closing the reader and output stream.
                if (reader != null)
                    reader.Close();
                if (fout != null)
                    fout.Close();
                GC.Collect();
            }
        }
        
	    /// <summary>
	    /// Overload with no time-stamp or TSA, the default position spec and no preset field name.
	    /// </summary>
	    static public Int32 SignHashed(String fileNameIn, String fileNameOut, Boolean assVisivel, X509Certificate2 cardSig, ValueType dateSign, String pathImgAssin, String pathImgFundo, PdfSignatureAppearance.RenderingMode signRender, String motivo2Sign, String localizacaoOfSigner) {
		    return SignHashed(fileNameIn, fileNameOut, assVisivel, cardSig, dateSign, false, null, 0, pathImgAssin, pathImgFundo, signRender, "_Last_Left_Bottom_PesqHori", null, motivo2Sign, localizacaoOfSigner);
	    }

        /// <summary>
        /// descricao picks NAME_AND_DESCRIPTION or DESCRIPTION. No images are used and the call
        /// delegates with the default spec and no time-stamp.
        /// </summary>
        static public Int32 SignHashed(String fileNameIn, String fileNameOut, Boolean assVisivel, Boolean descricao, X509Certificate2 cardSig, ValueType dateSign, String motivo2Sign, String localizacaoOfSigner) {

            PdfSignatureAppearance.RenderingMode signRender = (descricao) ? PdfSignatureAppearance.RenderingMode.NAME_AND_DESCRIPTION : PdfSignatureAppearance.RenderingMode.DESCRIPTION;

            return SignHashed(fileNameIn, fileNameOut, assVisivel, cardSig, dateSign, false, null, 0, null, null, signRender, "_Last_Left_Bottom_PesqHori", null, motivo2Sign, localizacaoOfSigner);
        }

        static public Int32 SignHashed(String fileNameIn, String fileNameOut, Boolean assVisivel, Boolean descricao, X509Certificate2 cardSig, ValueType dateSign, Boolean withTimeStamp, String[] tsaUrlsToAdd, Int32 tsaTimeOut, String pathImgAssin, String pathImgFundo, String posiSign, String fieldName, String motivo2Sign, String localizacaoOfSigner) {

            PdfSignatureAppearance.RenderingMode signRender;
            // The rendering mode depends on two things: descricao, and whether a signature image
            // path is given. Both give GRAPHIC_AND_DESCRIPTION, image only gives GRAPHIC,
            // description only gives NAME_AND_DESCRIPTION, and neither gives DESCRIPTION.
            if (descricao)
            {
                if (pathImgAssin != null && pathImgAssin.Length > 0)
                    signRender = PdfSignatureAppearance.RenderingMode.GRAPHIC_AND_DESCRIPTION;
                else
                    signRender = PdfSignatureAppearance.RenderingMode.NAME_AND_DESCRIPTION;
            }else{
                if (pathImgAssin != null && pathImgAssin.Length > 0)
                    signRender = PdfSignatureAppearance.RenderingMode.GRAPHIC;
                else
                    signRender = PdfSignatureAppearance.RenderingMode.DESCRIPTION;
            }

            return SignHashed(fileNameIn, fileNameOut, assVisivel, cardSig, dateSign, withTimeStamp, tsaUrlsToAdd, tsaTimeOut, pathImgAssin, pathImgFundo, signRender, posiSign, fieldName, motivo2Sign, localizacaoOfSigner);
        }

        static public Int32 SignHashed(String fileNameIn, String fileNameOut, Boolean assVisivel, Boolean descricao, X509Certificate2 cardSig, ValueType dateSign, String pathImgAssin, String motivo2Sign, String localizacaoOfSigner) {

            PdfSignatureAppearance.RenderingMode signRender;
            // Same mode mapping as the previous overload, with the default spec, no background
            // image and no time-stamp.
            String posiSign = "_Last_Left_Bottom_PesqHori";
            if (descricao){
                if (pathImgAssin != null && pathImgAssin.Length > 0)
                    signRender = PdfSignatureAppearance.RenderingMode.GRAPHIC_AND_DESCRIPTION;
                else
                    signRender = PdfSignatureAppearance.RenderingMode.NAME_AND_DESCRIPTION;
            }else{
                if (pathImgAssin != null && pathImgAssin.Length > 0)
                    signRender = PdfSignatureAppearance.RenderingMode.GRAPHIC;
                else
                    signRender = PdfSignatureAppearance.RenderingMode.DESCRIPTION;
            }

            return SignHashed(fileNameIn, fileNameOut, assVisivel, cardSig, dateSign, false, null, 0, pathImgAssin, null, signRender, posiSign, null, motivo2Sign, localizacaoOfSigner);
        }

        //Remove um field do arquivo PDF.
	    static public Int32 deleteField (String fileNameIn, String fileNameOut, String fieldName) {
		    FileStream FStmOut=null;
		    PdfStamper pdfStamper=null;
		    PdfReader pdfReader=null;
		    try {
			    pdfReader = new PdfReader(File.ReadAllBytes(fileNameIn));

			    FStmOut = new FileStream(fileNameOut, FileMode.Create);

			    // This stamper is not in append mode, so the output is a full rewrite rather than
			    // an incremental update. The field is removed only when it has widget positions; a
			    // missing name still produces a copy and returns 1.
			    pdfStamper = new PdfStamper(pdfReader, FStmOut);

			    IList<AcroFields.FieldPosition> positions = null;
			    positions = pdfStamper.AcroFields.GetFieldPositions(fieldName);
			    if (positions != null) {
				    pdfStamper.AcroFields.RemoveField(fieldName);
			    }
			    pdfStamper.Close();
		    } catch (Exception e) {
			    try{
				    if (pdfStamper != null) {
					    pdfStamper.Close();
				    }
				    pdfReader.Close();
				    if (FStmOut != null) {
					    FStmOut.Flush();
				    }
			    }catch (Exception){} 
			    throw e;
		    } finally{
			    if (pdfReader != null)
                    pdfReader.Close();
			    if (FStmOut != null)
                    FStmOut.Close();
			    GC.Collect();
		    }
            return 1;

	    }


	    /// <summary>
	    /// True only when the exact name has widget positions. Reader errors propagate after the
	    /// reader is closed.
	    /// </summary>
	    static public Boolean hasField(String fileNameIn, String fieldName) {
		    PdfReader reader=null;
		    IList<AcroFields.FieldPosition> positions = null;
		    try{
			    reader = new PdfReader(fileNameIn);
			    positions = reader.AcroFields.GetFieldPositions(fieldName);
		    } catch (Exception e) {
			    try {
				    reader.Close();
			    }catch (Exception){}
			    throw e;
		    } finally{
			    if (reader != null)
				    reader.Close();
			    GC.Collect();
		    }

		    return positions != null;
	    }

        //Retorna a página(0..n) e a posição (left, bottom, right, top) de um field do arquivo PDF.
        static public float[] getPositionByFieldPosiName(String fileNameIn, String fieldName) {
            // Opens the file just for this query. The case-corrected name found by the reader
            // overload stays local and does not reach the caller.
            PdfReader reader=null;
            float[] fTextPos = null;
            try{
                reader = new PdfReader(fileNameIn);
                fTextPos = getPositionByFieldPosiName(reader, ref fieldName);
            } catch (Exception e) {
                try {
                    reader.Close();
                }catch (Exception){}
                throw e;
            } finally {
                if (reader != null)
                    reader.Close();
                GC.Collect();
            }
            return fTextPos;
        }

        //Retorna a página(0..n) e a posição (left, bottom, right, top) de um field do arquivo PDF.
        static public float[] getPositionByFieldPosiName(PdfReader reader, ref String fieldName){
            float[] fTextPos = null;
            // Exact lookup first. Failing that, the blank and then the signed signature names are
            // compared trimmed and uppercased. On a match the caller's name is replaced by the
            // stored spelling so later calls by that name succeed.
            IList<AcroFields.FieldPosition> positions = reader.AcroFields.GetFieldPositions(fieldName);
            if (positions == null){
                ArrayList finded = new ArrayList();
                finded.AddRange(reader.AcroFields.GetBlankSignatureNames());
                finded.AddRange(reader.AcroFields.GetSignatureNames());
                foreach (String sigField in finded){
                    if (positions == null && sigField != null && sigField.Trim().ToUpper().Equals(fieldName.Trim().ToUpper())){
                        positions = reader.AcroFields.GetFieldPositions(sigField);
                        if (positions != null){
                            //É necessário para dar um replace e tudo funcionar se houver diferença de Caixa alta/baixa em algum caracter.
                            fieldName = sigField;
                            break;
                        }
                    }
                }
            }

            if (positions != null && positions.Count > 0)
            {
                // Only the first widget is used. Entries 0-4 are page, left, bottom, right and
                // top; entry 5 is the page count, and entries 6-7 are that page's rotated width
                // and height (Right and Top).
                fTextPos = new float[8];
                fTextPos[0] = positions[0].page;
                fTextPos[1] = positions[0].position.Left;
                fTextPos[2] = positions[0].position.Bottom;
                fTextPos[3] = positions[0].position.Right;
                fTextPos[4] = positions[0].position.Top;
                fTextPos[5] = reader.NumberOfPages;
                fTextPos[6] = reader.GetPageSizeWithRotation(positions[0].page).Right;
                fTextPos[7] = reader.GetPageSizeWithRotation(positions[0].page).Top;
            }
            return fTextPos;
        }

        //Obtém um nome ainda não usado para um campo de assinatura.
        static public String GetSignFieldName(PdfStamper pdfStamper)
        {
            // Returns "Assinatura" if that name is free. Otherwise it counts up from 2 to the
            // first unused ordinal form. Example: if "Assinatura" and "2ª Assinatura" exist, the
            // result is "3ª Assinatura". A null stamper returns the base name.
            String fieldNameLimits = "Assinatura";
            Int32 contador = 1;
            if (pdfStamper != null && pdfStamper.Reader.AcroFields.GetFieldPositions(fieldNameLimits) != null)
            {
                do
                    contador++;
                while (pdfStamper.Reader.AcroFields.GetFieldPositions(contador + "ª " + fieldNameLimits) != null);
                fieldNameLimits = contador + "ª " + fieldNameLimits;
            }
            return fieldNameLimits;
        }

        static public Int32 insertSignField(String fileNameIn, String fileNameOut, String posSign, String fieldName) {
            
            String sigFieldName = fieldName;

            FileStream FStmOut = null;
            PdfReader pdfReader = null;
            PdfStamper pdfStamper = null;
            try{
                pdfReader = new PdfReader(File.ReadAllBytes(fileNameIn));

                FStmOut = new FileStream(fileNameOut, FileMode.Create);

                // Append mode keeps earlier revisions. Errors propagate, while the finally block
                // still closes the stamper, reader and stream.
                pdfStamper = new PdfStamper(pdfReader, FStmOut, '\0', true);

                float[] fTextPos = null;
                if (posSign == null)
                    fTextPos = encontraPosicao(pdfStamper, "_Last_Left_Bottom_PesqHori", ref sigFieldName);
                else
                    fTextPos = encontraPosicao(pdfStamper, posSign, ref sigFieldName);
                int page;
                Rectangle signRect;
                if (fTextPos != null){
                    page = (Int32)fTextPos[0];
                    signRect = new Rectangle(fTextPos[1], fTextPos[2], fTextPos[3], fTextPos[4]);
                }else{
                    page = pdfReader.NumberOfPages;
                    signRect = new Rectangle(0, 0, 250, 50);
                }
                //Create fields
                //sig:         the name of the signature field
                //signRect:    a Rectangle with the location of the field in the page
                //page:        the page to add the field. 

                PdfFormField signature = PdfFormField.CreateSignature(pdfStamper.Writer);
                signature.SetWidget(signRect, null);
                signature.Flags = PdfAnnotation.FLAGS_PRINT;

                // The default appearance uses Helvetica at font size 0, which PDF treats as
                // auto-size, with black fill.
                String DA = "/Helv 0 Tf 0 g";
                signature.Put(PdfName.DA, new PdfString(DA));
                signature.FieldName = sigFieldName;
                signature.Page = page;
                // Adds an unsigned signature field with a printable widget on the chosen page.
                // SignHashed can later fill it by name.
                pdfStamper.AddAnnotation(signature, page);
            } finally {
                if (pdfStamper != null)
                    pdfStamper.Close();
                if (pdfReader != null)
                    pdfReader.Close();
                if (FStmOut != null)
                    FStmOut.Close();
                GC.Collect();
            }
            return 1;
        }

        static public ArrayList getSignFieldsNames(String fileNameIn, Boolean onlyBlank){
            PdfReader reader = null;
            ArrayList retorno = null;
            try {
                reader = new PdfReader(fileNameIn);
                List<String> assinaturas1;
                // Without onlyBlank the signed field names are returned. With it, blank fields
                // whose widgets overlap a signed field on the same page are dropped.
                if (onlyBlank)
                    assinaturas1 = reader.AcroFields.GetBlankSignatureNames();
                else
                    assinaturas1 = reader.AcroFields.GetSignatureNames();

                List<String> lista = assinaturas1;
                if(onlyBlank){
                    if(assinaturas1 != null && assinaturas1.Count > 0){
                        // The signed names, minus any that are also blank, are the set each blank
                        // field is compared against.
                        ArrayList assinaturas2 = new ArrayList(reader.AcroFields.GetSignatureNames());
                        if (assinaturas2 != null && assinaturas2.Count > 0){
                            foreach(String assBlank in assinaturas1){
                                assinaturas2.Remove(assBlank);
                            }
                            // Iterating over a copy lets names be removed from lista inside the
                            // loop.
                            foreach (String campo2a in new ArrayList(lista))
                            {
                                IList<AcroFields.FieldPosition> pos2a = reader.AcroFields.GetFieldPositions(campo2a);
                                foreach (String campo2b in assinaturas2)
                                {
                                    IList<AcroFields.FieldPosition> pos2b = reader.AcroFields.GetFieldPositions(campo2b);
                                    if (objetosSobrepostos(pos2a, pos2b))
                                    {
                                        lista.Remove(campo2a);
                                    }
                                }
                            }
                        }
                    }
                }
                // An empty result is returned as null, not as an empty list.
                if(lista != null && lista.Count >0) {
                    retorno = new System.Collections.ArrayList();
                    retorno.AddRange(lista);
                }
            } finally {
                if (reader != null)
                    reader.Close();
                GC.Collect();
            }
            return retorno;
        }

        /// <summary>
        /// True when any widget of the first field shares a page with, and overlaps, any widget of
        /// the second. Null or empty lists give false.
        /// </summary>
        static public Boolean objetosSobrepostos(IList<AcroFields.FieldPosition> posAcro1, IList<AcroFields.FieldPosition> posAcro2){

            if (posAcro1 != null && posAcro2!= null && posAcro1.Count > 0 && posAcro2.Count > 0){
                foreach (AcroFields.FieldPosition pos1 in posAcro1)
                {
                    foreach (AcroFields.FieldPosition pos2 in posAcro2)
                    {
                        if(pos1.page == pos2.page && rectSobrepostos(pos1.position, pos2.position))
                            return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Verifica se existe alguma assinatura digital válida na última revisão que cubra todo o documento.
        /// </summary>
        /// <param name="ignoreCheck">O formado é vetor de strings separados por virgula</param>
        static public bool isSigned(String fileName, String ignoreCheck)
        {
            PdfReader reader = null;
            AcroFields af;
            bool assinado = false;
            try
            {
                // ignoreCheck is tested with case-insensitive substring searches, so any text
                // containing "Revision" or "CoversWholeDocument" disables that check.
                Boolean ignoreCheckRevision = false, ignoreCheckCover = false;
                if (ignoreCheck != null)
                {
                    ignoreCheckRevision = (ignoreCheck.ToUpper().Contains("Revision".ToUpper()));
                    ignoreCheckCover = (ignoreCheck.ToUpper().Contains("CoversWholeDocument".ToUpper()));
                }
                reader = new PdfReader(fileName);
                af = reader.AcroFields;

                AcroFieldsHelper afHelper = new AcroFieldsHelper(af, reader);

                List<String> names = af.GetSignatureNames();

                if (af != null && names != null)
                {
                    // Every signature is checked, and one that passes verification, is in the
                    // latest revision and covers the whole document is enough. A later failure
                    // does not reset the result to false.
                    for (Int32 k = 0; k < names.Count; ++k)
                    {
                        try
                        {
                            String name = names[k];
                            CustomPdfPKCS7 pkcs7 = afHelper.VerifySignature(name);
                            if (pkcs7 != null)
                            {
                                if (pkcs7.Verify())
                                {
                                    // A revision equal to TotalRevisions means nothing was
                                    // appended after that signature.
                                    if (af.GetRevision(name) == af.TotalRevisions || ignoreCheckRevision)
                                    {
                                        if (af.SignatureCoversWholeDocument(name) || ignoreCheckCover)
                                        {
                                            assinado = true;
                                        }
                                    }
                                }
                            }
                        }
                        catch (Org.BouncyCastle.Security.SecurityUtilityException e)
                        {
                            // An unrecognised algorithm counts as signed; any other security error
                            // is rethrown.
                            if (e.Message.ToLower().Contains("not recognised"))
                            {//tipo de assinatura não reconhecido não deveria ser sempre considerado como não assinado
                                assinado = true;
                            }
                            else throw e;
                        }
                    }
                }
                GC.Collect();
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            return assinado;
        }
    
        //Retorna o número de páginas e, se pedido, a orientação (1 = paisagem), a largura e a altura da página indicada.
        static public unsafe Int32 numPaginasPdf(String fileNameIn, Int32 paginaArg, Int32* dim) {
            // dim must point to at least three ints. They are filled only when paginaArg is
            // nonzero and dim is non-null, with the page clamped to 1..count.
            Int32 pgArg = paginaArg;
            PdfReader reader=null;
            Rectangle rect;
            Int32 numPaginas = 0;
            try{
                reader = new PdfReader(fileNameIn);
                numPaginas = reader.NumberOfPages;
                if (paginaArg != 0 && dim != null) {
                    pgArg = (paginaArg <= numPaginas)?pgArg:numPaginas;
                    pgArg = (pgArg >= 1)?pgArg:1;
                    rect = reader.GetPageSizeWithRotation(pgArg);
                    // The result is 1 when the rotated page is wider than tall. Example: landscape
                    // A4 gives {1, 842, 595}, with sizes truncated to whole points.
                    Int32 retRot = (rect.Width>rect.Height) ? 1:0;
                    dim[0] = retRot;
                    dim[1] = (Int32)rect.Width;
                    dim[2] = (Int32)rect.Height;
                }
            } finally {
                if (reader != null)
                    reader.Close();
                GC.Collect();
            }

            return numPaginas;
        }

	    /// <summary>
	    /// Returns only the page count, since page 0 and a null pointer skip the dimension output.
	    /// </summary>
	    static public unsafe Int32 numPaginasPdf(String fileNameIn) {
		    return numPaginasPdf (fileNameIn, 0, null);
	    }
    }
}
