using System.IO;
using PdfSharp.Fonts;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// Gives PdfWriter its fonts where PDFsharp finds none of its own: every family is drawn with
    /// DejaVu Sans from the Debian package fonts-dejavu-core.
    /// </summary>
    internal class PdfFontResolver : IFontResolver
    {
        private const string FontFolder = "/usr/share/fonts/truetype/dejavu";

        internal static void Register()
        {
            if (GlobalFontSettings.FontResolver == null)
            {
                GlobalFontSettings.FontResolver = new PdfFontResolver();
            }
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            return new FontResolverInfo("DejaVuSans" + (isBold ? "-Bold" : string.Empty) + (isItalic ? (isBold ? "Oblique" : "-Oblique") : string.Empty));
        }

        public byte[] GetFont(string faceName)
        {
            return File.ReadAllBytes(Path.Combine(FontFolder, faceName + ".ttf"));
        }
    }
}
