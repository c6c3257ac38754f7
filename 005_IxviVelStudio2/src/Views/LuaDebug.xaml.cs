/*
 * Hosts a debug text view that stays scrolled to the bottom and defines a RichTextBox subclass
 * whose document can be data-bound. A FlowDocument set on the Document dependency property goes
 * through OnDocumentChanged into the inherited RichTextBox.Document, which is a plain CLR property
 * and cannot be a binding target itself.
 */
using IxviVelStudio2.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace IxviVelStudio2.Views
{
    /// <summary>
    /// Interaction logic for LuaDebug.xaml
    /// </summary>
    public partial class LuaDebug : UserControl
    {
        public LuaDebug()
        {
            InitializeComponent();
        }
        private void MyRichTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Scroll to the end when the text changes
            MyScroller.ScrollToEnd();
        }
    }


    public class BindableRichTextBox : RichTextBox
    {
        /// <summary>
        /// Registered with a null default; OnDocumentChanged copies each new value into the
        /// control.
        /// </summary>
        public static readonly DependencyProperty DocumentProperty =
            DependencyProperty.Register("Document", typeof(System.Windows.Documents.FlowDocument),
                typeof(BindableRichTextBox),
                new FrameworkPropertyMetadata(null, OnDocumentChanged));

        public System.Windows.Documents.FlowDocument Document
        {
            get
            {
                return (System.Windows.Documents.FlowDocument)GetValue(DocumentProperty);
            }
            set
            {
                SetValue(DocumentProperty, value);
            }
        }

        public static void OnDocumentChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            RichTextBox rtb = (RichTextBox)obj;
            // The cast to the base RichTextBox makes this assign the inherited Document, not the
            // hiding property above, so the callback never sets the dependency property again.
            rtb.Document = (System.Windows.Documents.FlowDocument)args.NewValue;
        }
    }
}
