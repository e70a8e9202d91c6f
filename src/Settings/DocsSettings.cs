namespace Application.Settings
{
    /// <summary>
    /// Where the document templates (PathFile) and the stored receipts (Directory) are.
    /// </summary>
    public class DocsSettings
    {
        public string PathFile { get; set; }
        public string Directory { get; set; }
    }
}
