/*
 * Exports a drive's parameter document as RTF. The user picks a target through the message
 * service's save dialog; the document creator builds a FlowDocument, and its whole content range
 * is saved in RTF format to that file. A cancelled dialog finishes at once, while save failures
 * are logged and surface through the returned task.
 */
using BelsaBex.Logging;
using Microsoft.Extensions.Logging;
using IxviVelStudio2.Resources.Strings;
using System.IO;
using System.Windows;
using System.Windows.Documents;
using BelsaBex.Ots.Devices;
using BelsaBex.Ots.Services;

namespace IxviVelStudio2.Services;

public class ParameterExporterRtf :IParameterExporter
{
    private static readonly ILogger Log = LogFactoryManager.CreateLogger("ParameterExporterRtf");
    private readonly IDocumentCreator _documentCreator;
    private readonly IMessageService _messageService;

    public ParameterExporterRtf(IMessageService messageService,IDocumentCreator documentCreator)
    {
        _messageService = messageService;
        _documentCreator = documentCreator;
    }

    public Task ExportAsync(IDrive drive, string fileName,bool isComparingToUserDefault,
        byte[]? noteBytes = null,string? initialDirectory = null)
    {
        var result = _messageService.ShowSaveDialog(fileName, AppStrings.RTFExtension, AppStrings.RTFDesc, initialDirectory);

        // A cancelled dialog returns an already completed task and creates no document.
        if (string.IsNullOrEmpty(result))
        {
            return Task.CompletedTask;
        }

        var filename = EnsureRtfExtension(result);
        // The document is built synchronously here; only the file write runs inside the returned
        // task.
        return SaveDocumentAsRtf(_documentCreator.CreateParameterDocumentFromDrive(drive, isComparingToUserDefault, noteBytes), filename);
    }

    private static async Task SaveDocumentAsRtf(FlowDocument flowDocument, string filename)
    {
        // The range spans the whole document, from ContentStart to ContentEnd, so the full content
        // is exported.
        var range = new TextRange(flowDocument.ContentStart, flowDocument.ContentEnd);
        // Because the method is async, this exception is stored in the returned task rather than
        // thrown to the caller of ExportAsync.
        if (!range.CanSave(DataFormats.Rtf))
        {

            Log.LogError("Could not save RTF");
            throw new InvalidOperationException("Could not save RTF");
        }

        try
        {
            // FileMode.Create replaces an existing file, and the stream is disposed when the try
            // block ends.
            await using var fs = new FileStream(filename, FileMode.Create);
            range.Save(fs, DataFormats.Rtf);
            Log.LogInformation("Exported current parameters to file {filePath}", filename);
        }
        catch (IOException exception)
        {
            Log.LogError(exception, "Could not save parameter file as RTF");
            // Both handlers log the failure and rethrow with "throw;", which keeps the original
            // exception and stack trace for the awaiting caller.
            throw;
        }
        catch (Exception exception)
        {
            Log.LogError(exception, "Could not save parameter file as RTF");
            throw;
        }
        
    }

    private string EnsureRtfExtension(string filename)
    {
        // Adds the extension only when the name does not already end with it, e.g. "settings"
        // becomes "settings." followed by AppStrings.RTFExtension.
        return !filename.EndsWith("." + AppStrings.RTFExtension) ? filename + "." + AppStrings.RTFExtension : filename;
    }
}
