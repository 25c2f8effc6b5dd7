#pragma warning disable 1591

namespace TestApp {
    
    
    /// <summary>
    /// MainWindow
    /// </summary>
    public partial class MainWindow : System.Windows.Window {
        
        /// <summary>
        /// MainWindow
        /// </summary>
        public MainWindow() {
            // The data context is set before InitializeComponent so the XAML bindings resolve
            // against the view model at load.
            this.DataContext = new MainWindowViewModel();
            this.InitializeComponent();
        }
    }
}
#pragma warning restore 1591
