/*
 * Shares one or more files. It uses the Windows share dialog bound to the app's main window, or,
 * when that dialog is unavailable, opens a mail popup with the files attached. Support is decided
 * once in the constructor and stored in IsSupported. ShareImageAsync writes a stream to a
 * temporary bitmap file and passes it through ShareFileAsync to ShareFilesAsync, which picks the
 * route. The nested helper reaches the share manager and dialog for a window handle through their
 * COM interop interface.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Interop;
using Windows.Storage;
using Microsoft.Extensions.Logging;
using IxviVelStudio2.AppMedia;
using IxviVelStudio2.Resources.Branding;
using IxviVelStudio2.Resources.Strings;
using IxviVelStudio2.Win32;
using WinRT;
using UwpTransfer = Windows.ApplicationModel.DataTransfer;

namespace IxviVelStudio2.Services
{
    public class ShareService : IShareService
    {
        private static readonly ILogger Log = BelsaBex.Logging.LogFactoryManager.CreateLogger(nameof(ShareService));

        public bool IsSupported { get; }

        /// <summary>
        /// IsSupported needs both Windows 10 or later and the share manager reporting support. Any
        /// exception during the check is logged and leaves it false, so construction never fails
        /// here.
        /// </summary>
        public ShareService(IOSVersionHelper versionHelper)
        {
            try
            {
                IsSupported = versionHelper.OperatingSystem >= WindowsVersion.Windows10
                    ? UwpTransfer.DataTransferManager.IsSupported()
                    : false;
            }
            catch
            {
                Log.LogInformation("Sharing is not supported on this platform");
                IsSupported = false;
            }
            
        }
        
        /// <summary>
        /// The image (a bitmap) is written to a file in the temp folder, which is then shared. The
        /// file is written on the caller's thread, as the share dialog needs the main window's.
        /// </summary>
        public Task ShareImageAsync(Stream image)
        {
            // The name is the app name plus a timestamp to the second. File.Create replaces any
            // existing file with that name, so a second image shared within the same second
            // overwrites the first.
            var filePath = Path.Combine(Path.GetTempPath(), $"{BrandStrings.AppName}_{DateTime.Now:yyyyMMdd_HHmmss}.bmp");
            // Rewinding only when the stream is seekable lets a stream the caller has just written
            // be copied from its start. A non-seekable stream is copied from its current position.
            if (image.CanSeek)
            {
                image.Position = 0;
            }
            // Disposing the file stream flushes and closes it before the path is handed on for
            // sharing.
            using (var file = File.Create(filePath))
            {
                image.CopyTo(file);
            }
            return ShareFileAsync(filePath);
        }

        public Task ShareFileAsync(string filePath)
        {
            return ShareFilesAsync(new []{filePath});
        }
        public async Task ShareFilesAsync(IEnumerable<string> filePaths)
        {
            // Materialises the sequence once, reusing it if it is already an array, so the chosen
            // route gets a fixed list.
            var files = filePaths as string[] ?? filePaths.ToArray();
            if (IsSupported)
            {
                // ConfigureAwait(false) lets the rest run off the captured context, and nothing
                // after the await touches the UI.
                await ShareViaShareUI(files).ConfigureAwait(false);
            }
            else
            {
                ShareViaEmail(files);
            }
        }


        /// <summary>
        /// Each path is turned into a storage file before the dialog opens. These awaits sit
        /// outside the try block, so a failure from GetFileFromPathAsync reaches the caller's task
        /// instead of being logged.
        /// </summary>
        private static async Task ShareViaShareUI(string[] files)
        {
            var filesToShare = new List<IStorageFile>();
            foreach (var filePath in files)
            {
                var storageFile = await StorageFile.GetFileFromPathAsync(filePath);
                filesToShare.Add(storageFile);
            }

            var hWnd = new WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle;
            UwpTransfer.DataTransferManager manager;


            // Fills in the title, description, text and files when the dialog asks for data, then
            // unsubscribes itself so a later share does not deliver these files again. It captures
            // manager, which is assigned before the subscription, so manager is always set when
            // the handler runs.
            void HandleDataRequested(UwpTransfer.DataTransferManager sender, UwpTransfer.DataRequestedEventArgs args)
            {
                var request = args.Request;
                request.Data.Properties.Title = AppStrings.ShareFile;
                request.Data.Properties.Description = AppStrings.SharingAFile;
                request.Data.SetText(string.Format(AppStrings.SharedFrom, BrandStrings.AppName));
                request.Data.SetStorageItems(filesToShare);

                manager.DataRequested -= HandleDataRequested;
            }
            try
            {
                // The manager and the dialog are both tied to the main window's handle. Any
                // failure here is logged and swallowed, so the returned task completes normally.
                manager = DataTransferManagerHelper.GetForWindow(hWnd);
                manager.DataRequested += HandleDataRequested;
                DataTransferManagerHelper.ShowShareUIForWindow(hWnd);
            }
            catch (Exception e)
            {
                Log.LogError(e, "Failed to share file(s)");
            }

        }
        
        /// <summary>
        /// The fallback route when IsSupported is false: every file is added as an attachment
        /// before SendMailPopup is called.
        /// </summary>
        private static void ShareViaEmail(string[] files)
        {
            var mapi = new MAPI();
            foreach (var filePath in files)
            {
                mapi.AddAttachment(filePath);
            }
            mapi.SendMailPopup("", "");
        }
    
        /// <summary>
        /// Wraps the interop interface of the share manager type, giving a share manager and a
        /// share dialog for a given window handle.
        /// </summary>
        private static class DataTransferManagerHelper
        {
            // Source: https://docs.microsoft.com/en-us/windows/uwp/app-to-app/share-data

            private static readonly Guid _dtm_iid = new Guid(0xa5caee9b, 0x8708, 0x49d1, 0x8d, 0x36, 0x67, 0xd2, 0x5a, 0x8d, 0xa0, 0x0c);
            /// <summary>
            /// Queried from the share manager type through WinRT's As on every access rather than
            /// cached.
            /// </summary>
            private static IDataTransferManagerInterop DataTransferManagerInterop => UwpTransfer.DataTransferManager.As<IDataTransferManagerInterop>();

            [ComImport, Guid("3A3DCD6C-3EAB-43DC-BCDE-45671CE800C8")]
            [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
            public interface IDataTransferManagerInterop
            {
                IntPtr GetForWindow([In] IntPtr appWindow, [In] ref Guid riid);
                void ShowShareUIForWindow(IntPtr appWindow);
            }

            public static UwpTransfer.DataTransferManager GetForWindow(System.IntPtr hwnd)
            {
                var interop = DataTransferManagerInterop;
                var riid = _dtm_iid;
                // GetForWindow returns a raw interface pointer for the requested interface id, and
                // FromAbi wraps it as a projected DataTransferManager.
                var dtm = interop.GetForWindow(hwnd, ref riid);
                return MarshalInterface<UwpTransfer.DataTransferManager>.FromAbi(dtm);
            }

            public static void ShowShareUIForWindow(System.IntPtr hwnd)
            {
                DataTransferManagerInterop.ShowShareUIForWindow(hwnd);
            }
        }
    }


}
