/*
 * Page for entering information, whose content is built from its XAML by InitializeComponent.
 */
using Xamarin.Forms;

#pragma warning disable XA0009

namespace MinnanoMeishi
{
	/// <summary>
	/// 情報入力WebView
	/// </summary>
	public partial class InputInfomationPage : CustomContentPage
	{
		public InputInfomationPage()
		{
			InitializeComponent();
		}
	}
}
