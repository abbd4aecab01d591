/*
 * Contract for showing a document from its file path and MIME type.
 */
namespace JalriZa.PCL.Dependency
{
    public interface IDocumentViewer
    {
        void ShowDocumentFile(string filePath, string mimeType);
    }
}
