/*
 * Main window; assigns a new view model as data context, then loads its markup.
 */
namespace TestApp {
    
    
    public partial class MainWindow : System.Windows.Window {
        
        public MainWindow() {
            this.DataContext = new MainWindowViewModel();
            this.InitializeComponent();
        }
    }
}
