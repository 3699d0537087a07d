/*
 * Page that shows a web view laid out by its XAML.
 */
using Xamarin.Forms;

namespace MinnanoMeishi
{
	/// <summary>
	/// WebView
	/// </summary>
	public partial class WebViewPage : CustomContentPage
	{
		public WebViewPage()
		{
			InitializeComponent();
		}
	}
}
