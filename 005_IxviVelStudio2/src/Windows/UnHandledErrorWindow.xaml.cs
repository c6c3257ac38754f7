/*
 * Shows an unhandled exception to the user with a contact line and the exception text. The text
 * can be revealed, copied by double-click, or the newest log file can be sent through the share
 * service, with a message box for each failure.
 */
using IxviVelStudio2.Resources.Branding;
using IxviVelStudio2.Resources.Strings;
using IxviVelStudio2.Services;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Wpf.Ui.Hardware;
using MessageBox = System.Windows.MessageBox;

namespace IxviVelStudio2.Windows
{
    /// <summary>
    /// Interaction logic for UnhandledErrorWindow.xaml
    /// User presented window when application has encountered unexpected, unrecoverable error.
    /// </summary>
    public partial class UnHandledErrorWindow
    {
        private readonly IShareService _shareService;

        public UnHandledErrorWindow(Exception uncaughtException, IShareService shareService)
        {
            _shareService = shareService;

            InitializeComponent();

            // The localized contact text is a format string filled with the brand company name.
            ContactTB.Text = string.Format(AppStrings.CrashContactVendor, BrandStrings.CompanyName);
            ErrorDetailsTb.Text = uncaughtException.ToString();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
            => Close();
        

        private void ExpandDetails_Click(object sender, RoutedEventArgs e)
        {
            ErrorDetailsTb.Visibility = Visibility.Visible;
            DetailsBtn.IsEnabled = false; // prevent multiple clicks
        }

        private void ErrorDetailsTb_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ErrorDetailsTb.SelectAll();
            // This copies the full text even if the user had selected only part of it.
            System.Windows.Clipboard.SetText(ErrorDetailsTb.Text);
        }

        private async void ShareButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var info = new DirectoryInfo(OptiToolDirectories.LogFolderPath);
                var files = info.GetFiles("*.txt");
                if (files.Length > 0)
                {
                    // Picks the .txt file with the latest write time; GetFiles searches only the
                    // top level of the log folder.
                    FileInfo newestFile = files.OrderByDescending(f => f.LastWriteTime).First();
                    try
                    {
                        // Only a thrown exception counts as failure.
                        await _shareService.ShareFileAsync(newestFile.FullName);
                    }
                    catch (Exception)
                    {
                        _ = MessageBox.Show(this, ErrorMessageStrings.FailedToShareTodayLog, ErrorMessageStrings.Caption_SharingFailed, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                else
                {
                    // This is reached when the folder exists but holds no .txt files.
                    _ = MessageBox.Show(this, AppStrings.NoLogsToShare, AppStrings.Caption_CannotShare, MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch
            {
                // The outer catch covers errors before sharing, such as a missing log folder, and
                // shows the same message as a failed share.
                _ = MessageBox.Show(this, ErrorMessageStrings.FailedToShareTodayLog, ErrorMessageStrings.Caption_SharingFailed, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
