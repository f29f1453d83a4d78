using System.Drawing;

namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// Abstract interface to provide a mechanism for writing text and formates to a file
    /// </summary>
    public interface IFileWriter
    {
        /// <summary>
        /// Writes the current contents of the writer to the file.
        /// </summary>
        /// <param name="filename">Filename to write information out to.</param>
        void WriteToFile(string filename);

        /// <summary>
        /// Indents the output by a set amount; writes one unit of indentation.
        /// </summary>
        void IncreaseIndent();

        /// <summary>
        /// Decreases the indentation of output by a set amount; writes one unit of outdentation.
        /// </summary>
        void DecreaseIndent();

        /// <summary>
        /// Write an image to the file, at the current position.
        /// </summary>
        /// <param name="image">An image resource</param>
        void DrawImageResource(Image image);

        /// <summary>
        /// Writes a division line to the file, at the current position.
        /// </summary>
        /// <param name="thick">if set to <c>true</c>, uses a thick border; otherwise uses a thin border.</param>
        void DrawDivisionLine(bool thick);

        /// <summary>
        /// Writes text to the file, at the current position.  The last position is maintained; i.e., a new line is
        /// <b>not</b> started.
        /// </summary>
        /// <param name="text">Text to write.</param>
        /// <param name="textStyle">DrawString parameters.</param>
        void DrawText(string text, FileWriterStyle textStyle);

        /// <summary>
        /// Writes text to the file, at the current position.  The last position is maintained; i.e., a new line is
        /// <b>not</b> started.
        /// </summary>
        /// <param name="text">Text to write.</param>
        /// <param name="textStyle">DrawString parameters.</param>
        /// <param name="bullet">Whether or not the line needs to be preceded by a bullet.</param>
        void DrawText(string text, FileWriterStyle textStyle, bool bullet);

        /// <summary>
        /// Writes a paragraph to the file, starting a new line and ending with a carriage return.
        /// </summary>
        /// <param name="text">Text to write.</param>
        /// <param name="textStyle">DrawString parameters.</param>
        void DrawParagraph(string text, FileWriterStyle textStyle);

        /// <summary>
        /// Writes a paragraph to the file, starting a new line and ending with a carriage return.
        /// </summary>
        /// <param name="text">Text to write.</param>
        /// <param name="textStyle">DrawString parameters.</param>
        /// <param name="splitType">Whether or not the line needs to be preceded by a bullet.</param>
        void DrawParagraph(string text, FileWriterStyle textStyle, bool splitType);
    }
}
