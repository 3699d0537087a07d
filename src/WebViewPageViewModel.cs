/*
 * Builds what a web view page shows. Without a device Udid it only shows an error alert, leaving
 * Title and WebSource unset. With an order it builds an HTML page that posts the order to url as a
 * hidden field; otherwise it loads url directly.
 */
using System;
using Xamarin.Forms;
#pragma warning disable IDE0044,CA2211

namespace MinnanoMeishi
{
	public class WebViewPageViewModel : ViewModelBase
	{
		public WebViewPageViewModel(string title, string url, string order = null)
		{
			if (string.IsNullOrEmpty(DeviceInfoManager.Instance.Udid))
			{
				Device.BeginInvokeOnMainThread(() => {
					Application.Current.MainPage.DisplayAlert("エラー", "ページを表示できません", "閉じる");
				});
				return;
			}
			Title = title;
			if (!string.IsNullOrEmpty(order))
			{
				// The value attribute is quoted with ', so "it's" becomes "it&#039;s" to keep the
				// attribute closed.
				order = order.Replace("'", "&#039;");
				this.WebSource = new HtmlWebViewSource()
				{
					Html = "<html><head><meta charset='utf-8'></head><body><p><font size='7'>ただいま接続中です</font></p><form action='"
					 + url + "' method='POST' id='form'><input type='hidden' name='Order' value='"
					 + order + "'></form><script type='text/javascript' language='javascript'>document.getElementById('form').submit();</script></body></html>"
				};
				return;
			}
			else
			{
				this.WebSource = url;
			}
		}

		/// <summary>
		/// Raises no change notification, so only the value set in the constructor reaches
		/// bindings.
		/// </summary>
		public WebViewSource WebSource { get; set; }

		string title;
		public string Title
		{
			get
			{
				return title;

			}
			set
			{
				title = value;
				OnPropertyChanged(nameof(Title));
			}
		}
	}
}
