namespace IxviVelStudio2.Views {
    
    
    /// <summary>
    /// TripCodeView
    /// </summary>
    public partial class TripCodeView : System.Windows.Controls.UserControl {
        
        public TripCodeView() {
            InitializeComponent();
        }
    }
}
