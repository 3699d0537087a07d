/*
 * Runs ordering end to end: a cart is filled through the UI, its card data is sent, and the web
 * checkout forms are completed. The result is then checked in three places: the app's local cart
 * and stored user data, the server's order history page, and the state.json the server writes. A
 * second test cancels right after starting the upload and expects the page and cart left as they
 * were.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using MinnanoMeishi;
using Newtonsoft.Json.Linq;
using SkiaSharp;
using StandIn.Server;
using Xunit;

namespace CardApp.Tests
{
    [Collection("app")]
    public class OrderTests
    {
        readonly AppFixture app;

        public OrderTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>
        /// The cart holds a one-card set and a mixed set of two cards, the first card with a
        /// background photo; the cart tab is open.
        /// </summary>
        StandIn.Host.Phone CartWithTwoSets()
        {
            var phone = app.StartOnTopPage();
            app.OpenEditor("佐藤 一郎", "株式会社ビジネス", "03-1234-5678");
            app.SetBackgroundPhoto(AppFixture.Photo(SKColors.SkyBlue));
            phone.Do("tap 保存");
            app.MakeCard("高橋 次郎");
            phone.Do("tap カート");
            // Set 0 is a one-card set, and ChooseMixedSet adds the second set of two cards, so the
            // cart holds two sets.
            app.AddOneCardSet(0);
            app.ChooseMixedSet();
            phone.Do("tap 保存");
            return phone;
        }

        [Fact]
        public async Task CartIsOrderedAndTheCustomerIsKeptForTheNextOrder()
        {
            var phone = CartWithTwoSets();
            phone.Do("tap 注文へ進む");
            var screen = phone.Do("tap データを送信");
            // The total counts sets, not cards, so both sets show as 2.
            Assert.Contains("合計（2セット・税込）", screen);

            phone.Do("web link お客様情報の入力へ");
            phone.Do("web fill name 山田 太郎");
            phone.Do("web fill mail taro@example.com");
            phone.Do("web fill tel 0312345678");
            phone.Do("web fill zip 1000001");
            phone.Do("web fill address 東京都千代田区1-1");
            phone.Do("web submit お届け先の入力へ");
            phone.Do("web submit 確認画面へ");
            // Confirming returns a page containing action=end, and by then the app's own cart is
            // empty.
            screen = phone.Do("web submit 注文を確定する");
            Assert.Contains("action=end", screen);
            Assert.Empty(new SetManager().GetCartItems());
            phone.Do("web link アプリに戻る");
            Assert.IsType<TopPage>(phone.CurrentPage);

            // The server's history page for this Udid lists both sets. The customer's name is now
            // in the app's stored user data, which is what fills in the next order's form.
            string history = await new HttpClient().GetStringAsync(app.Url + "/app/history/index.php?udid=" + DeviceInfoManager.Instance.Udid);
            Assert.Contains("セット1", history);
            Assert.Contains("セット2", history);
            Assert.Contains("山田 太郎", DeviceInfoManager.Instance.UserDataJson);
            var state = JObject.Parse(File.ReadAllText(Path.Combine(StandInServer.StateDirOf(app.Server), "state.json")));
            // Exactly one order in the server state belongs to this device, and it carries two
            // image codes.
            var order = (JObject)Assert.Single(state["Orders"], o => (string)o["Udid"] == DeviceInfoManager.Instance.Udid);
            Assert.Equal(2, order["ImageCodes"].Count());

            // The next order's customer step comes filled in.
            phone.Do("tap カート");
            app.AddOneCardSet(0);
            phone.Do("tap 注文へ進む");
            phone.Do("tap データを送信");
            screen = phone.Do("web link お客様情報の入力へ");
            // The stored name comes back as the name field's value.
            Assert.Contains("value=\"山田 太郎\"", screen);
        }

        [Fact]
        public void CancelDuringTheUploadStopsItQuietly()
        {
            // A card with a background photo, whose picture is uploaded when ordering.
            var phone = app.StartOnTopPage();
            app.OpenEditor("鈴木 花子", "株式会社ビジネス", "03-1234-5678");
            app.SetBackgroundPhoto(AppFixture.Photo(SKColors.White, noisy: true));
            phone.Do("tap 保存");
            phone.Do("tap カート");
            app.AddOneCardSet(0);
            phone.Do("tap 注文へ進む");

            var send = Assert.IsType<ImageDataSendPageViewModel>(phone.CurrentPage.BindingContext);
            // Both commands run back to back on the main thread, so the cancel arrives while the
            // upload started by the send is still under way. The one-second wait lets any late
            // failure alert appear before the screen is checked.
            phone.MainThread.Invoke(() =>
            {
                send.DataSendBtnCmd.Execute(null);
                send.CancelBtnCmd.Execute(null);
            });
            var screen = phone.Do("wait 1000");

            Assert.DoesNotContain("データの送信に失敗しました", screen);
            Assert.IsType<ImageDataSendPage>(phone.CurrentPage);
            // The set stays in the cart, since the order never went through.
            Assert.Single(new SetManager().GetCartItems());
        }
    }
}
