namespace InstantConvertPro {

    public partial class App : System.Windows.Application {
    }
}
