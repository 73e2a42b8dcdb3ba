/*
 * A Label subclass that adds no behaviour of its own.
 */
using Xamarin.Forms;

namespace com.teldavio.heartdonor.Controls
{
	public class HtmlFormattedLabel : Label
	{
		public HtmlFormattedLabel()
		{
		}
	}
}
