namespace TELRAVIK.UpdateService.Common
{
    /// <summary>
    /// Text styles an IFileWriter draws with.
    /// </summary>
    public enum FileWriterStyle
    {
        Small,
        Normal,
        LargeBold,
        NormalItalic,
        Underlined,
        Header,
        Description,
        Url,
        Notification
    }
}
