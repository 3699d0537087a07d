/*
 * Shows the support chat in a web view and handles the page's calls to the app. Navigations to the
 * manager's scheme URLs are cancelled and handled here. A load signal runs the start script, and
 * an error signal shows an alert. An upload request lets the user pick a photo and sends it back
 * to the page. A start-chat signal is only cancelled.
 */
using System;
using System.IO;
using Torvelia;
using Xamarin.Forms;

namespace MinnanoMeishi
{
    /// <summary>
    /// サポートチャット。チャットページを表示し、ページからの native:// と fileupload:// の呼び出しに応える
    /// </summary>
    public partial class TorveliaPage : CustomContentPage
    {
        public TorveliaPage()
        {
            InitializeComponent();
            // The handler is attached before Source is set so the page's first scheme calls reach
            // it.
            ChatView.NavigatingReceived += OnNavigating;
            ChatView.Source = TorveliaManager.Url;
        }

        async void OnNavigating(object sender, WebNavigatingEventArgs e)
        {
            if (e.Url.StartsWith(TorveliaManager.Scheme.LoadJS))
            {
                // Cancelling stops the web view from trying to load the scheme URL as a page.
                e.Cancel = true;
                // The page has loaded: start the chat with this device's user.
                await ChatView.CustomEvaluateJavaScriptAsync(TorveliaManager.GetStartScript());
            }
            else if (e.Url.StartsWith(TorveliaManager.Scheme.ConnectionError) || e.Url.StartsWith(TorveliaManager.Scheme.ApiError))
            {
                e.Cancel = true;
                await DisplayAlert("エラー", "通信に失敗しました。通信環境を見直してください", "閉じる");
            }
            else if (e.Url.StartsWith(TorveliaManager.Scheme.FileUpload))
            {
                e.Cancel = true;
                // The picked photo goes to the page as a data URL.
                var paths = await new MediaPluginManager().PickPhotoAsyncGetPathAndAlbumPath();
                // A cancelled pick or an empty path list gives null, so nothing is sent to the
                // page.
                byte[] data = paths == null || paths.Count < 1 ? null : FileManager.ReadBytes(paths[0]);
                if (data != null)
                {
                    // A file b.png gives a URL that starts with data:image/png;base64, followed by
                    // its bytes in base64.
                    string dataUrl = "data:image/" + Path.GetExtension(paths[0]).TrimStart('.') + ";base64," + Convert.ToBase64String(data);
                    await ChatView.CustomEvaluateJavaScriptAsync("uploadFile('" + Path.GetFileName(paths[0]) + "','" + dataUrl + "');");
                }
            }
            else if (e.Url.StartsWith(TorveliaManager.Scheme.StartChat))
            {
                e.Cancel = true;
            }
        }
    }
}
