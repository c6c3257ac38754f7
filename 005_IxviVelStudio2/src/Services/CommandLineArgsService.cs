/*
 * Parses the process arguments into three startup flags held on a shared singleton instance.
 * ProcessCommandLineArgs only ever sets flags to true, so calling it again can add flags but never
 * clears them. The help switch shows the option list in a message box and ends the process with
 * exit code 0. By then, any switches checked before it have already taken effect.
 */
namespace IxviVelStudio2.Services
{
    using System;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Windows;
    using System.Windows.Media;

    public class CommandLineArgsService
    {

        public static CommandLineArgsService Instance { get; private set; } = new CommandLineArgsService();

        private string[] _args = Array.Empty<string>();

        public void ProcessCommandLineArgs(string[] args)
        {
            _args = args ?? throw new ArgumentNullException(nameof(args));

            // Each argument must equal the switch exactly apart from case, so /nosplash matches
            // but /NOSPLASH:1 does not.
            if (_args.Contains("/NOSPLASH", StringComparer.InvariantCultureIgnoreCase))
            {
                NoSplashScreen = true;
            }

            if (_args.Contains("/DEVMODE", StringComparer.InvariantCultureIgnoreCase))
            {
                IsInDevMode = true;
            }

            if (_args.Contains("/SAFEMODE", StringComparer.InvariantCultureIgnoreCase))
            {
                IsInSafeMode = true;
                // Safe mode changes rendering for the whole WPF process, not just a flag for other
                // code to read.
                RenderOptions.ProcessRenderMode = System.Windows.Interop.RenderMode.SoftwareOnly;
            }

            if (_args.Contains("/?", StringComparer.InvariantCultureIgnoreCase))
            {
                // print all the cmdline options and then exit the program, use message box to display text.
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("/NOSPLASH : Do not display splash screen");
                sb.AppendLine("/DEVMODE : Provide developer options through the application");
                sb.AppendLine("/SAFEMODE : Start application in safe mode with reduced functionality");
                sb.AppendLine("/? : Displays this help message");

                MessageBox.Show(sb.ToString(), "Command Line Help", MessageBoxButton.OK);

                // close the application
                Environment.Exit(0);
            }
        }

        public bool NoSplashScreen { get; private set; }

        public bool IsInDevMode { get; private set; }

        public bool IsInSafeMode { get; private set; }
    }
}
