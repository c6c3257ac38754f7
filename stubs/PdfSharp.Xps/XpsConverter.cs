// Stand-in for PDFsharp's XPS converter (PdfSharp.Xps, PdfSharp.Xps.XpsModel): each XPS page is rendered as an image onto a PDF page, written with the served PDFsharp.
using System.IO;
using System.IO.Packaging;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Xps.Packaging;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace PdfSharp.Xps.XpsModel
{
    /// <summary>An XPS document read from a stream.</summary>
    public sealed class XpsDocument : IDisposable
    {
        private readonly Package _package;
        private readonly Uri _packageUri = new($"pack://xps{Guid.NewGuid():N}.xps");

        private XpsDocument(Stream stream)
        {
            stream.Position = 0;
            _package = Package.Open(stream, FileMode.Open, FileAccess.Read);
            PackageStore.AddPackage(_packageUri, _package);
            Document = new System.Windows.Xps.Packaging.XpsDocument(_package, CompressionOption.NotCompressed, _packageUri.AbsoluteUri);
        }

        internal System.Windows.Xps.Packaging.XpsDocument Document { get; }

        public static XpsDocument Open(Stream stream) => new(stream);

        public void Dispose()
        {
            Document.Close();
            PackageStore.RemovePackage(_packageUri);
            _package.Close();
        }
    }
}

namespace PdfSharp.Xps
{
    public static class XpsConverter
    {
        /// <summary>
        /// Each page becomes a JPEG at this resolution, so text in the PDF cannot be selected or
        /// searched and blurs when zoomed, unlike PDFsharp's converter, which writes XPS content as
        /// vector PDF drawing.
        /// </summary>
        private const double Dpi = 150;

        /// <summary>Writes the document at <paramref name="docIndex"/> of the XPS file to a PDF file, one page per XPS page.</summary>
        public static void Convert(XpsModel.XpsDocument xpsDocument, string pdfFilename, int docIndex)
        {
            var fixedDocument = xpsDocument.Document.GetFixedDocumentSequence().References[docIndex].GetDocument(false);
            var paginator = fixedDocument.DocumentPaginator;
            using var pdf = new PdfDocument();
            for (var i = 0; i < paginator.PageCount; i++)
            {
                var page = paginator.GetPage(i);
                var pdfPage = pdf.AddPage();
                pdfPage.Width = XUnit.FromPoint(page.Size.Width * 72 / 96);
                pdfPage.Height = XUnit.FromPoint(page.Size.Height * 72 / 96);
                using var image = XImage.FromStream(RenderJpeg(page));
                using var graphics = XGraphics.FromPdfPage(pdfPage);
                graphics.DrawImage(image, 0, 0, pdfPage.Width.Point, pdfPage.Height.Point);
            }

            pdf.Save(pdfFilename);
        }

        private static MemoryStream RenderJpeg(DocumentPage page)
        {
            var scale = Dpi / 96;
            var bitmap = new RenderTargetBitmap((int)Math.Ceiling(page.Size.Width * scale), (int)Math.Ceiling(page.Size.Height * scale), Dpi, Dpi, PixelFormats.Pbgra32);
            var white = new DrawingVisual();
            using (var context = white.RenderOpen()) context.DrawRectangle(Brushes.White, null, new System.Windows.Rect(page.Size));
            bitmap.Render(white);
            bitmap.Render(page.Visual);
            var encoder = new JpegBitmapEncoder { QualityLevel = 90 };
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            var stream = new MemoryStream();
            encoder.Save(stream);
            stream.Position = 0;
            return stream;
        }
    }
}
