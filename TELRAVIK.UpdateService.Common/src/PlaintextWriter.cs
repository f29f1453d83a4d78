/*
 * Builds a plain-text version of the report in memory: one line per call, with four spaces of
 * indent per level. Text styles are ignored, images are skipped, and paragraphs are written the
 * same way as single lines. WriteToFile writes the collected text to the given file, creating it
 * or overwriting it.
 */
using System;
using System.Drawing;
using System.Text;
using System.IO;

namespace TELRAVIK.UpdateService.Common
{
    public class PlaintextWriter : IFileWriter
    {
        StringBuilder builder;
        string bulletText;

        private int currentIndent;
        /// <summary>
        /// Each indent level adds 4 spaces, and division lines shrink by the same amount so their
        /// right end stays at column 80.
        /// </summary>
        private const int indentSize = 4;
        private const int fileWidth = 80;
        private const char thinLine = '-';
        private const char thickLine = '=';

        public PlaintextWriter(string bulletText = "* ")
        {
            builder = new StringBuilder();
            this.bulletText = bulletText;
        }

        public void WriteToFile(string filename)
        {
            File.WriteAllText(filename, builder.ToString());
        }

        public void IncreaseIndent()
        {
            currentIndent++;
        }

        public void DecreaseIndent()
        {
            if (currentIndent > 0)
                currentIndent--;
        }

        /// <summary>
        /// Plain text cannot hold images, so the call does nothing.
        /// </summary>
        public void DrawImageResource(Image image)
        {
        }

        public void DrawDivisionLine(bool thick)
        {
            //This determines which character to use for the line
            char mark;
            if (thick)
                mark = thickLine;
            else
                mark = thinLine;

            // For example, at indent level 2 the line is 80 - 8 = 72 characters. From level 21
            // upward the count is negative and the string constructor throws
            // ArgumentOutOfRangeException.
            string line = new string(mark, fileWidth - (currentIndent*indentSize));

            DrawText(line, FileWriterStyle.Normal);
        }

        public void DrawText(string text, FileWriterStyle textStyle)
        {
            // The indent comes first, so in bulleted text the bullet sits after the indent spaces.
            builder.Append(new string(' ', currentIndent * indentSize));
            builder.Append(text);
            builder.Append(Environment.NewLine);
        }

        public void DrawText(string text, FileWriterStyle textStyle, bool bullet)
        {
            if (bullet)
            {
                // The bullet is simply prepended text, "* " by default, so it counts toward the
                // line's length.
                DrawText(bulletText + text, textStyle);
            }
            else
            {
                DrawText(text, textStyle);
            }
        }

        /// <summary>
        /// No wrapping is done, so a paragraph stays one line however long it is.
        /// </summary>
        public void DrawParagraph(string text, FileWriterStyle textStyle)
        {
            DrawText(text, textStyle);
        }

        public void DrawParagraph(string text, FileWriterStyle textStyle, bool bullet)
        {
            DrawText(text, textStyle, bullet);
        }
    }
}
