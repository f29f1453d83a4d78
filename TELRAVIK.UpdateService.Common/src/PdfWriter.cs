/*
 * Lays out report content on PdfSharp pages using a drawing cursor: xOffset is the current indent,
 * and yOffset is the vertical position where the next item goes. Before each text, line or image
 * is drawn, its height is estimated and a new page is started if it would pass the bottom limit.
 * After drawing, yOffset moves down by that height plus a small gap. Fonts are looked up by
 * FileWriterStyle, and several styles share a font object. WriteToFile saves the document, and
 * DisposeMembers releases it.
 */
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using PdfSharp.Pdf;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace TELRAVIK.UpdateService.Common
{
    public class PdfWriter : AstDisposable, IFileWriter
    {
        /// <summary>
        /// Used both as the indent step and as the space kept above and below the content on each
        /// page.
        /// </summary>
        private const int indentSize = 15;
        PdfDocument document;
        PdfPage page;
        XGraphics gfx;
        Dictionary<FileWriterStyle, XFont> fontList;
        XPen thickPen;
        XPen thinPen;
        /// <summary>
        /// Vertical cursor in points. It is reset to indentSize on every new page and only grows
        /// within a page.
        /// </summary>
        int yOffset;
        int xOffset;
        /// <summary>
        /// Gap added after every drawn item and to each measured line height.
        /// </summary>
        int margin;

        public PdfWriter()
        {
            // Called before any XFont is created below, so font lookups can be resolved.
            PdfFontResolver.Register();
            document = new PdfDocument();
            AddNewPage();

            fontList = new Dictionary<FileWriterStyle, XFont>();
            fontList[FileWriterStyle.Small] = new XFont("Microsoft Sans Serif", 8);
            fontList[FileWriterStyle.Normal] = new XFont("Microsoft Sans Serif", 10, XFontStyleEx.Regular);
            fontList[FileWriterStyle.LargeBold] = new XFont("Microsoft Sans Serif", 16, XFontStyleEx.Bold);
            fontList[FileWriterStyle.NormalItalic] = new XFont("Microsoft Sans Serif", 10, XFontStyleEx.Italic);
            fontList[FileWriterStyle.Underlined] = new XFont("Microsoft Sans Serif", 10, XFontStyleEx.Underline);
            fontList[FileWriterStyle.Header] = new XFont("Microsoft Sans Serif", 12, XFontStyleEx.Bold);
            // Description, Url and Notification point to the same XFont objects as Normal,
            // Underlined and NormalItalic, so they render identically.
            fontList[FileWriterStyle.Description] = fontList[FileWriterStyle.Normal];
            fontList[FileWriterStyle.Url] = fontList[FileWriterStyle.Underlined];
            fontList[FileWriterStyle.Notification] = fontList[FileWriterStyle.NormalItalic];

            thickPen = new XPen(XColors.Black, 2);
            thinPen = new XPen(XColors.Black, 0.5);

            // Content starts one indent step from the left edge, while DecreaseIndent can later
            // bring it down to 0.
            xOffset = indentSize;
            margin = 2;
        }

        protected override void DisposeMembers()
        {
            base.DisposeMembers();
            AstDisposable.Dispose(document);
        }

        /// <summary>
        /// Every later draw call goes through gfx, so replacing it here moves all drawing to the
        /// new page. xOffset is not touched, so indentation carries over across pages.
        /// </summary>
        private void AddNewPage()
        {
            page = document.AddPage();
            gfx = XGraphics.FromPdfPage(page);
            yOffset = indentSize;
        }

        private void AddNewPageIfHeightExceeded(string text, FileWriterStyle textStyle)
        {
            AddNewPageIfHeightExceeded(GetTextHeight(text, textStyle));
        }

        private void AddNewPageIfHeightExceeded(int newContentHeight)
        {
            if (IsHeightExceeded(newContentHeight))
                AddNewPage();
        }

        /// <summary>
        /// For example, on a page 842 high, a yOffset of 820 plus content 10 high gives 830, which
        /// is more than 842 - 15 = 827, so a new page is started.
        /// </summary>
        private bool IsHeightExceeded(int newContentHeight)
        {
            //Margins - indent size above and below the page's content.
            return yOffset + newContentHeight > page.Height - indentSize;
        }

        private int GetTextHeight(string text, FileWriterStyle textStyle)
        {
            //The ratio of text width to content width is calculated.
            //The code below determines the number of lines dedicated for the given text
            var size = gfx.MeasureString(text, fontList[textStyle]);
            // fillRatio is the measured width of the text as one line divided by the width
            // available at the current indent.
            double fillRatio = size.Width / (page.Width - 2*xOffset);

            // A ratio under 0.49 counts as one line. Above that, Convert.ToInt32 rounds 1 + (ratio
            // - 0.49), so 1.2 gives 1.71, which rounds to 2 lines. The result is the rounded
            // single-line height plus margin, times the number of lines.
            int lines = (fillRatio < 0.49) ? 1 : Convert.ToInt32(1 + (fillRatio - 0.49));
            //The measure height is converted to an integer and then the number of lines is multiplied
            return Convert.ToInt32(size.Height + margin)*lines;

        }

        public void WriteToFile(string filename)
        {
            document.Save(filename);
        }

        /// <summary>
        /// An indent step is added only while the new offset would stay less than the page width.
        /// Otherwise the call does nothing.
        /// </summary>
        public void IncreaseIndent()
        {
            //If the increased indent exceeds the document width then keep at same indent level
            if (xOffset + indentSize < page.Width)
                xOffset += indentSize;
        }

        /// <summary>
        /// Clamps at 0 instead of going negative, so xOffset can end up below its starting value of
        /// indentSize.
        /// </summary>
        public void DecreaseIndent()
        {
            //If decreased indent exceeds the minimum indent value (0) then start at 0
            if (xOffset - indentSize < 0)
                xOffset = 0;
            else
                xOffset -= indentSize;
        }

        public void DrawImageResource(Image image)
        {
            if (image == null)
                return;

            // The image is encoded as PNG into memory so PdfSharp can load it as an XImage.
            var imageStream = new System.IO.MemoryStream();
            image.Save(imageStream, System.Drawing.Imaging.ImageFormat.Png);
            var pdfImage = XImage.FromStream(imageStream);
            AddNewPageIfHeightExceeded(pdfImage.PixelHeight + margin);
            // The space reserved and the cursor advance use the pixel height, while the image is
            // drawn using the source Image's Width and Height.
            gfx.DrawImage(pdfImage, xOffset, yOffset, image.Width, image.Height);
            yOffset += pdfImage.PixelHeight + margin;
        }

        public void DrawDivisionLine(bool thick)
        {
            XPen pen;
            //This determines which pen type to use for the line
            if (thick)
                pen = thickPen;
            else
                pen = thinPen;

            // The space reserved before the page check and the cursor advance are both taken from
            // thickPen's width, whichever pen is chosen.
            AddNewPageIfHeightExceeded((int)thickPen.Width + margin);
            gfx.DrawLine(pen, xOffset, yOffset, page.Width - xOffset, yOffset);
            yOffset = yOffset + (int)thickPen.Width + margin;
        }

        public void DrawText(string text, FileWriterStyle textStyle)
        {
            DrawText(text, textStyle, false);
        }

        public void DrawText(string text, FileWriterStyle textStyle, bool bullet)
        {
            AddNewPageIfHeightExceeded(text, textStyle);

            gfx.DrawString(text, fontList[textStyle], XBrushes.Black, new XRect(xOffset, yOffset,
                page.Width - (2 * xOffset), fontList[textStyle].Height), XStringFormat.TopLeft);

            // Text drawn this way takes exactly one font line height, so long text is not wrapped
            // or measured.
            int incrementedHeight = fontList[textStyle].Height;

            if (bullet)
            {
                // The bullet is a short stroke 7 points left of the text, never closer than 2 to
                // the page edge. At xOffset 15 it runs from x 7 to 9, one point above the middle
                // of the line.
                int bulletOffset = xOffset - 7;
                if (bulletOffset < 2)
                    bulletOffset = 2;
                gfx.DrawLine(thickPen, bulletOffset - 1, yOffset + incrementedHeight/2 - 1, bulletOffset + 1, yOffset + incrementedHeight/2 - 1);
            }

            yOffset = yOffset + incrementedHeight + margin;
            
        }

        public void DrawParagraph(string text, FileWriterStyle textStyle)
        {
            DrawParagraph(text, textStyle, false);
        }

        public void DrawParagraph(string text, FileWriterStyle textStyle, bool bullet)
        {
            
            // The page break decision and the advance afterwards both use the estimate from
            // GetTextHeight.
            AddNewPageIfHeightExceeded(text, textStyle);

            // XTextFormatter wraps and justifies the text inside the indented width. A single
            // DrawString on gfx would not wrap.
            XTextFormatter textFormat = new XTextFormatter(gfx);
            textFormat.Alignment = XParagraphAlignment.Justify;
            //The width is reduced based on the indent offset, so that the text stays within the page bounds
            textFormat.DrawString(text, fontList[textStyle], XBrushes.Black, new XRect(xOffset, yOffset,
                page.Width - (2 * xOffset), page.Height), XStringFormat.TopLeft);

            if (bullet)
            {
                int bulletOffset = xOffset - 7;
                if (bulletOffset < 2)
                    bulletOffset = 2;
                int incrementHeight = fontList[textStyle].Height;
                gfx.DrawLine(thickPen, bulletOffset - 1, yOffset + incrementHeight / 2 - 1, bulletOffset + 1, yOffset + incrementHeight / 2 - 1);
            }

            yOffset = yOffset + GetTextHeight(text, textStyle) + margin;

          
        }

    }
}
