/*
 * A page whose only code loads its markup-defined content on construction.
 */
namespace TestApp {
    
    
    public partial class Test : System.Windows.Controls.Page {
        
        public Test() {
            this.InitializeComponent();
        }
    }
}
