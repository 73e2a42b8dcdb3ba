/*
 * Android entry activity that starts the shared Xamarin.Forms app. OnCreate sets the tab and
 * toolbar layouts before the base call, initialises Forms and the carousel renderer, and then
 * loads App. OnActivityResult only forwards to the base class.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Content;
using com.teldavio.heartdonor.Models;

namespace com.teldavio.heartdonor.Android
{
	[Activity(Name = "com.teldavio.heartdonor.Android.MainActivity", Label = "@string/app_name", Icon = "@drawable/icon", Theme = "@style/MyTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
	public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
	{

		protected override void OnCreate(Bundle bundle)
		{
			TabLayoutResource = Resource.Layout.Tabbar;
			ToolbarResource = Resource.Layout.Toolbar;

			base.OnCreate(bundle);

			// Forms and the carousel renderer must be initialised before LoadApplication builds
			// any pages that use them.
			Xamarin.Forms.Forms.Init(this, bundle);

			//Carousel
			CarouselView.FormsPlugin.Android.CarouselViewRenderer.Init();

			LoadApplication(new App());

		}

		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);
		}
	}

}
