// Stand-in for CarouselViewControl of the CarouselView.FormsPlugin package, which is not served
// here: it shows one page of its ItemsSource at a time, the page at Position.
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace CarouselView.FormsPlugin.Abstractions
{
    public class CarouselViewControl : ContentView
    {
        private IEnumerable m_ItemsSource;
        private int m_Position;

        public IEnumerable ItemsSource
        {
            get { return m_ItemsSource; }
            set { m_ItemsSource = value; ShowPage(); }
        }

        /// <summary>
        /// Index of the page shown; setting it is a swipe to that page.
        /// </summary>
        public int Position
        {
            get { return m_Position; }
            set { m_Position = value; ShowPage(); }
        }

        /// <summary>
        /// Makes the page at Position from its DataTemplate, or shows the item itself where it is a
        /// View. The page is this view's content, so it takes the carousel's BindingContext.
        /// </summary>
        private void ShowPage()
        {
            object item = m_ItemsSource?.Cast<object>().ElementAtOrDefault(m_Position);
            Content = item is DataTemplate template ? (View)template.CreateContent() : item as View;
        }
    }
}
