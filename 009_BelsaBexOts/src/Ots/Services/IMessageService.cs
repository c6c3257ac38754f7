/*
 * Declares the program's message boxes and file dialogs, most of them in both a blocking form and
 * an awaitable form. Message methods take the text and the window caption. Choice methods return a
 * MessageResult naming the button pressed, and dialog methods return the chosen path.
 */
using System.Threading.Tasks;

namespace BelsaBex.Ots.Services
{
    /// <summary>
    /// Message boxes and file dialogs; the program supplies it. A dialog returns null when the
    /// user cancels it.
    /// </summary>
    public interface IMessageService
    {
        Task ShowInformationAsync(string message, string caption);

        Task ShowWarningAsync(string message, string caption);

        Task ShowErrorAsync(string message, string caption);

        Task<MessageResult> ShowOkCancelAsync(string message, string caption);

        Task<MessageResult> ShowYesNoAsync(string message, string caption);

        Task<MessageResult> ShowYesNoCancelAsync(string message, string caption);

        /// <summary>
        /// The three texts are the captions of the yes, no and cancel buttons; the result tells
        /// which of those the user pressed.
        /// </summary>
        Task<MessageResult> ShowCustomMessageAsync(string message, string caption, string yesText, string noText, string cancelText);

        void ShowInformation(string message, string caption);

        void ShowWarning(string message, string caption);

        void ShowError(string message, string caption);

        MessageResult ShowOkCancel(string message, string caption);

        MessageResult ShowYesNo(string message, string caption);

        MessageResult ShowYesNoCancel(string message, string caption);

        /// <summary>
        /// Returns the chosen path, or null on cancel; a null initialDirectory leaves the starting
        /// folder to the implementation.
        /// </summary>
        string ShowSaveDialog(string fileName, string extension, string extensionName, string initialDirectory = null);

        /// <summary>
        /// A save dialog for one kind of file, with no file name offered.
        /// </summary>
        string ShowSaveDialog(string filter, string product) => ShowSaveDialog(string.Empty, filter, product);

        /// <summary>
        /// Gives the same result as the blocking form, but the caller awaits it instead of
        /// blocking.
        /// </summary>
        Task<string> ShowSaveDialogAsync(string fileName, string extension, string extensionName, string initialDirectory = null);

        /// <summary>
        /// The array forms offer several file kinds in one dialog, each extension given with its
        /// own name.
        /// </summary>
        string ShowSaveDialog(string fileName, string[] extensions, string[] extensionNames, string initialDirectory = null);

        Task<string> ShowSaveDialogAsync(string fileName, string[] extensions, string[] extensionNames, string initialDirectory = null);

        string ShowFileOpenDialog(string extension, string extensionName, string initialDirectory = null);

        /// <summary>
        /// Unlike the other dialog methods, this overload has no default for initialDirectory, so
        /// callers must pass it, even when it is null.
        /// </summary>
        Task<string> ShowFileOpenDialogAsync(string extension, string extensionName, string initialDirectory);

        string ShowFileOpenDialog(string[] extensions, string[] extensionNames, string initialDirectory = null);

        Task<string> ShowFileOpenDialogAsync(string[] extensions, string[] extensionNames, string initialDirectory = null);
    }
}
