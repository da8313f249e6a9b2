/*
 * Stamps signing overlays onto a stored PDF and uploads the stamped result. WriteTextOnPdf
 * downloads the document named by the first overlay through a signed URL from IGoogleStorage. It
 * draws each overlay (text, date, signature image or checkbox image) onto its page with iTextSharp
 * and writes the result to a new file in the system temp folder. SaveFinalizedCaseToServer takes
 * such a local file, uploads it under a "Signed-" name and deletes the local copy whether or not
 * the upload succeeded. Failures are logged and reported as return values (null or "false") rather
 * than thrown.
 */
using e_signature_dotnet.Models;
using e_signature_dotnet.src.Configurations.Enums;
using e_signature_dotnet.src.Utils.GoogleStorage;
using iTextSharp.text.pdf;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using iTextSharp.text;
namespace e_signature_dotnet.Utils.PdfWriter
{
    public class PdfWriterUtil : IPdfWriterUtil
    {
        private readonly IGoogleStorage _googleStorage;
        private readonly IWebHostEnvironment _webHostEnvironment;
        private readonly ILogger<PdfWriterUtil> _logger;

        public PdfWriterUtil(IGoogleStorage googleStorage, IWebHostEnvironment webHostEnvironment, ILogger<PdfWriterUtil> logger
        )
        {
            _googleStorage = googleStorage;
            _webHostEnvironment = webHostEnvironment;
            _logger = logger;
        }
        /// <summary>
        /// Returns the path of the stamped temp PDF, or null if anything fails. That includes an
        /// empty overlays collection, because First throws and the catch turns the exception into
        /// null. Every overlay is drawn onto the file of the first overlay, so overlays that point
        /// at other files still land on that first document.
        /// </summary>
        public async Task<string?> WriteTextOnPdf(ICollection<Overlay> overlays)
        {

            string tempFolderPath = Path.GetTempPath();
            string tempFileName = Path.GetRandomFileName();
            // A random file name in the temp folder gives each call its own output file. The file
            // is left for the caller to delete, and SaveFinalizedCaseToServer does that.
            string outputPdfPath = Path.Combine(tempFolderPath, $"{tempFileName}.pdf");
            try
            {

                using (HttpClient httpClient = new HttpClient())
                {
                    // The signed URL is valid for 30 minutes and is used at once to download the
                    // whole PDF into memory.
                    var url = await _googleStorage.GenerateSignedUrl(overlays.First().File.FileContent, timeOutInMinutes: 30);
                    var inputPdfBytes = await httpClient.GetByteArrayAsync(url);

                    using (var inputPdfStream = new MemoryStream(inputPdfBytes))
                    await using (var outputPdfStream = new FileStream(outputPdfPath, FileMode.Create, FileAccess.Write))
                    {
                        // The reader parses the downloaded bytes, and the stamper copies them to
                        // the output file while letting content be added over each page. Nothing
                        // is complete in the file until the stamper is closed below.
                        PdfReader reader = new PdfReader(inputPdfStream);
                        var stamper = new PdfStamper(reader, outputPdfStream);
                        // Times Roman in CP1252, not embedded in the PDF, is used by the date
                        // overlays.
                        BaseFont font = BaseFont.CreateFont(BaseFont.TIMES_ROMAN, BaseFont.CP1252, BaseFont.NOT_EMBEDDED);

                        // Overlays whose PageNo falls outside 1..NumberOfPages are skipped without
                        // notice; for a 3-page file, PageNo 0 or 4 draws nothing.
                        foreach (var overlay in overlays)
                        {
                            // PDF is indexed from 1
                            if (overlay.PageNo >= 1 && overlay.PageNo <= reader.NumberOfPages)
                            {
                                // GetOverContent returns the layer above the existing page
                                // content, so overlays cover whatever is already printed there.
                                PdfContentByte content = stamper.GetOverContent(overlay.PageNo);
                                var topMargin = -95;
                                // Assuming overlay.PositionX and overlay.PositionY are absolute coordinates for the bottom-left corner of the overlay.
                                float xCoordinate = (float)overlay.PositionX;
                                // PDF y grows upward from the bottom edge while PositionY is
                                // counted from the top, so y is page height minus PositionY plus
                                // topMargin. For a 792-point page and PositionY 100 this gives 792
                                // - 100 - 95 = 597. Each case below then adds its own vertical
                                // offset to this value.
                                float yCoordinate = (float)reader.GetPageSize(overlay.PageNo).Height - (float)overlay.PositionY + topMargin;


                                // Add the content based on OverlayType
                                switch (overlay.OverlayType)
                                {
                                    // Text is wrapped inside a column by ColumnText in 9-point
                                    // Times Roman; an overlay with null text draws nothing.
                                    case OverlayTypes.IsText:
                                        // Add overlay text
                                        if (overlay.OverlayText != null)
                                        {
                                            var verticalMargin = 90;

                                            ColumnText ct = new ColumnText(content);

                                            yCoordinate += verticalMargin;
                                            var desiredWidth = (float)overlay.Width;
                                            var desiredHeight = (float)overlay.Height;
                                            // In the running example the text y becomes 597 + 90 =
                                            // 687. The column's left edge sits 3 points right of
                                            // PositionX and its right edge at PositionX plus
                                            // Width.
                                            ct.SetSimpleColumn(xCoordinate + 3, yCoordinate + 10, xCoordinate + desiredWidth, desiredHeight);

                                            // Customize the font (optional)
                                            BaseFont baseFont = BaseFont.CreateFont(BaseFont.TIMES_ROMAN, BaseFont.CP1252, BaseFont.NOT_EMBEDDED);
                                            iTextSharp.text.Font textFont = new iTextSharp.text.Font(baseFont, 9f);
                                            ct.AddText(new Phrase(overlay.OverlayText, textFont));
                                            // Go lays the added phrase out into the column; text
                                            // that doesn't fit stays pending and is not drawn.
                                            ct.Go();
                                        }
                                        // Each continue in this switch moves straight on to the
                                        // next overlay.
                                        continue;
                                    case OverlayTypes.IsDate:
                                        // Add overlay date
                                        if (overlay.OverlayDate != null)
                                        {
                                            var verticalMargin = 83;
                                            // No culture is passed, so the month abbreviation
                                            // follows the current culture.
                                            var formattedDate = overlay.OverlayDate.Value.ToString("dd, MMM yyyy");
                                            // In the running example the date baseline lands at
                                            // 597 + 83 = 680 and starts 2 points right of
                                            // PositionX.
                                            yCoordinate += verticalMargin;
                                            // Position the text at the top left of the specified location
                                            content.BeginText();
                                            // BeginText and EndText must bracket the font, matrix
                                            // and ShowText calls. ShowText draws a single
                                            // unwrapped line, so Width and Height don't limit the
                                            // date.
                                            content.SetFontAndSize(font, 9f);
                                            content.SetTextMatrix(xCoordinate + 2, yCoordinate);
                                            content.ShowText(formattedDate);
                                            content.EndText();

                                            continue;

                                        }
                                        continue;
                                    case OverlayTypes.IsSignature:
                                        // Add overlay signature
                                        if (overlay.Signature != null)
                                        {
                                            // Each signature image is fetched through its own
                                            // 30-minute signed URL and a fresh HttpClient. An
                                            // empty response only writes a console message, and
                                            // the overlay is skipped.
                                            var signatureImageUrl = await _googleStorage.GenerateSignedUrl(overlay.Signature.Image, timeOutInMinutes: 30);
                                            byte[]? imageBytes;
                                            using (HttpClient imgClient = new HttpClient())
                                            {
                                                imageBytes = await imgClient.GetByteArrayAsync(signatureImageUrl);
                                            }
                                            if (imageBytes != null && imageBytes.Length > 0)
                                            {
                                                var image = iTextSharp.text.Image.GetInstance(imageBytes);
                                                var desiredWidth = (float)overlay.Width;
                                                var desiredHeight = (float)overlay.Height;
                                                var verticalMargin = 95;
                                                // SetAbsolutePosition places the image's bottom-left
                                                // corner, so Height is subtracted first. With Height
                                                // 50 the image sits at 597 - 50 + 95 = 642 and is
                                                // stretched to exactly Width by Height, ignoring its
                                                // aspect ratio.
                                                yCoordinate -= (float)overlay.Height;
                                                yCoordinate += verticalMargin;
                                                image.ScaleAbsolute(desiredWidth, desiredHeight);
                                                image.SetAbsolutePosition(xCoordinate, yCoordinate);
                                                content.AddImage(image);
                                                
                                                continue;

                                            }
                                            else
                                            {
                                                Console.WriteLine("Failed to fetch the signature image from the server.");
                                            }
                                            continue;

                                        }
                                        continue;
                                    // Checkbox images are read from the images folder under the
                                    // web root on local disk rather than from storage. The case is
                                    // entered whenever IsChecked isn't false; the tick image is
                                    // used only when IsChecked is true, and the unchecked image
                                    // otherwise.
                                    case OverlayTypes.IsChecked:
                                        // Add overlay is Checked
                                        if (overlay.IsChecked != false)
                                        {

                                            // Check the 'checked' value and select the appropriate image
                                            string webRootPath = _webHostEnvironment.WebRootPath;
                                            string imageName = overlay.IsChecked == true ? "tick-approved.png" : "unchecked.png";
                                            string imagePath = Path.Combine(webRootPath, "images", imageName);

                                            // A missing file or an empty read only writes to the
                                            // console; that overlay is skipped and stamping goes
                                            // on.
                                            if (System.IO.File.Exists(imagePath))
                                            {
                                                var imageBytes = System.IO.File.ReadAllBytes(imagePath);

                                                // Load the image from the byte array
                                                if (imageBytes != null && imageBytes.Length > 0)
                                                {
                                                    var image = iTextSharp.text.Image.GetInstance(imageBytes);

                                                    // Set the image size to match overlay dimensions
                                                    float desiredWidth = (float)overlay.Width - 15;
                                                    // The image is 15 points narrower and shorter than
                                                    // the overlay box and shifted 5 points right. For a
                                                    // 30 by 30 box it is drawn 15 by 15 at y = 597 + 61
                                                    // = 658 in the running example.
                                                    float desiredHeight = (float)overlay.Height - 15;
                                                    var verticalMargin = 61;
                                                    yCoordinate += verticalMargin;

                                                    // Scale and position the image
                                                    image.ScaleAbsolute(desiredWidth, desiredHeight);
                                                    image.SetAbsolutePosition(xCoordinate + 5, yCoordinate);  // Adjust +5 as needed for padding

                                                    // Add the image to the content
                                                    content.AddImage(image);

                                                }
                                                else
                                                {
                                                    Console.WriteLine("Failed to read the image file.");
                                                }
                                            }
                                            else
                                            {
                                                Console.WriteLine("Image file not found: " + imagePath);
                                            }
                                        }
                                        // break leaves the switch, and since nothing follows the
                                        // switch in the loop body it acts like the continue used
                                        // by the other cases. Unknown overlay types fall to
                                        // default and are skipped.
                                        break;
                                    default:
                                        continue;
                                }
                            }
                        }

                        // Closing the stamper writes the stamped PDF to the output stream, so it
                        // has to happen before that stream is disposed at the end of the using
                        // block. The reader is closed after the stamper.
                        stamper.Close();
                        reader.Close();
                        // The stamper and the file stream are closed on the way out, so the file
                        // is complete by the time the caller gets the path.
                        return outputPdfPath;
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, and null signals the failure to the
                // caller.
                _logger.LogError("**************************** ERROR - While writing PDF ****************************");
                _logger.LogError(ex.Message);
                return null;
            }

        }

        public async Task<string> SaveFinalizedCaseToServer(string tempFilePath, string finalizedPath)
        {
            try
            {
                await using (FileStream fileStream = new FileStream(tempFilePath, FileMode.Open, FileAccess.ReadWrite))
                {
                    // Log the values of tempFilePath and finalizedPath
                    _logger.LogError("** inside Save Finalized Case ToServer Function ------------------- ");
                    _logger.LogError("Temp FILE PATH: ------------------- " + tempFilePath);
                    _logger.LogError("Finalized Path: ------------------- " + finalizedPath);

                    // The open stream is wrapped in a FormFile so the upload call, which takes an
                    // IFormFile, can be used. "Cover Template" is the form field name; the file
                    // name comes from the temp path.
                    IFormFile formFile = new FormFile(fileStream, 0, fileStream.Length, "Cover Template", Path.GetFileName(tempFilePath))
                    {
                        Headers = new HeaderDictionary(),
                        ContentType = "application/pdf"
                    };

                    var finalizedFileName = "Signed-" + formFile.FileName;
                    _logger.LogError("Finalized File Name: ------------------- ");
                    _logger.LogInformation(finalizedPath);
                    await _googleStorage.UploadFile(finalizedPath, formFile, finalizedFileName);
                    // For tempFilePath /tmp/abc.pdf and finalizedPath cases/7, the result is
                    // cases/7/Signed-abc.pdf.
                    return finalizedPath + "/" + finalizedFileName;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("Error inside (SaveFinalizedCaseToServer, on page pdfWriterUtils.cs): ------------------- ");
                _logger.LogError(ex.Message);
                Console.WriteLine(ex.Message);
                return "false";
            }
            finally
            {
                // Delete the temporary file if it exists
                if (System.IO.File.Exists(tempFilePath))
                {
                    // The finally block runs after the using block has disposed the stream, so the
                    // file is no longer held open when it is deleted. It runs on success and
                    // failure alike.
                    System.IO.File.Delete(tempFilePath);
                }
            }
        }

    }
}
