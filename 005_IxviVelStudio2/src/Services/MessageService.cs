/*
 * Puts the application's user prompts behind one service. The async methods build Wpf.Ui
 * ContentDialogs hosted in the presenter's content area and map the pressed button to a
 * MessageResult. The synchronous methods show the system MessageBox and block until it closes. The
 * file methods build "Name (.ext)|*.ext" filters, show save or open dialogs owned by the main
 * window, and record each chosen path with the recent-files service. Except for the open dialogs,
 * every dialog is created and shown through the dispatcher service.
 */
using BelsaBex.Ots.Services;
using Microsoft.Extensions.Logging;
using Nito.AsyncEx;
using System.IO;
using System.Text;
using System.Windows;
using BelsaBex.Logging;
using Microsoft.Win32;
using IxviVelStudio2.Resources.Strings;
using Wpf.Ui.Controls;

namespace IxviVelStudio2.Services;

public class MessageService : IMessageService
{
    private readonly IDispatcherService _dispatcherService;
    private readonly IContentPresenter _presenter;
    /// <summary>
    /// Receives every path picked in an open dialog and every result of Save, including the empty
    /// result of a cancelled save.
    /// </summary>
    private readonly BelsaBex.Ots.Services.IRecentFilesService _recentFilesService;

    private static readonly ILogger Log = LogFactoryManager.CreateLogger("MessageService");

    public MessageService(IDispatcherService dispatcherService, IContentPresenter presenter, BelsaBex.Ots.Services.IRecentFilesService recentFilesService)
    {
        _dispatcherService = dispatcherService;
        _presenter = presenter;
        _recentFilesService = recentFilesService;
    }

    public Task ShowInformationAsync(string message, string caption)
    {
        // The dialog is built inside the dispatcher call because the ContentDialog and the
        // presenter it attaches to have to be used on the dispatcher's thread.
        return _dispatcherService.InvokeAsync(() =>
        {
            var dialog = new ContentDialog(_presenter.Presenter)
            {
                Title = caption, Content = message, CloseButtonText = AppStrings.OK,
                DefaultButton = ContentDialogButton.Close, CloseButtonAppearance = ControlAppearance.Primary
            };

            return dialog.ShowAsync();
        });
    }

    public Task ShowWarningAsync(string message, string caption)
    {
        return _dispatcherService.InvokeAsync(() =>
        {
            var dialog = new ContentDialog(_presenter.Presenter)
            {
                Title = caption, Content = message, CloseButtonText = AppStrings.OK,
                DefaultButton = ContentDialogButton.Close, CloseButtonAppearance = ControlAppearance.Primary
            };
            // The returned task tracks the dialog's ShowAsync, so awaiting it waits until the user
            // closes the dialog.
            return dialog.ShowAsync();
        });
    }

    public Task ShowErrorAsync(string message, string caption)
    {
        return _dispatcherService.InvokeAsync(() =>
        {
            var dialog = new ContentDialog(_presenter.Presenter)
            {
                Title = caption, Content = message, CloseButtonText = AppStrings.OK,
                DefaultButton = ContentDialogButton.Close, CloseButtonAppearance = ControlAppearance.Danger
            };

            return dialog.ShowAsync();
        });
    }

    public async Task<MessageResult> ShowOkCancelAsync(string message, string caption)
    {
        // The inner lambda builds and awaits the dialog on the dispatcher's thread; the outer
        // ConfigureAwait(false) lets the caller resume on any thread once the result comes back.
        return await _dispatcherService.InvokeAsync(async () =>
        {
            var dialog = new ContentDialog(_presenter.Presenter)
            {
                Title = caption, Content = message, PrimaryButtonText = AppStrings.OK, CloseButtonText = AppStrings.Cancel,
                PrimaryButtonAppearance = ControlAppearance.Primary, CloseButtonAppearance = ControlAppearance.Secondary
            };

            // ConfigureAwait(true) keeps the rest of the lambda on the dispatcher's thread after
            // the dialog closes.
            var result = await dialog.ShowAsync().ConfigureAwait(true);
            // Only the primary button counts as OK; the close button or any other way of
            // dismissing the dialog gives Cancel.
            return result == ContentDialogResult.Primary ? MessageResult.Ok : MessageResult.Cancel;
        }).ConfigureAwait(false);
    }

    public async Task<MessageResult> ShowYesNoAsync(string message, string caption)
    {
        return await _dispatcherService.InvokeAsync(async () =>
        {
            var dialog = new ContentDialog(_presenter.Presenter)
            {
                Title = caption, Content = message, PrimaryButtonText = AppStrings.Yes, CloseButtonText = AppStrings.No,
                PrimaryButtonAppearance = ControlAppearance.Primary, CloseButtonAppearance = ControlAppearance.Secondary
            };
            var result = await dialog.ShowAsync().ConfigureAwait(true);
            // As with OK/Cancel, anything other than the primary button is reported as No.
            return result == ContentDialogResult.Primary ? MessageResult.Yes : MessageResult.No;
        }).ConfigureAwait(false);
    }

    public async Task<MessageResult> ShowYesNoCancelAsync(string message, string caption)
    {
        return await _dispatcherService.InvokeAsync(async () =>
        {
            var dialog = new ContentDialog(_presenter.Presenter)
            {
                Title = caption, Content = message, PrimaryButtonText = AppStrings.Yes, SecondaryButtonText = AppStrings.No, CloseButtonText = AppStrings.Cancel,
                PrimaryButtonAppearance = ControlAppearance.Primary, SecondaryButtonAppearance = ControlAppearance.Secondary, CloseButtonAppearance = ControlAppearance.Secondary
            };
            var result = await dialog.ShowAsync().ConfigureAwait(true);
            // Closing the dialog with the close button gives ContentDialogResult.None, which is
            // reported as Cancel; primary maps to Yes and secondary to No.
            return result switch
            {
                ContentDialogResult.None => MessageResult.Cancel,
                ContentDialogResult.Primary => MessageResult.Yes,
                ContentDialogResult.Secondary => MessageResult.No,
                _ => throw new ArgumentOutOfRangeException()
            };
        }).ConfigureAwait(false);
    }

    public async Task<MessageResult> ShowCustomMessageAsync(string message, string caption, string yesText, string noText, string cancelText)
    {
        return await _dispatcherService.InvokeAsync(async () =>
        {
            // The same three-button mapping as ShowYesNoCancelAsync, with caller-supplied labels,
            // so a Yes result means the button labelled yesText was pressed.
            var dialog = new ContentDialog(_presenter.Presenter)
            {
                Title = caption, Content = message, PrimaryButtonText = yesText, SecondaryButtonText = noText, CloseButtonText = cancelText,
                PrimaryButtonAppearance = ControlAppearance.Primary, SecondaryButtonAppearance = ControlAppearance.Secondary, CloseButtonAppearance = ControlAppearance.Secondary
            };
            var result = await dialog.ShowAsync().ConfigureAwait(true);
            return result switch
            {
                ContentDialogResult.None => MessageResult.Cancel,
                ContentDialogResult.Primary => MessageResult.Yes,
                ContentDialogResult.Secondary => MessageResult.No,
                _ => throw new ArgumentOutOfRangeException()
            };
        }).ConfigureAwait(false);
    }

    /// <summary>
    /// Blocks the caller until the dialog closes: the system MessageBox is shown modally inside the
    /// dispatcher call.
    /// </summary>
    public void ShowInformation(string message, string caption)
    {
        _dispatcherService.Invoke(() =>
        {
            MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Information);
        });
    }

    public void ShowWarning(string message, string caption)
    {
        _dispatcherService.Invoke(() =>
        {
            MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Warning);
        });
    }

    public void ShowError(string message, string caption)
    {
        _dispatcherService.Invoke(() =>
        {
            MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Error);
        });
    }

    public MessageResult ShowOkCancel(string message, string caption)
    {
        // Starts as None and is written inside the dispatcher callback; GetResult maps it back to
        // None if the callback never assigns it.
        var result = MessageBoxResult.None;

        _dispatcherService.Invoke(() =>
        {
            // Cancel is passed as the default result of the box.
            result = MessageBox.Show(message, caption, MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.Cancel);
        });

        return GetResult(result);
    }

    public MessageResult ShowYesNo(string message, string caption)
    {
        var result = MessageBoxResult.None;

        _dispatcherService.Invoke(() =>
        {
            // The default result here is No, so the negative answer is the default.
            result = MessageBox.Show(message, caption, MessageBoxButton.YesNo, MessageBoxImage.Question,
                MessageBoxResult.No);
        });

        return GetResult(result);
    }

    public MessageResult ShowYesNoCancel(string message, string caption)
    {
        var result = MessageBoxResult.None;

        _dispatcherService.Invoke(() =>
        {
            result = MessageBox.Show(message, caption, MessageBoxButton.YesNoCancel, MessageBoxImage.Question,
                MessageBoxResult.Cancel);
        });

        return GetResult(result);
    }

    public string? ShowSaveDialog(string fileName, string extension, string extensionName,
        string? initialDirectory = null)
    {
        // A single-type filter, e.g. extension "pdf" and name "PDF" give "PDF (.pdf)|*.pdf".
        var filter = $"{extensionName} (.{extension})|*.{extension}";
        // Save returns an empty string when the user cancels, so this overload returns "" rather
        // than null in that case; callers test with string.IsNullOrEmpty.
        var savedFileName = "";

        _dispatcherService.Invoke(() => savedFileName = Save(fileName, initialDirectory, filter));

        return savedFileName;
    }

    public Task<string?> ShowSaveDialogAsync(string fileName, string extension, string extensionName,
        string? initialDirectory = null)
    {
        // The dialog runs synchronously before this returns, so the task is already complete and
        // awaiting it never yields.
        return Task.FromResult(ShowSaveDialog(fileName, extension, extensionName, initialDirectory));
    }

    public string? ShowSaveDialog(string fileName, string[] extensions, string[] extensionNames,
        string? initialDirectory = null)
    {
        // CreateFilter throws before any dialog opens if either array is null or the lengths
        // differ.
        var filter = CreateFilter(extensions, extensionNames);
        var savedFileName = "";

        _dispatcherService.Invoke(() => savedFileName = Save(fileName, initialDirectory, filter));

        return savedFileName;
    }

    public Task<string?> ShowSaveDialogAsync(string fileName, string[] extensions, string[] extensionNames,
        string? initialDirectory = null)
    {
        return Task.FromResult(
            ShowSaveDialog(fileName, extensions, extensionNames, initialDirectory));
    }

    public Task<string?> ShowFileOpenDialogAsync(string[] extensions, string[] extensionNames,
        string? initialDirectory = null)
    {
        return Task.FromResult(ShowFileOpenDialog(extensions, extensionNames, initialDirectory));
    }

    public string? ShowFileOpenDialog(string extension, string extensionName, string? initialDirectory = null)
    {
        var filter = $"{extensionName} (.{extension})|*.{extension}";

        // Unlike the save overloads, this dialog is shown directly on the calling thread rather
        // than through the dispatcher service.
        var openFileDialog = new OpenFileDialog
        {
            Filter = filter, InitialDirectory = initialDirectory
        };
        // ShowDialog returns a nullable bool; only true means a file was chosen, so false and null
        // both lead to the null return below.
        var result = openFileDialog.ShowDialog(Application.Current.MainWindow);

        if (result == true)
        {
            // Only a confirmed selection is added to the recent-files list.
            _recentFilesService.AddFile(openFileDialog.FileName);
            return openFileDialog.FileName;
        }

        return null;
    }

    public Task<string?> ShowFileOpenDialogAsync(string extension, string extensionName, string? initialDirectory)
    {
        return Task.FromResult(ShowFileOpenDialog(extension, extensionName, initialDirectory));
    }

    public string? ShowFileOpenDialog(string[] extensions, string[] extensionNames,
        string? initialDirectory = null)
    {
        var filter = CreateFilter(extensions, extensionNames);

        var openFileDialog = new OpenFileDialog
        {
            Filter = filter, InitialDirectory = initialDirectory
        };
        var result = openFileDialog.ShowDialog(Application.Current.MainWindow);

        if (result == true)
        {
            _recentFilesService.AddFile(openFileDialog.FileName);
            return openFileDialog.FileName;
        }

        return null;
    }

    private static MessageResult GetResult(MessageBoxResult result)
    {
        // MessageBoxResult.None (no button recorded) maps to MessageResult.None; any value other
        // than the five listed throws.
        return result switch
        {
            MessageBoxResult.None => MessageResult.None,
            MessageBoxResult.OK => MessageResult.Ok,
            MessageBoxResult.Cancel => MessageResult.Cancel,
            MessageBoxResult.Yes => MessageResult.Yes,
            MessageBoxResult.No => MessageResult.No,
            _ => throw new ArgumentOutOfRangeException(nameof(result), result, null)
        };
    }

    private string Save(string fileName, string? initialDirectory, string filter)
    {
        // The loop runs until the user either picks a path that passes IsFileGoodForWriting or
        // cancels the dialog.
        var notFinalised = true;
        var saveFileDialog = new SaveFileDialog
        {
            Filter = filter
        };
        // Empty or null values leave the dialog's own default directory and file name in place.
        if (!string.IsNullOrEmpty(initialDirectory))
        {
            saveFileDialog.InitialDirectory = initialDirectory;
        }
        if (!string.IsNullOrEmpty(fileName))
        {
            saveFileDialog.FileName = fileName;
        }
        var fileNameSave = string.Empty;

        while (notFinalised)
        {
            var result = saveFileDialog.ShowDialog(Application.Current.MainWindow);

            if (result == true)
            {
                if (IsFileGoodForWriting(saveFileDialog.FileName))
                {
                    fileNameSave = saveFileDialog.FileName;
                    notFinalised = false;
                }
                else
                {
                    // The notice is started without awaiting it, and the loop then shows the same
                    // dialog again, still holding the rejected name.
                    ShowInformationAsync(
                        ErrorMessageStrings.CannotAccessFile,
                        ErrorMessageStrings.Caption_CannotAccessFile);
                }
            }
            else
            {
                // On cancel the loop ends with fileNameSave still empty, and that empty string is
                // what reaches AddFile and the caller.
                notFinalised = false;
            }
        }

        _recentFilesService.AddFile(fileNameSave);
        return fileNameSave;
    }

    private static string CreateFilter(string[] extensions, string[] extensionNames)
    {
        // A single ArgumentNullException names extensions even when extensionNames is the null
        // one.
        if (extensions == null || extensionNames == null)
        {
            throw new ArgumentNullException(
                nameof(extensions), @"Extensions and extension names cannot be null");
        }

        if (extensionNames.Length != extensions.Length)
        {
            throw new ArgumentException($"Extension ({extensions.Length}) and extension name ({extensionNames.Length}) arrays must be same length");
        }

        var sb = new StringBuilder();
        // Drops the trailing separator left by each loop; the length check keeps it from failing
        // on an empty builder.
        void RemoveLastChar()
        {
            if (sb.Length > 0)
            {
                sb.Remove(sb.Length - 1, 1);
            }
        }

        // Builds an "all supported types" entry followed by one entry per type, e.g. ["pdf","rtf"]
        // with ["PDF","RTF"] gives the AppStrings.All text + "|*.pdf;*.rtf|PDF (.pdf)|*.pdf|RTF
        // (.rtf)|*.rtf".
        sb.Append(AppStrings.All);
        sb.Append('|');
        foreach (var extension in extensions)
        {
            sb.Append($"*.{extension};");
        }
        // With empty arrays each RemoveLastChar strips the '|' appended just before it, leaving
        // only the AppStrings.All text.
        RemoveLastChar();
        sb.Append('|');
        for (var i = 0; i < extensions.Length; i++)
        {
            sb.Append($"{extensionNames[i]} (.{extensions[i]})|*.{extensions[i]}");
            sb.Append('|');
        }
        RemoveLastChar();

        return sb.ToString();
    }


    private static bool IsFileGoodForWriting(string filePath)
    {
        if (string.IsNullOrEmpty(filePath))
        {
            return false;
        }

        FileStream? fileStream = null;
        var file = new FileInfo(filePath);
        try
        {
            // OpenOrCreate with FileShare.None probes for exclusive access: the open fails if
            // another process holds the file or the location cannot be opened, and a missing file
            // is created empty by this probe.
            fileStream = file.Open(FileMode.OpenOrCreate, FileAccess.Read, FileShare.None);
        }
        catch (Exception ex)
        {
            Log.LogError(ex, "Cannot write file at {filePath}", filePath);
            // file is not accessible 
            return false;
        }
        finally
        {
            // The finally block closes the probe stream, so a successful probe leaves no handle
            // open before the caller writes the file.
            fileStream?.Close();
        }

        return true;
    }
}
