// Stand-in for the Serilog RichTextBox sink (Serilog.Sinks.RichTextBox.Wpf): writes each formatted event to the end of a WPF RichTextBox.
using System.IO;
using System.Windows.Threading;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting.Display;
using Serilog.Sinks.RichTextBox;

namespace Serilog.Sinks.RichTextBox
{
    /// <summary>Formats on the caller's thread and appends on the box's dispatcher, keeping the end in view.</summary>
    public sealed class RichTextBoxSink(System.Windows.Controls.RichTextBox richTextBox, MessageTemplateTextFormatter formatter) : ILogEventSink
    {
        public void Emit(LogEvent logEvent)
        {
            var writer = new StringWriter();
            formatter.Format(logEvent, writer);
            var text = writer.ToString();
            richTextBox.Dispatcher.BeginInvoke(DispatcherPriority.Background, () =>
            {
                richTextBox.AppendText(text);
                richTextBox.ScrollToEnd();
            });
        }
    }
}

namespace Serilog
{
    public static class RichTextBoxSinkConfigurationExtensions
    {
        private const string DefaultOutputTemplate = "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}";

        public static LoggerConfiguration RichTextBox(
            this LoggerSinkConfiguration sinkConfiguration,
            System.Windows.Controls.RichTextBox richTextBox,
            string outputTemplate = DefaultOutputTemplate,
            IFormatProvider? formatProvider = null,
            LogEventLevel restrictedToMinimumLevel = LevelAlias.Minimum) =>
            sinkConfiguration.Sink(new RichTextBoxSink(richTextBox, new MessageTemplateTextFormatter(outputTemplate, formatProvider)), restrictedToMinimumLevel);
    }
}
