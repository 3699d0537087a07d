/*
 * Offers a fixed list of three slides to bind to, and a start command that replaces the whole
 * navigation stack with TopPage.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace MinnanoMeishi
{
    /// <summary>
    /// 初回起動時の説明スライド。開始でトップ画面へ
    /// </summary>
    public class SlidePageViewModel : ViewModelBase
    {
        public class Slide
        {
            public string Image { get; set; }
            public string Text { get; set; }
        }

        /// <summary>
        /// Fixed content; each slide pairs an image file with its caption.
        /// </summary>
        public List<Slide> Slides { get; } = new List<Slide>
        {
            new Slide { Image = "slide_1.png", Text = "テンプレートを選んで、名刺をかんたんに作成できます。" },
            new Slide { Image = "slide_2.png", Text = "文字や写真を自由に配置して、自分だけの名刺に仕上げましょう。" },
            new Slide { Image = "slide_3.png", Text = "できあがった名刺はカートに入れて、そのまま注文できます。" },
        };

        public Command StartCmd
        {
            get
            {
                return new Command(() =>
                {
                    ProcessManager.CanInvoke(() =>
                    {
                        // SetNavigationMainPage makes TopPage the new root inside a
                        // NavigationPage, so the slides cannot be navigated back to, and it
                        // releases the guard itself.
                        PageManager.SetNavigationMainPage<TopPage>(new TopPageViewModel(PushNotificationManager.PushType.None, true, false), true);
                    });
                });
            }
        }
    }
}
