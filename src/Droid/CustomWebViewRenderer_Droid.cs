using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Webkit;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AWebView = Android.Webkit.WebView;

[assembly: ExportRenderer(typeof(MinnanoMeishi.CustomWebView), typeof(MinnanoMeishi.Droid.CustomWebViewRenderer_Droid))]
namespace MinnanoMeishi.Droid
{
    /// <summary>
    /// CustomWebViewのAndroidレンダラー
    /// (概要) 遷移の前に OnNavigating、読み込み後に OnNavigated を呼び、CustomEvaluateJavaScriptRequested に答える
    /// </summary>
    public class CustomWebViewRenderer_Droid : WebViewRenderer
    {
        public CustomWebViewRenderer_Droid(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement is CustomWebView oldView)
            {
                oldView.CustomEvaluateJavaScriptRequested -= OnCustomEvaluateJavaScriptRequested;
            }
            if (e.NewElement is CustomWebView newView)
            {
                newView.CustomEvaluateJavaScriptRequested += OnCustomEvaluateJavaScriptRequested;
            }
        }

        protected override WebViewClient GetWebViewClient()
        {
            return new CustomWebViewClient(this);
        }

        protected override FormsWebChromeClient GetFormsWebChromeClient()
        {
            return new CustomWebChromeClient();
        }

        /// <summary>
        /// The script runs as given; its result comes back as evaluateJavascript gives it, JSON-encoded
        /// (a JavaScript null as "null"). CustomWebView.CustomEvaluateJavaScriptAsync decodes a JSON string.
        /// </summary>
        Task<string> OnCustomEvaluateJavaScriptRequested(string script)
        {
            var result = new JavascriptResult();
            // evaluateJavascript has to be called on the UI thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (Control == null)
                {
                    result.OnReceiveValue(null);
                    return;
                }
                Control.EvaluateJavascript(script, result);
            });
            return result.JsResult;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Element is CustomWebView view)
            {
                view.CustomEvaluateJavaScriptRequested -= OnCustomEvaluateJavaScriptRequested;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// evaluateJavascript のコールバック
        /// </summary>
        class JavascriptResult : Java.Lang.Object, IValueCallback
        {
            readonly TaskCompletionSource<string> source = new TaskCompletionSource<string>();

            public Task<string> JsResult => source.Task;

            public void OnReceiveValue(Java.Lang.Object value)
            {
                source.TrySetResult(value?.ToString() ?? "null");
            }
        }

        /// <summary>
        /// 遷移・読み込みを CustomWebView に伝える WebViewClient
        /// </summary>
        class CustomWebViewClient : FormsWebViewClient
        {
            /// <summary>
            /// HtmlWebViewSource without a BaseUrl loads under this address. It is no navigation
            /// of the page, as in FormsWebViewClient.
            /// </summary>
            const string AssetBaseUrl = "file:///android_asset/";

            readonly CustomWebViewRenderer_Droid _renderer;

            /// <summary>
            /// The last URL that ShouldOverrideUrlLoading let through, so OnPageStarted does not ask
            /// again for the same navigation.
            /// </summary>
            string _approvedUrl;

            /// <summary>
            /// A load that OnPageStarted stopped. Its OnPageFinished is no navigation of the page.
            /// </summary>
            string _canceledUrl;

            WebNavigationResult _navigationResult = WebNavigationResult.Success;

            public CustomWebViewClient(CustomWebViewRenderer_Droid renderer) : base(renderer)
            {
                _renderer = renderer;
            }

            CustomWebView WebElement => _renderer?.Element as CustomWebView;

            /// <summary>
            /// Raises CustomWebView.OnNavigating and returns true when a handler cancelled.
            /// </summary>
            bool NavigatingCanceled(string url)
            {
                var view = WebElement;
                if (view == null || string.IsNullOrWhiteSpace(url) || url == AssetBaseUrl)
                {
                    return false;
                }
                var args = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url);
                view.OnNavigating(view, args);
                return args.Cancel;
            }

            // Links, redirects and other schemes (close://, native://, mailto:) come here first.
            // API 24 and later call the IWebResourceRequest overload, older versions this one.
            [Obsolete]
            public override bool ShouldOverrideUrlLoading(AWebView view, string url)
            {
                if (NavigatingCanceled(url))
                {
                    return true;
                }
                _approvedUrl = url;
                return base.ShouldOverrideUrlLoading(view, url);
            }

            public override bool ShouldOverrideUrlLoading(AWebView view, IWebResourceRequest request)
            {
                // Frames inside the page navigate on their own. Only the page's own navigation is
                // reported, as OnPageStarted and OnPageFinished report only the page.
                if (request != null && !request.IsForMainFrame)
                {
                    return base.ShouldOverrideUrlLoading(view, request);
                }
                var url = request?.Url?.ToString();
                if (NavigatingCanceled(url))
                {
                    return true;
                }
                _approvedUrl = url;
                return base.ShouldOverrideUrlLoading(view, request);
            }

            // Loads started by the app (Source, a post) and form posts reach only this method.
            public override void OnPageStarted(AWebView view, string url, Bitmap favicon)
            {
                bool asked = url == _approvedUrl;
                _approvedUrl = null;
                if (!asked && NavigatingCanceled(url))
                {
                    _canceledUrl = url;
                    view.StopLoading();
                    return;
                }
                _canceledUrl = null;
                _navigationResult = WebNavigationResult.Success;
                base.OnPageStarted(view, url, favicon);
            }

            public override void OnReceivedError(AWebView view, IWebResourceRequest request, WebResourceError error)
            {
                // Only the page itself counts, not its images or scripts.
                if (request == null || request.IsForMainFrame)
                {
                    _navigationResult = error?.ErrorCode == ClientError.Timeout ? WebNavigationResult.Timeout : WebNavigationResult.Failure;
                }
                base.OnReceivedError(view, request, error);
            }

            public override void OnPageFinished(AWebView view, string url)
            {
                base.OnPageFinished(view, url);

                var customView = WebElement;
                if (url != null && url == _canceledUrl)
                {
                    _canceledUrl = null;
                    return;
                }
                if (customView == null || string.IsNullOrWhiteSpace(url) || url == AssetBaseUrl)
                {
                    return;
                }
                var args = new WebNavigatedEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url, _navigationResult);
                customView.OnNavigated(customView, args);
            }
        }

        /// <summary>
        /// Webページのファイル選択を MainActivity.StartActivity 経由で開く WebChromeClient
        /// </summary>
        class CustomWebChromeClient : FormsWebChromeClient
        {
            public override bool OnShowFileChooser(AWebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams)
            {
                var activity = MainActivity.mainActivity;
                if (activity == null || filePathCallback == null || fileChooserParams == null)
                {
                    return false;
                }

                var intent = Intent.CreateChooser(fileChooserParams.CreateIntent(), fileChooserParams.Title);
                activity.StartActivity(intent, MainActivity.RequestCode.WebViewFileChooser, (requestCode, resultCode, data) =>
                {
                    // MainActivity hands any returning result to the callback it holds. Another
                    // request's result cancels the choice, so the page can open the chooser again.
                    if (requestCode != MainActivity.RequestCode.WebViewFileChooser)
                    {
                        filePathCallback.OnReceiveValue(null);
                        return;
                    }
                    filePathCallback.OnReceiveValue(ParseResult(resultCode, data));
                });
                return true;
            }
        }
    }
}
