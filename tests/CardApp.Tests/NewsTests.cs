/*
 * Checks that a news item, once opened, is left out of the list after a restart, while the unread
 * item stays.
 */
using Xunit;

namespace CardApp.Tests
{
    [Collection("app")]
    public class NewsTests
    {
        readonly AppFixture app;

        public NewsTests(AppFixture app)
        {
            this.app = app;
        }

        [Fact]
        public void ReadNewsIsNotShownAgain()
        {
            var screen = app.Start().Do("tap はじめる");
            Assert.Contains("アプリをリリースしました", screen);
            Assert.Contains("新しいテンプレートを追加しました", screen);

            screen = app.Phone.Do("tap アプリをリリースしました");
            // Opening the item hands its link to the system, which shows on screen as an "open
            // uri:" line. The relaunch keeps data, so the read state survives.
            Assert.Contains("open uri:", screen);
            app.Phone.Do("tap 閉じる");

            screen = app.Start(keepData: true).Screen();
            Assert.DoesNotContain("アプリをリリースしました", screen);
            Assert.Contains("新しいテンプレートを追加しました", screen);
        }
    }
}
