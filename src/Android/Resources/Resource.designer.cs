// Resource ids for the layouts in Resources/layout, kept in source as Xamarin.Android projects do.
namespace com.teldavio.heartdonor.Android
{
	public partial class Resource
	{
		public partial class Layout
		{
			public const int Tabbar = 0x7f030000;
			public const int Toolbar = 0x7f030001;
		}
	}
}
