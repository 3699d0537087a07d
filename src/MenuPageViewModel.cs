/*
 * Each menu command is built anew on every get and runs under the ProcessManager guard, which the
 * PageManager call it ends with releases. Web entries share WebCmd, which opens a WebViewPage with
 * a title and a URL.
 */
using Xamarin.Forms;

namespace MinnanoMeishi
{
    /// <summary>
    /// メニュー画面。各ページ、サポートチャット、デバッグデータ送信を開く。
    /// サポートチャットのプッシュから開かれた時はすぐにチャットを開く
    /// </summary>
    public class MenuPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Set from the push the menu was opened by, and reset to None once it has been acted on.
        /// </summary>
        PushNotificationManager.PushType pushType;

        public MenuPageViewModel(PushNotificationManager.PushType _pushType)
        {
            pushType = _pushType;
        }

        public override void OnEntry()
        {
            base.OnEntry();
            // Only the first entry after a chat push opens the chat.
            if (pushType == PushNotificationManager.PushType.Torvelia)
            {
                // Reset before the chat opens, so coming back to the menu does not open it again.
                pushType = PushNotificationManager.PushType.None;
                ChatCmd.Execute(null);
            }
        }

        public string NavIcon { get; } = "icon_close.png";

        public Command NavCmd => new Command(() => ProcessManager.CanInvoke(() => PageManager.PopModalAsync()));

        /// <summary>
        /// The history page lists the orders of the device named in the query.
        /// </summary>
        public Command HistoryCmd => WebCmd("注文履歴", APIManager.HisotryUrl + "?udid=" + DeviceInfoManager.Instance.Udid);
        public Command NewsCmd => WebCmd("お知らせ", APIManager.NewsUrl);
        public Command AboutCmd => WebCmd("このアプリについて", APIManager.AboutUrl);
        public Command UserpolicyCmd => WebCmd("利用規約", APIManager.UserpolicyUrl);
        public Command PrivacypolicyCmd => WebCmd("プライバシーポリシー", APIManager.PrivacypolicyUrl);
        public Command LicenseCmd => WebCmd("ライセンス", APIManager.LicenseUrl);
        public Command SpecialCommercialLawCmd => WebCmd("特定商取引法に基づく表記", APIManager.SpecialCommercialLawUrl);

        /// <summary>
        /// The chat page is given a bare ViewModelBase as its binding context.
        /// </summary>
        public Command ChatCmd => new Command(() => ProcessManager.CanInvoke(() => PageManager.PushAsync<TorveliaPage>(new ViewModelBase())));

        public Command DebugDataPostCmd => new Command(() => ProcessManager.CanInvoke(() => PageManager.PushAsync<DebugDataPostPage>(new DebugDataPostPageViewModel())));

        /// <summary>
        /// The closure captures title and url, so each menu entry gets its own command; PushAsync
        /// releases the guard after the push.
        /// </summary>
        Command WebCmd(string title, string url)
        {
            return new Command(() => ProcessManager.CanInvoke(() => PageManager.PushAsync<WebViewPage>(new WebViewPageViewModel(title, url))));
        }
    }
}
