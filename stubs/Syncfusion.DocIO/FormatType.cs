// Stand-in for Syncfusion's DocIO library: the formats that convertdocx opens and saves.
namespace Syncfusion.DocIO
{
    public enum FormatType
    {
        Docx,
        Doc
    }
}
