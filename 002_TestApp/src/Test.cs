#pragma warning disable 1591

namespace TestApp {
    
    
    /// <summary>
    /// Test
    /// </summary>
    public partial class Test : System.Windows.Controls.Page {
        
        /// <summary>
        /// Test
        /// </summary>
        public Test() {
            // Loads the markup in Test.xaml; the page itself defines no other behavior.
            this.InitializeComponent();
        }
    }
}

#pragma warning restore 1591
