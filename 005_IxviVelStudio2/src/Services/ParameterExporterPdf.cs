/*
 * Exports a drive's parameter document to PDF. The user picks a target through the message
 * service's save dialog; the document creator builds a FlowDocument, which is laid out as
 * A4Narrow, written into an in-memory XPS package and converted to a PDF file with PdfSharp.Xps.
 * All work runs synchronously and the returned task is already complete.
 */
using System.IO;
using System.IO.Packaging;
using System.Windows.Documents;
using PdfSharp.Xps;
using PdfSharp.Xps.XpsModel;
using System.Windows.Xps.Packaging;
using BelsaBex.Logging;
using Microsoft.Extensions.Logging;
using IxviVelStudio2.Resources.Strings;
using BelsaBex.Ots.Devices;
using BelsaBex.Ots.Services;


namespace IxviVelStudio2.Services;

public class ParameterExporterPdf : IParameterExporter
{
    private static readonly ILogger Log = LogFactoryManager.CreateLogger("ParameterExporterPdf");
    private readonly IMessageService _messageService;
    private readonly IDocumentCreator _documentCreator;

    public ParameterExporterPdf(IMessageService messageService, IDocumentCreator documentCreator)
    {
        _messageService = messageService;
        _documentCreator = documentCreator;
    }

    public Task ExportAsync(IDrive drive, string fileName, bool isComparingToUserDefault, byte[]? noteBytes = null,
        string? initialDirectory = null)
    {
        // An empty or null result means the dialog was cancelled, and nothing is created or
        // written.
        var result = _messageService.ShowSaveDialog(fileName, AppStrings.PDFExtension, AppStrings.PDFDesc, initialDirectory);

        if (!string.IsNullOrEmpty(result))
        {
            var filename = EnsurePdfExtension(result);
            var flowDocument = _documentCreator.CreateParameterDocumentFromDrive(drive, isComparingToUserDefault, noteBytes);

            SaveDocumentAsPdf(flowDocument, filename);
        }

        return Task.CompletedTask;
    }

    private void SaveDocumentAsPdf(FlowDocument flowDocument, string filename)
    {
        // The page size, column width and padding must be set before the paginator is taken,
        // because they decide how the flow content is split into XPS pages.
        flowDocument.PageWidth = PrintLayout.A4Narrow.Size.Width;
        flowDocument.ColumnWidth = PrintLayout.A4Narrow.ColumnWidth;
        flowDocument.PageHeight = PrintLayout.A4Narrow.Size.Height;
        flowDocument.PagePadding = PrintLayout.A4Narrow.Margin;
        using var stream = new MemoryStream();

        // The package has to be disposed before the stream is read back, so the XPS parts are
        // fully written into the memory stream when the converter opens it.
        using (var package = Package.Open(stream, FileMode.Create))
        {
            using var xpsDoc = new System.Windows.Xps.Packaging.XpsDocument(package);
            System.Windows.Xps.Packaging.XpsDocument.CreateXpsDocumentWriter(xpsDoc).Write(((IDocumentPaginatorSource)flowDocument).DocumentPaginator);
        }

        using var xpsModel = PdfSharp.Xps.XpsModel.XpsDocument.Open(stream);
        XpsConverter.Convert(xpsModel, filename, 0);
    }

    private string EnsurePdfExtension(string filename)
    {
        // The check is case-sensitive, so a name that ends with the extension in different letter
        // case gets the extension appended a second time.
        return !filename.EndsWith("." + AppStrings.PDFExtension) ? filename + "." + AppStrings.PDFExtension : filename;
    }
}
