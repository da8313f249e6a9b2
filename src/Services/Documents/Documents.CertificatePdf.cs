/*
 * Builds a signing certificate PDF from a template under the web root and returns the path of a
 * new temporary file holding it. The reference number is stamped near the top of page 1. Then one
 * row is drawn per signer email, across all of the document's files, walking down the page from y
 * = 680 in 84-point steps and inserting blank A4 pages as rows run out. Each row has an icon, the
 * document title, the email, the IP, a signature or checkbox image, a divider and the response
 * time in the owner's timezone. Signature images come from storage through a signed URL. Any
 * exception that reaches the outer catch makes the method return null.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using e_signature_dotnet.Utils;
using System.Security.Claims;
using e_signature_dotnet.src.Configurations;
using e_signature_dotnet.src.Configurations.Enums;
using e_signature_dotnet.Models;
using Microsoft.AspNetCore.Components.Web;
using CsvHelper;
using System.Data;
using Microsoft.Extensions.Hosting;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Document = e_signature_dotnet.Models.Document;
using File = System.IO.File;
namespace e_signature_dotnet.src.Services.Documents
{
    public partial class Documents : ControllerBase, IDocuments
    {


        /// <summary>
        /// Returns the path of the finished PDF, or null if anything throws. The file is not
        /// deleted here, so whoever calls this must clean it up.
        /// </summary>
        public async Task<string> WriteTextOnPdfForDownloadCertificate(Document doc, string refferenceNumber)
        {
            // Create a temporary file with a random name and .pdf extension
            string? tempPath = Path.GetTempPath();
            // GetRandomFileName already includes an extension, so the final name looks like
            // "abcd1234.xyz.pdf"; the random part keeps concurrent calls from sharing a file.
            string randomFileName = Path.GetRandomFileName();
            string tempFilePath = Path.Combine(tempPath, $"{randomFileName}.pdf");
            try
            {
                using (HttpClient httpClient = new HttpClient())
                {
                    // The template, icon and checkbox images are all resolved under WebRootPath.
                    // If a file is missing, ReadAllBytes throws, and the outer catch turns that
                    // into a null return.
                    string templatePath = _webHostEnvironment.WebRootPath;
						var data = Path.Combine(templatePath, "pdfTemplates", "a4_certificate_template.pdf");
						var fileImage = Path.Combine(templatePath, "pdfTemplates", "pdficon.png");
						byte[] pdfBytes = System.IO.File.ReadAllBytes(data);
                    using MemoryStream memoryStream = new MemoryStream(pdfBytes);

                    using FileStream fileStream = new FileStream(tempFilePath, FileMode.Create, FileAccess.Write);
                    // The stamper reads the template from memory and writes the stamped copy to
                    // the temp file; nothing is complete on disk until Close below.
                    PdfReader pdfReader = new PdfReader(memoryStream);
                    PdfStamper pdfStamper = new PdfStamper(pdfReader, fileStream);
                    BaseFont baseFont = BaseFont.CreateFont(BaseFont.HELVETICA, BaseFont.CP1252, false);
                    // Content added here is drawn over page 1 of the template. This variable is
                    // reassigned when a new page is inserted, so later rows draw on the current
                    // page.
                    PdfContentByte overContent = pdfStamper.GetOverContent(1);
                    // PDF coordinates start at the bottom-left corner. x is the left edge of the
                    // row text, and y is the reference height of the current row; A4 is 595 by 842
                    // points.
                    float x = 95;
                    float y = 680;
                    int page = 1;
                    float yPosition = PageSize.A4.Height;

                    string textReminder = refferenceNumber;
                    Font reminderFont = new Font(Font.HELVETICA, 13, Font.BOLD); // Adjust the font size and style as needed
                    Phrase reminderPhrase = new Phrase(textReminder, reminderFont);

                    // Create a ColumnText for the reminder text
                    ColumnText reminderColumn = new ColumnText(overContent);
                    // The corners are passed in reverse order. With an A4 width of 595, the box
                    // spans x 195 to 425 and y 620 to 730 (from y + 50 down to y - 60), and the
                    // reference is right-aligned inside it.
                    reminderColumn.SetSimpleColumn(reminderPhrase, PageSize.A4.Width - 170, y + 50, PageSize.A4.Width - 400, y - 60, 10, Element.ALIGN_RIGHT);

                    // Go and render the reminder on the PDF
                    reminderColumn.Go();

                    // Track processed email addresses
                    var processedEmails = new List<string>();
                    // Each file's overlays are processed in turn, but the email list is shared by
                    // all files, so a signer already shown for an earlier file gets no second row.
                    foreach (var signer in doc.Files)
                    {
                        // Sorting on booleans in descending order puts true first, so signature
                        // overlays come before checkbox overlays. Because only the first overlay
                        // per email is drawn, a signer with both gets the signature row. The Where
                        // keeps only signature and checkbox overlays.
                        var overlaysByType = signer.Overlays.OrderByDescending(x => x.OverlayType == OverlayTypes.IsSignature)
                                                            .ThenByDescending(x => x.OverlayType == OverlayTypes.IsChecked)
                                                            .ThenByDescending(x => x.OverlayType == OverlayTypes.IsText)
                                                            .ThenByDescending(x => x.OverlayType == OverlayTypes.IsDate)
                                                            .Where(x => x.OverlayType == OverlayTypes.IsSignature || x.OverlayType == OverlayTypes.IsChecked).ToList();

                        foreach (var result in overlaysByType)
                        {
                            // Check if the email has already been processed
                            if (processedEmails.Contains(result.Email))
                            {
                                // Skip if email already processed
                                continue;
                            }

                            // Add the email to the processed list
                            processedEmails.Add(result.Email);

                            // A row reaches 60 points below y; one that would run off the bottom
                            // goes to the top of a new page.
                            if (y - 60 < 0)
                            {
                                // The blank A4 page is inserted at index page, right after the
                                // last certificate page. Its overlay layer becomes the target, and
                                // y resets to the top row position.
                                page++;
                                pdfStamper.InsertPage(page, PageSize.A4);
                                overContent = pdfStamper.GetOverContent(page);
                                y = 680;
                            }

                            // The 45 by 45 icon sits to the left of the text, at x 35 with its
                            // bottom at y - 36.
                            var fileImageInstance = iTextSharp.text.Image.GetInstance(fileImage);
                            fileImageInstance.ScaleAbsolute(45, 45); // Adjust width and height
                            fileImageInstance.SetAbsolutePosition(x - 60, y - 36);
                            PdfContentByte overContent2 = pdfStamper.GetOverContent(page);
                            overContent2.AddImage(fileImageInstance);

                            // Create a Paragraph with specific lines
                            Chunk headerLine = new Chunk(doc.Title ?? "", FontFactory.GetFont(FontFactory.HELVETICA_BOLD, 12));
                            Chunk emailLine = new Chunk("");
                            emailLine = new Chunk(result.Email, FontFactory.GetFont(FontFactory.HELVETICA, 10, BaseColor.DarkGray));

                            Chunk ipLine = new Chunk($"IP : {result.IpAddress}", FontFactory.GetFont(FontFactory.HELVETICA, 10, BaseColor.DarkGray));
                            // The newline chunks split the phrase into three lines: title, email
                            // and IP.
                            Phrase phrase = new Phrase();
                            phrase.Add(headerLine);
                            phrase.Add(new Chunk("\n", FontFactory.GetFont(FontFactory.HELVETICA, 2)));
                            phrase.Add(emailLine);
                            phrase.Add(new Chunk("\n", FontFactory.GetFont(FontFactory.HELVETICA, 2)));
                            phrase.Add(ipLine);
                            ColumnText column = new ColumnText(overContent);
                            // The text box runs from x 95 to 415 and from y + 15 down to y - 60,
                            // with 12-point leading.
                            column.SetSimpleColumn(phrase, x, y + 15, PageSize.A4.Width - 180, y - 60, 12, Element.ALIGN_LEFT);
                            column.Go();
                            if (result.OverlayType == OverlayTypes.IsSignature)
                            {
                                using (var webClient = new WebClient())
                                {
                                    // If no signature matches SignatureId, the variable is null.
                                    // The access below then throws inside the try, and the row is
                                    // drawn without an image.
                                    var signature = await _dbContext.Signatures.FirstOrDefaultAsync(x => x.Id == result.SignatureId);
                                    try
                                    {
                                        // The download is synchronous. Any failure here, in the
                                        // download or while decoding the image, is swallowed, so
                                        // the row keeps its text and divider but has no signature.
                                        byte[] imageBytes = webClient.DownloadData(await _googleStorage.GenerateSignedUrl(signature.Image, 30));

                                        iTextSharp.text.Image pdfImage = iTextSharp.text.Image.GetInstance(imageBytes);
                                        pdfImage.ScaleAbsolute(150, 70);  // width and height are example values
                                        // The 150 by 70 signature image is placed at x 415, with
                                        // its bottom 25 points below y.
                                        pdfImage.SetAbsolutePosition(PageSize.A4.Width - 180, y - 25);  // Adjust position as needed
                                        PdfContentByte overContent4 = pdfStamper.GetOverContent(page);
                                        overContent4.AddImage(pdfImage);
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }

                            }
                            else if (result.OverlayType == OverlayTypes.IsChecked)
                            {
                                // Only a checkbox that is explicitly true draws checked.png. A
                                // false or null value leaves the image area of the row blank.
                                var imageFile = result.IsChecked == true ? "checked.png" : null;

                                if (imageFile != null)
                                {
                                    var filePath = Path.Combine(templatePath, "images", imageFile);
                                    byte[] imageBytes = System.IO.File.ReadAllBytes(filePath);
                                    iTextSharp.text.Image pdfImage = iTextSharp.text.Image.GetInstance(imageBytes);
                                    // The checkbox image is 100 by 40, placed at x 415 with its
                                    // bottom 18 points below y.
                                    pdfImage.ScaleAbsolute(100, 40);
                                    PdfContentByte overContent3 = pdfStamper.GetOverContent(page);
                                    pdfImage.SetAbsolutePosition(PageSize.A4.Width - 180, y - 18);
                                    overContent3.AddImage(pdfImage);
                                }
                            }
                            else if (result.OverlayType == OverlayTypes.IsText)
                            {
                                ColumnText literalColumn = new ColumnText(pdfStamper.GetOverContent(page));
                                Phrase textPhrase;
                                // Overlay text of 50 or more characters is cut to its first eight
                                // space-separated words plus "...".
                                if (result.OverlayText.Length >= 50)
                                {
                                    var firstLetters = result.OverlayText.Split(' ').Take(8).ToArray();
                                    var firstLettersString = string.Join(" ", firstLetters);
                                    firstLettersString += "...";
                                    textPhrase = new Phrase(firstLettersString, new Font(Font.HELVETICA, 12));

                                }
                                else
                                {
                                    textPhrase = new Phrase(result.OverlayText, new Font(Font.HELVETICA, 12));
                                }
                                literalColumn.SetSimpleColumn(textPhrase, x + 300, y + 20, PageSize.A4.Width + 140, y - 20, 12, Element.ALIGN_RIGHT);
                                literalColumn.AddElement(textPhrase);
                                literalColumn.Go();
                            }
                            else
                            {
                                ColumnText literalColumn = new ColumnText(pdfStamper.GetOverContent(page));
                                Phrase textPhrase = new Phrase(result.OverlayDate?.ToString("dd, MMM yyyy"), new Font(Font.HELVETICA, 12));
                                literalColumn.SetSimpleColumn(textPhrase, x + 300, y + 20, PageSize.A4.Width + 140, y - 20, 12, Element.ALIGN_RIGHT);
                                literalColumn.AddElement(textPhrase);
                                literalColumn.Go();
                            }
                            // A light gray divider is drawn 48 points below y, from x 95 to 495,
                            // on the current page.
                            overContent.SetColorStroke(BaseColor.LightGray);
                            overContent.MoveTo(x, y - 48);
                            overContent.LineTo(PageSize.A4.Width - 100, y - 48);
                            overContent.Stroke();

                            // response time
                            int userId = doc.Workspace.Organization.UserId;
                            int organizationId = doc.Workspace.OrganizationId;
                            string? timezone = await TimezoneHelper.GetTimezone(userId, organizationId, _dbContext);
                            string? userTime = timezone;
                            DateTime localDateTime = TimezoneHelper.ConvertToLocalTime(result.UpdatedAd, userTime);
                            // The time is formatted as the full month name, a two-digit day, the
                            // year and a 12-hour time with seconds and AM/PM. The invariant
                            // culture keeps month names in English whatever the server culture is.
                            string formattedTime = localDateTime.ToString("MMMM dd, yyyy, h:mm:ss tt", CultureInfo.InvariantCulture);
                            Chunk headerTitle = new Chunk(formattedTime, FontFactory.GetFont(FontFactory.HELVETICA_BOLD, 12));
                            Phrase phrase2 = new Phrase();
                            phrase2.Add(headerTitle);
                            ColumnText column2 = new ColumnText(overContent);
                            // The corners are again reversed. The timestamp box spans x 325 to 545
                            // and y - 60 to y - 20, right-aligned, so it sits under the signature
                            // image.
                            column2.SetSimpleColumn(phrase2, PageSize.A4.Width - 50, y - 20, PageSize.A4.Width - 270, y - 60, 10, Element.ALIGN_RIGHT);
                            column2.Go();
                            // Each signer row takes 84 points of height. Starting at y = 680, the
                            // second row sits at 596 and the third at 512; the ninth goes to a new
                            // page.
                            y = y - 84;
                        }
                    }
                    // Closing the stamper writes the finished PDF into the file stream. This has
                    // to happen before the path is returned, or the file would be incomplete.
                    pdfStamper.Close();
                    pdfReader.Close();

                    pdfReader = null;
                    pdfStamper = null;
                    overContent = null;
                    processedEmails = null;
                    return tempFilePath;
                }
            }
            catch (Exception ex)
            {
                // Any exception, from reading the template, a database query or a PDF call, is
                // only logged, and the caller receives null instead of a path.
                Console.WriteLine($"An exception occurred: {ex.Message}");
                return null;
            }
        }
    }
}
