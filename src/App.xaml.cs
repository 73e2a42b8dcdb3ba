/*
 * Starts the Xamarin.Forms app by loading its XAML, then shows CalculatorPage inside a
 * NavigationPage as the root page on every platform.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace com.teldavio.heartdonor
{
    public partial class App : Application
    {

        public App()
        {
            // Loads App.xaml before the page is built, so app-level resources exist when
            // CalculatorPage is created.
            InitializeComponent();

            if (Device.RuntimePlatform == Device.iOS)
            {
                MainPage = new NavigationPage(new CalculatorPage());
            }
            else
            {
                MainPage = new NavigationPage(new CalculatorPage());
            }
        }
    }
}
