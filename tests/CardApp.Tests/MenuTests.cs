using System.IO;
using MinnanoMeishi;
using StandIn.Server;
using Xunit;

namespace CardApp.Tests
{
    [Collection("app")]
    public class MenuTests
    {
        readonly AppFixture app;

        public MenuTests(AppFixture app)
        {
            this.app = app;
        }

        [Fact]
        public void DebugDataPostUploadsTheDatabase()
        {
            var phone = app.StartOnTopPage();
            phone.Do("back");
            phone.Do("tap データ送信（不具合調査）");
            var screen = phone.Do("tap データを送信");

            Assert.Contains("データを送信しました", screen);
            string uploads = Path.Combine(StandInServer.StateDirOf(app.Server), "uploads", DeviceInfoManager.Instance.Udid);
            Assert.True(File.Exists(Path.Combine(uploads, "MinnnanoMeishi.db3")));
            Assert.True(File.Exists(Path.Combine(uploads, "MinnnanoMeishi.db3-wal")));
        }

        [Fact]
        public void ChatPushOpensTheChatOnce()
        {
            app.StartOnTopPage();
            var phone = app.Start(keepData: true, push: PushNotificationManager.PushType.Torvelia);
            phone.Do("tap 閉じる");

            Assert.IsType<TorveliaPage>(phone.CurrentPage);
            phone.Do("back");
            Assert.IsType<MenuPage>(phone.CurrentPage);
        }
    }
}
