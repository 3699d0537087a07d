/*
 * Drives the menu reached by going back once from the top page, and checks what its entries open:
 * static pages, news, order history, support chat, the debug data upload, and a chat push on a
 * relaunch. Every test takes the shared AppFixture, restarts the app through it, and reads the
 * screen text that phone.Do returns after each action.
 */
using System.IO;
using MinnanoMeishi;
using StandIn.Server;
using Xunit;

namespace CardApp.Tests
{
    /// <summary>
    /// Being in the "app" collection makes xUnit run these tests one after another with the other
    /// classes in that collection, all receiving the same AppFixture.
    /// </summary>
    [Collection("app")]
    public class MenuTests
    {
        readonly AppFixture app;

        public MenuTests(AppFixture app)
        {
            this.app = app;
        }

        [Fact]
        public void MenuOpensEachPage()
        {
            var phone = app.StartOnTopPage();
            phone.Do("back");
            // Each of these pages must show its own title as a text element, and back returns to
            // the menu before the next entry is tapped.
            foreach (var entry in new[] { "このアプリについて", "利用規約", "プライバシーポリシー", "ライセンス", "特定商取引法に基づく表記" })
            {
                var screen = phone.Do("tap " + entry);
                Assert.Contains("text \"" + entry + "\"", screen);
                phone.Do("back");
            }
            // The news page lists the same release notice that NewsTests sees at start.
            Assert.Contains("アプリをリリースしました", phone.Do("tap お知らせ"));
            phone.Do("back");
            // With no order placed, the order history shows its empty message.
            Assert.Contains("注文履歴はありません", phone.Do("tap 注文履歴"));
        }

        [Fact]
        public void SupportChatKnowsTheUserAndKeepsMessages()
        {
            var phone = app.StartOnTopPage();
            phone.Do("back");
            var screen = phone.Do("tap サポートチャット");
            // The chat page is expected to show the device's Udid, so the chat knows which device
            // it serves.
            Assert.Contains(DeviceInfoManager.Instance.Udid, screen);

            phone.Do("web fill msg 名刺の注文について");
            phone.Do("web submit 送信");
            // Leaving the chat and opening it again must still show the sent message, so messages
            // outlive the page.
            phone.Do("back");
            screen = phone.Do("tap サポートチャット");
            Assert.Contains("名刺の注文について", screen);
        }

        [Fact]
        public void DebugDataPostUploadsTheDatabase()
        {
            var phone = app.StartOnTopPage();
            phone.Do("back");
            phone.Do("tap データ送信（不具合調査）");
            var screen = phone.Do("tap データを送信");

            Assert.Contains("データを送信しました", screen);
            // The server keeps uploads under its state directory in a folder named after the Udid.
            // The database and its write-ahead log must both arrive, since the log can hold
            // changes not yet written to the main file.
            string uploads = Path.Combine(StandInServer.StateDirOf(app.Server), "uploads", DeviceInfoManager.Instance.Udid);
            Assert.True(File.Exists(Path.Combine(uploads, "MinnnanoMeishi.db3")));
            Assert.True(File.Exists(Path.Combine(uploads, "MinnnanoMeishi.db3-wal")));
        }

        [Fact]
        public void ChatPushOpensTheChatOnce()
        {
            // A first run up to the top page leaves app data that keepData: true carries into the
            // relaunch.
            app.StartOnTopPage();
            var phone = app.Start(keepData: true, push: PushNotificationManager.PushType.Torvelia);
            phone.Do("tap 閉じる");

            // Closing the dialog opens TorveliaPage, and back then lands on MenuPage rather than
            // opening it again.
            Assert.IsType<TorveliaPage>(phone.CurrentPage);
            phone.Do("back");
            Assert.IsType<MenuPage>(phone.CurrentPage);
        }
    }
}
