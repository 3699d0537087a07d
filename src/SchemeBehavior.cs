/*
 * Hooks a CustomWebView's navigation events and acts on the URL of each page load. Query actions
 * drive the checkout flow: "end" empties the cart and marks the order done, "input_customer"
 * pushes the stored user JSON into the page, and "input_shipping" reads user data back into
 * DeviceInfoManager. A "close" scheme leaves the page, going to the top page only after an order
 * has ended. Handlers rely on contol, which is set in OnAttachedTo and cleared on detach, so
 * events arriving outside that window would find it null.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MinnanoMeishi
{
	/// <summary>
	/// WebViewのhookイベント
	/// </summary>
	public class SchemeBehavior : Behavior<CustomWebView>
	{
		CustomWebView contol;

		/// <summary>
		/// Set once an end action is seen and never reset; it decides where a later close URL
		/// leads.
		/// </summary>
		bool orderEndFlg = false;

		protected override void OnAttachedTo(CustomWebView bindable)
		{
			base.OnAttachedTo(bindable);

			contol = bindable;
			contol.NavigatingReceived += OnNavigating;
			contol.NavigatedReceived += OnNavigated;
		}

		protected override void OnDetachingFrom(CustomWebView bindable)
		{
			base.OnDetachingFrom(bindable);

			contol.NavigatingReceived -= OnNavigating;
			contol.NavigatedReceived -= OnNavigated;
			contol = null;
		}

		void OnNavigating(object sender, WebNavigatingEventArgs e)
		{
			// new Uri throws for a relative or malformed URL, so each URL here must be absolute.
			var uri = new Uri(e.Url);

			// Checks are substring matches on the query and only the first matching action runs.
			if(uri.Query.Contains("action=end"))
			{
				DelCartItem();
				orderEndFlg = true;
			}
			else
			if(uri.Query.Contains("action=input_customer"))
			{
				//Google認証等でユーザーの情報を上書きしているため、ここで再度上書きする
				Task.Run(async () =>
				{
					// The wait runs on a thread-pool thread; BeginInvokeOnMainThread returns to
					// the UI thread for the script call.
					await Task.Delay(500);

					if (Device.RuntimePlatform == Device.Android)
					{
						Device.BeginInvokeOnMainThread(async () =>
						{
							// ToJsStringExpression passes the JSON as a percent-encoded literal,
							// so quotes in it cannot break the call.
							await contol.EvaluateJavaScriptAsync($"GetUserData({ToJsStringExpression(DeviceInfoManager.Instance.UserDataJson)})");
						});

					}
					else if (Device.RuntimePlatform == Device.iOS)
					{
						Device.BeginInvokeOnMainThread(async () =>
						{
							// On iOS the custom path wraps the script in JSON.stringify and
							// decodes the result.
							await contol.CustomEvaluateJavaScriptAsync($"GetUserData({ToJsStringExpression(DeviceInfoManager.Instance.UserDataJson)})");
						});
					}
				});
				
			}
			else
			if(uri.Query.Contains("action=input_shipping"))
			{
				Task.Run(async () =>
				{
					await Task.Delay(500);

					if (Device.RuntimePlatform == Device.Android)
					{
						Device.BeginInvokeOnMainThread(async () =>
						{
							var userDataJson = await contol.EvaluateJavaScriptAsync("SendUserData()");
							// A null or empty result, which the iOS path gives when the script
							// fails, leaves the stored data unchanged.
							if(!string.IsNullOrEmpty(userDataJson))
							{
								DeviceInfoManager.Instance.UserDataJson = userDataJson;
							}
						});
					}
					else if (Device.RuntimePlatform == Device.iOS)
					{
						Device.BeginInvokeOnMainThread(async () =>
						{
							var userDataJson = await contol.CustomEvaluateJavaScriptAsync("SendUserData()");
							if(!string.IsNullOrEmpty(userDataJson))
							{
								DeviceInfoManager.Instance.UserDataJson = userDataJson;
							}
						});
					}
				});
			}

			// Scheme checks are separate from the query actions, so a close URL carrying
			// action=end both clears the cart and goes to the top page.
			if (uri.Scheme == "close")
			{
				if(orderEndFlg)
				{
					PageManager.SetNavigationMainPage<TopPage>(
						new TopPageViewModel(PushNotificationManager.PushType.None, false, false), true);
				}
				else
				{
					PageManager.PopAsync();
				}
			}
			else
			if(uri.Scheme == "mailto" || uri.Scheme == "tel")
			{
				Device.OpenUri(new Uri(e.Url));
				// Cancelling stops the web view from loading the mailto or tel URL after it is
				// handed to the system.
				e.Cancel = true;
			}
		}

		void OnNavigated(object sender, WebNavigatedEventArgs e)
		{
			var uri = new Uri(e.Url);

			if(uri!=null && uri.Scheme == "close")
			{
				// Close URLs return before the visibility update.
				return;
			}

			//Google認証等でユーザーの情報を上書きしているため、ここで再度上書きする
			if (uri.Query.Contains("action=input_shipping"))
			{
				// On iOS shipping data is read a second time once the navigation has finished.
				if (Device.RuntimePlatform == Device.iOS)
				{
					Task.Run(async () =>
					{
						await Task.Delay(500);

						Device.BeginInvokeOnMainThread(async () =>
						{
							var userDataJson = await contol.CustomEvaluateJavaScriptAsync("SendUserData()");
							if (!string.IsNullOrEmpty(userDataJson))
							{
								DeviceInfoManager.Instance.UserDataJson = userDataJson;
							}
						});

					});
				}
			}

			// A failed load hides the web view, and a successful one shows it again.
			if (e.Result != WebNavigationResult.Success)
			{
				contol.IsVisible = false;
			}
			else
			{
				contol.IsVisible = true;
			}
		}

		private static string ToJsStringExpression(string value)
		{
			// For example, {"a":1} becomes decodeURIComponent('%7B%22a%22%3A1%7D'), and null gives
			// decodeURIComponent('').
			var encoded = Uri.EscapeDataString(value ?? string.Empty).Replace("'", "%27");
			return "decodeURIComponent('" + encoded + "')";
		}

		private void DelCartItem()
		{
			var setManager = new SetManager();
			// The cart is read once, then each item's ID is deleted through both managers.
			var items = setManager.GetCartItems();
			var setBaseManager = new SetBaseManager();
			var setManager2 = new SetManager();
			foreach (var baseItem in items)
			{
				setBaseManager.DeleteItemSetId(baseItem.ID);
				setManager2.DeleteItem(baseItem.ID);
			}
		}
	}

}
