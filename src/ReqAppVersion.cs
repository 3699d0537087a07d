/*
 * Request body that adds the app's version name to the stored Udid.
 */
using Xamarin.Forms;

namespace MinnanoMeishi
{
    /// <summary>
    /// アプリバージョン確認リクエスト
    /// </summary>
    public class ReqAppVersion : ReqUdid
    {
        public string AppVersion { get; set; } = DependencyService.Get<IDeviceService>().GetVersionName();
    }
}
