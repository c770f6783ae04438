// Stand-in for PdfNET, the PDF library that Image2Pdf calls, which is not to be had here.
// Only the members that Image2Pdf calls; the PDF itself is written by PDFsharp.
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.UniversalAccessibility;

namespace PdfNET
{
    public enum PdfVersion
    {
        PDF_1_4,
        PDF_1_5,
        PDF_1_6,
        PDF_1_7,
        PDFA_1a,
        PDFA_1b
    }

    public static class License
    {
        internal static bool Unlocked { get; private set; }

        public static void Unlock()
        {
            Unlocked = true;
        }
    }

    public class PdfMetadata
    {
        public string Title { get; set; }
        public string Subject { get; set; }
        public string Author { get; set; }
        public string Keywords { get; set; }
    }

    public class PdfExportSettings
    {
        public PdfVersion Version { get; set; }
        public PdfMetadata Metadata { get; } = new PdfMetadata();
    }

    public class PdfConverter
    {
        public PdfExportSettings PdfExportSettings { get; } = new PdfExportSettings();

        /// <summary>Writes the image at src as a one-page PDF at dst, the page the image's size.</summary>
        public void ImageToPdf(string src, string dst)
        {
            // System.Drawing reads every supported format; PDFsharp gets it as PNG.
            using (Bitmap bitmap = new Bitmap(src))
            using (MemoryStream png = new MemoryStream())
            {
                bitmap.Save(png, ImageFormat.Png);
                png.Position = 0;

                using (PdfDocument document = new PdfDocument())
                using (XImage image = XImage.FromStream(png))
                {
                    PdfVersion version = PdfExportSettings.Version;
                    bool pdfA = version == PdfVersion.PDFA_1a || version == PdfVersion.PDFA_1b;
                    // PDF/A-1 is based on PDF 1.4.
                    document.Version = pdfA ? 14 : 14 + (int)version;
                    if (pdfA)
                    {
                        document.SetPdfA();
                    }

                    PdfMetadata metadata = PdfExportSettings.Metadata;
                    document.Info.Title = metadata.Title;
                    document.Info.Subject = metadata.Subject;
                    document.Info.Author = metadata.Author;
                    document.Info.Keywords = metadata.Keywords;
                    document.Info.Creator = License.Unlocked ? "PdfNET" : "PdfNET (evaluation copy)";

                    PdfPage page = document.AddPage();
                    page.Width = XUnit.FromPoint(image.PointWidth);
                    page.Height = XUnit.FromPoint(image.PointHeight);
                    using (XGraphics graphics = XGraphics.FromPdfPage(page))
                    {
                        // A PDF/A document has a structure tree, in which the image is an artifact.
                        StructureBuilder structure = pdfA ? UAManager.ForDocument(document).StructureBuilder : null;
                        structure?.BeginArtifact();
                        graphics.DrawImage(image, 0, 0, image.PointWidth, image.PointHeight);
                        structure?.End();
                    }

                    document.Save(dst);
                }
            }
        }
    }
}
