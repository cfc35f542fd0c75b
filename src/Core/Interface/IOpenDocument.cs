/*
 * Contract for displaying a file at a path, given its document type.
 */
namespace DipendenteAppCross.Core.Interface
{
    public interface IOpenDocument
    {
        void View(string filePath, string tipoDocumento);
    }
}
