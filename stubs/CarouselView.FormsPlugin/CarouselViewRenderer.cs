// Stand-in for the Android renderer of the CarouselView.FormsPlugin package, which is not served
// here.
namespace CarouselView.FormsPlugin.Android
{
    public class CarouselViewRenderer
    {
        /// <summary>
        /// Registers the renderer on a real device. Nothing is drawn here, so there is no renderer
        /// to register and this does nothing.
        /// </summary>
        public static void Init()
        {
        }
    }
}
