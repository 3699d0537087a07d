using System;
using System.IO;
using System.Reflection;
using Microsoft.AspNetCore.Builder;
using SkiaSharp;
using MinnanoMeishi;
using StandIn.Host;
using StandIn.Server;
using Xunit;

namespace CardApp.Tests
{
    /// <summary>
    /// The stand-in server on a loopback port for the whole run, and the app started on the
    /// stand-in phone with a fresh install (its own HOME) for each test.
    /// </summary>
    public sealed class AppFixture : IDisposable
    {
        public WebApplication Server { get; }
        public string Url { get; }

        public AppFixture()
        {
            Server = StandInServer.Start("http://127.0.0.1:0", Directory.CreateTempSubdirectory("cardapp-server").FullName);
            Url = StandInServer.Address(Server).TrimEnd('/');
            Environment.SetEnvironmentVariable("CARDAPP_HOST", Url + "/");
            Environment.SetEnvironmentVariable("CARDAPP_CHAT_HOST", Url);
        }

        public Phone Phone => Phone.Instance;

        /// <summary>
        /// Starts the app as the phone does; a fresh install unless keepData.
        /// </summary>
        public Phone Start(bool keepData = false, PushNotificationManager.PushType push = PushNotificationManager.PushType.None)
        {
            if (!keepData)
            {
                Environment.SetEnvironmentVariable("HOME", Directory.CreateTempSubdirectory("cardapp-home").FullName);
            }
            // A new process on the phone: the app's statics start over.
            SQLiteManager.Instance = null;
            DeviceInfoManager.Instance = null;
            ProcessManager.OnComplete();
            ((System.Collections.Generic.Stack<Xamarin.Forms.Page>)typeof(ModalViewService)
                .GetField("shownPages", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
            Phone.Start(push);
            return Phone;
        }

        /// <summary>
        /// A first start through the slides to TopPage, with the news closed.
        /// </summary>
        public Phone StartOnTopPage()
        {
            Start();
            Phone.Do("tap はじめる");
            Phone.Do("tap 閉じる");
            return Phone;
        }

        /// <summary>
        /// From TopPage: 作成, a front, a back, the details typed, on to the card editor.
        /// </summary>
        public Phone OpenEditor(string name, string company, string tel, int front = 2)
        {
            Phone.Do("tap 作成");
            Phone.Do("item TempList " + front);
            Phone.Do("tap このデザインにする");
            Phone.Do("item TempList 0");
            Phone.Do("tap このデザインにする");
            Phone.Do("type NameEntry " + name);
            Phone.Do("type Group1Entry " + company);
            Phone.Do("type Tel1Entry " + tel);
            Phone.Do("tap 次へ");
            Phone.Do("tap 今後表示しない");
            Phone.Do("tap OK");
            return Phone;
        }

        /// <summary>
        /// From TopPage: a new card made and saved into My cards.
        /// </summary>
        public Phone MakeCard(string name, int front = 2)
        {
            OpenEditor(name, "株式会社ビジネス", "03-1234-5678", front);
            Phone.Do("tap 保存");
            return Phone;
        }

        /// <summary>
        /// From a first start: two saved cards, and the cart tab open.
        /// </summary>
        public Phone TwoCardsAndTheCart()
        {
            StartOnTopPage();
            MakeCard("佐藤 一郎");
            MakeCard("高橋 次郎");
            Phone.Do("tap カート");
            return Phone;
        }

        /// <summary>
        /// On the cart tab: the card choice for a set, with the set notice closed for good.
        /// </summary>
        void ChooseCards(string button)
        {
            if (Phone.Do("tap " + button).Contains("今後表示しない"))
            {
                Phone.Do("tap 今後表示しない");
                Phone.Do("tap OK");
            }
        }

        /// <summary>
        /// On the cart tab: a one-card set of the card in that row.
        /// </summary>
        public void AddOneCardSet(int row)
        {
            ChooseCards("1種類で追加");
            Phone.Do("item CardList " + row);
        }

        /// <summary>
        /// On the cart tab: both cards chosen for a mixed set, which opens at 20 each.
        /// </summary>
        public void ChooseMixedSet()
        {
            ChooseCards("組み合わせて追加");
            Phone.Do("item CardList 0");
            Phone.Do("item CardList 1");
            Phone.Do("tap 決定");
        }

        /// <summary>
        /// A photo file for the picker: one colour, or noise (a larger file) when noisy.
        /// </summary>
        public static string Photo(SKColor colour, bool noisy = false)
        {
            string path = Path.Combine(Directory.CreateTempSubdirectory("cardapp-photo").FullName, "photo.png");
            var random = new Random(1);
            using (var bitmap = new SKBitmap(1200, 900))
            {
                bitmap.Erase(colour);
                for (int y = 0; noisy && y < bitmap.Height; y++)
                    for (int x = 0; x < bitmap.Width; x++)
                        bitmap.SetPixel(x, y, new SKColor((byte)random.Next(256), (byte)random.Next(256), (byte)random.Next(256)));
                File.WriteAllBytes(path, SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Png, 100).ToArray());
            }
            return path;
        }

        /// <summary>
        /// In the card editor: the photo as the background of the side shown.
        /// </summary>
        public void SetBackgroundPhoto(string photo)
        {
            Phone.Do("tap BgImgBtn");
            Phone.Do("photo " + photo);
            Phone.Do("tap 完了");
        }

        /// <summary>
        /// Lets time pass until the page of type T is shown (at most about 20 s).
        /// </summary>
        public void WaitForPage<T>()
        {
            for (int i = 0; i < 100 && !(Phone.CurrentPage is T); i++)
            {
                Phone.Do("wait 200");
            }
        }

        public void Dispose()
        {
            Server.DisposeAsync().AsTask().Wait();
        }
    }

    [CollectionDefinition("app", DisableParallelization = true)]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }
}
