namespace TestApp {
    public partial class App : System.Windows.Application {
    }
}
