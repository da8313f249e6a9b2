/*
 * PDF output: overlays are written onto a PDF, giving a string, and a separate call saves from a
 * temporary path to a finalized path.
 */
using e_signature_dotnet.Models;

namespace e_signature_dotnet.Utils.PdfWriter;

public interface IPdfWriterUtil
{
    Task<string> WriteTextOnPdf(ICollection<Overlay> overlays);
    Task<string> SaveFinalizedCaseToServer(string tempFilePath, string finalizedPath);
}
