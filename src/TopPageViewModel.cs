/*
 * Drives the app's top screen, which switches between a list of the user's saved cards and a cart
 * of card sets, both rebuilt from local data managers and shown through bound properties. The
 * constructor fills the picker lists, then runs the startup steps: content folders, device id,
 * version check, price, news and clearing the media folder. Several server calls are made to wait:
 * they run inside Task.Run and the caller blocks on a TaskCompletionSource result, so GetUdid,
 * GetPrice, GetTemplateData, GetStampData and GetShapeData return only after the reply is parsed.
 * Bottom-menu commands act on SelectedItem or SelectedCartItem, depending on SelectedTab, and most
 * of them run their work through ProcessManager.CanInvoke. Cart rows share the page's picker lists
 * and its UpdateTotalPriceCmd, so a quantity change in one row recomputes TotalPrice and TotalSet
 * for the whole cart.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Timers;

namespace MinnanoMeishi
{
    /// <summary>
    /// Every bindable setter below raises OnPropertyChanged from ViewModelBase with the property
    /// name as a string literal, so renaming a property also means editing each string that names
    /// it, including the derived names raised by the SelectedTab, MyCardItemsSource and
    /// CartItemsSource setters.
    /// </summary>
    public class TopPageViewModel : ViewModelBase
    {
        /// <summary>
        /// With the default arguments there is no pending push, news is fetched and the My Card tab
        /// opens. Passing cartFlg true opens the cart instead, unless App.CreateTemplateMode is on.
        /// </summary>
        public TopPageViewModel(PushNotificationManager.PushType _pushType = PushNotificationManager.PushType.None, bool isEnabledNews = true, bool cartFlg = false)
        {
            // SetPickerData runs before Initialize so the quantity-list request is already waiting
            // in the background while Initialize obtains the device id. That background loop polls
            // DeviceInfoManager.Instance.Udid, which GetUdid fills when it registers a new device.
            SetPickerData();
            Initialize(isEnabledNews, cartFlg);
            // pushType is stored after Initialize, which never reads it. Only OnEntry consumes it,
            // and it does so the next time the page is entered.
            pushType = _pushType;
        }

        /// <summary>
        /// Each entry to the page does one of three things: it opens the menu for a pending
        /// Torvelia push, or it reloads the list of the current tab. The card list is rebuilt
        /// synchronously on the calling thread; the cart is rebuilt on a background task.
        /// </summary>
        public override void OnEntry()
        {
            base.OnEntry();
            // A Torvelia push opens the menu once. Resetting pushType stops the menu from reopening
            // each time this page is re-entered.
            if (pushType == PushNotificationManager.PushType.Torvelia)
            {
                PageManager.PushModalAsync<MenuPage>(new MenuPageViewModel(pushType));
                pushType = PushNotificationManager.PushType.None;
            }
            else if (SelectedTab == TabType.MyCard)
            {
                // Rebuilding from the local managers makes cards that were created, copied or
                // edited on other pages appear when the user returns here.
                GetMyCardData();
            }
            else
            {
                // This is the Cart tab case. GetCartData returns at once and publishes its rows
                // later on the main thread.
                GetCartData();
            }
        }

        /// <summary>
        /// Leaving the page drops the selection and hides the bottom menu. The row highlight lives
        /// on the list items, but both lists are rebuilt with transparent frames on the next entry,
        /// so selection and highlight start out clear together.
        /// </summary>
        public override void OnExit()
        {
            base.OnExit();
            SelectedItem = null;
            BottomMenuVisible = false;
        }

        /// <summary>
        /// Applies the same reset as OnExit, so a destroyed page leaves no selected card and no
        /// visible bottom menu.
        /// </summary>
        public override void OnDestroy()
        {
            base.OnDestroy();
            SelectedItem = null;
            BottomMenuVisible = false;
        }

        /// <summary>
        /// Runs the startup steps in a fixed order. If no device id can be obtained, it stops after
        /// queuing the error alert, so the version check, safe area, tab choice, price, news and
        /// media cleanup all depend on a non-empty id.
        /// </summary>
        void Initialize(bool isEnabledNews, bool cartFlg)
        {

            // コンテンツ格納フォルダを設定
            ContentsManager.SetUp();


            // udid取得
            string udid = GetUdid();
            // Because of the early return below, SelectedTab keeps its default value and no later
            // step in this method runs on that start. The alert and the close call are queued to
            // the main thread, while this method returns at once.
            if (string.IsNullOrEmpty(udid))
            {
                // iPhone 5c ios12アップデート対策 ios12 app起動後しばらくの間KeyChainが使えないためエラー表示にする
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // The alert is awaited before CloseMainWindow is called, so the process is
                    // asked to close only after the user dismisses the dialog.
                    await Application.Current.MainPage.DisplayAlert("エラー", "IDの取得に失敗しました。" + System.Environment.NewLine + "アプリを再起動してください。", "閉じる");
                    System.Diagnostics.Process.GetCurrentProcess().CloseMainWindow();
                });
                return;
            }

            // アプリバージョンチェック
            CheckAppVersion();

            // The value starts at 0, and only iOS adds DisplaySizeManager.safeArea.Bottom. Every
            // other platform keeps 0 for the bottom padding bound to SafeAreaBottom.
            SafeAreaBottom = 0;
            if (Device.RuntimePlatform == Device.iOS)
            {
                SafeAreaBottom += DisplaySizeManager.safeArea.Bottom;
            }

            // The cart opens only when both conditions hold: cartFlg is true and
            // App.CreateTemplateMode is false. GetPrice runs only on the My Card branch. For the
            // cart, CartTabCmd fetches the price when the user switches tabs.
            if (cartFlg == true && App.CreateTemplateMode == false)
            {
                SelectedTab = TabType.Cart;
            }
            else
            {
                // Setting SelectedTab also raises change notifications for the tab icons, the
                // bottom-menu icons and MyCardViewVisible, so the whole tab bar redraws from this
                // one assignment.
                SelectedTab = TabType.MyCard;

                // カート内情報から価格取得
                Constants.SetPrice = GetPrice();
            }
            // The Cart branch already hides the menu through the SelectedTab setter. This line
            // covers the My Card branch, where the setter leaves the menu unchanged.
            BottomMenuVisible = false;

            // Passing false for isEnabledNews skips the unread-news popup for this page instance
            // only. OnEntry never calls GetNews again.
            if (isEnabledNews == true)
            {
                // お知らせ取得
                GetNews();
            }

            // メディアData削除
            MediaPluginManager.ClearMediaFolder();
        }



        /// <summary>
        /// Runs the request fire-and-forget on a pool thread, so Initialize does not wait for news.
        /// The popup is marshalled back to the main thread, because the modal view service is a UI
        /// call.
        /// </summary>
        void GetNews()
        {
            Task.Run(async () =>
            {

                // お知らせ情報取得
                string encRes = await APIManager.Post(APIManager.GetNorvivelAPI(APIManager.NorvivelAPIName.Information), new ReqUdid());
                // APIManager.Post returns the raw response string, and Newtonsoft.Json maps it
                // onto RespInformation. Only a Status equal to APIStatus.Succeeded leads on to
                // reading Data.
                RespInformation resp = Newtonsoft.Json.JsonConvert.DeserializeObject<RespInformation>(encRes);
                if (resp.Status == APIManager.APIStatus.Succeeded)
                {
                    // When UnreadNews is null or has no entries, nothing is shown. When it has
                    // entries, the whole list is handed to one NewsView.
                    if (resp.Data.UnreadNews != null && 0 < resp.Data.UnreadNews.Count)
                    {
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                        {
                            await DependencyService.Get<IModalViewService>().Show(new NewsView(resp.Data.UnreadNews));
                        });
                    }
                }

            });
        }

        /// <summary>
        /// Returns the per-set price from the server, or 0 for a reply that is not Succeeded. The
        /// caller is blocked until the background request completes. For example, a reply with
        /// Price 1200 makes CartListItem.Price equal 3600 for a row with Order 3.
        /// </summary>
        int GetPrice()
        {

            // リモート処理同期のため待つ
            var comp = new TaskCompletionSource<int>();

            Task.Run(async () =>
            {
                // Constants.SetPrice reads 0 while the request is in flight. Both callers assign
                // the returned value to Constants.SetPrice once this method returns.
                Constants.SetPrice = 0;

                // カート情報から価格取得
                string encRes = await APIManager.Post(APIManager.GetNorvivelAPI(APIManager.NorvivelAPIName.GetPrice), new ReqUdid());

                RespGetPrice resp = Newtonsoft.Json.JsonConvert.DeserializeObject<RespGetPrice>(encRes);
                // Both branches call SetResult exactly once, which is what releases the Result
                // wait at the end of the method.
                if (resp.Status == APIManager.APIStatus.Succeeded)
                {
                    // 終了処理
                    comp.SetResult(resp.Data.Price);
                }
                else
                {
                    // 終了処理
                    comp.SetResult(0);
                }
                
            });

            // Result blocks the calling thread until one of the SetResult calls above has run.
            return comp.Task.Result;
        }

        /// <summary>
        /// Builds the three picker lists used by cart rows. A list is rebuilt only when it is null
        /// or empty, so repeated calls from CartTabCmd keep lists that are already filled. The
        /// quantity list comes from the server on a background task; the size and luster lists are
        /// fixed.
        /// </summary>
        void SetPickerData()
        {
            // An empty quantity list, such as the one left behind after a failed request, counts
            // as missing. The next call therefore requests it again.
            if (PickerItem == null || PickerItem.Count < 1)
            {
                // The placeholder empty list is published immediately. GetCartData treats Count <
                // 1 as "not ready yet" and polls until the real list replaces it.
                PickerItem = new List<PickerData>();

                Task.Run(async () =>
                {

                    // サーバー側の最大値設定でピッカー生成（それ以上は入力できないように）

                    // udid取得できていなければ待機
                    int loop = 0;
                    // Waits in 1-second steps for GetUdid to store a device id. The counter goes
                    // up after each delay and the task gives up once it passes 9. That allows
                    // about ten seconds, and after that PickerItem stays an empty list.
                    while (string.IsNullOrEmpty(DeviceInfoManager.Instance.Udid))
                    {
                        await Task.Delay(1000);
                        // 約10秒でタイムアウト
                        loop++;
                        if (loop > 9)
                        {
                            return;
                        }
                    }

                    // カート内情報から最大値取得
                    string encRes = await APIManager.Post(APIManager.GetNorvivelAPI(APIManager.NorvivelAPIName.CheckOrderMaxNum), new ReqUdid());
 
                    RespCheckOrderMaxNum resp = Newtonsoft.Json.JsonConvert.DeserializeObject<RespCheckOrderMaxNum>(encRes);
                    if (resp.Status == APIManager.APIStatus.Succeeded)
                    {
                        List<PickerData> tempList = new List<PickerData>();

                        // Constants.OrderMax is global and is also the limit checked by
                        // CartListItem.SelectedPickerData, AddMeishiSetCmd, AddMixMeishiSetCmd and
                        // GoOrderBtnCmd.
                        Constants.OrderMax = resp.Data.OrderMaxNum;

                        // For an OrderMax of 5, the list holds Amount 1 to 5, displayed as "1" to
                        // "5", with Amount i at index i-1. GetCartData depends on that layout. An
                        // OrderMax of 0 or less produces an empty list.
                        for (int i = 1; i <= Constants.OrderMax; i++)
                        {
                            tempList.Add(new PickerData()
                            {
                                Amount = i,
                                PickerDisplayVal = i.ToString()
                            });

                        }
                        // The finished list replaces the placeholder in one assignment. Readers
                        // polling Count therefore never see a partly filled list, and
                        // PropertyChanged fires once.
                        PickerItem = tempList;
                    }
                    else
                    {
                        // 通信エラー
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // The alert is not awaited. PickerItem keeps the empty placeholder, so
                            // the next SetPickerData call retries the request.
                            Application.Current.MainPage.DisplayAlert("エラー", "通信エラーが発生しました。通信環境を見直してください", "閉じる");
                        });
                    }
                });
            }

            // Stored Size values map onto this list as index Size - 1. Size 1 selects the first
            // entry and 2 selects the second, which is how GetCartData restores them.
            if (SizePickerItem == null || SizePickerItem.Count < 1)
            {
                List<PickerData> sizePickerData = new List<PickerData>();
                sizePickerData.Add(new PickerData() { Amount = 1, PickerDisplayVal = "レギュラー" });
                sizePickerData.Add(new PickerData() { Amount = 2, PickerDisplayVal = "スモール" });

                SizePickerItem = sizePickerData;
            }

            // Here the list index equals the stored Luster value (0 or 1), and GetCartData indexes
            // the list directly with set.Luster.
            if (LusterPickerItem == null || LusterPickerItem.Count < 1)
            {
                List<PickerData> lusterPickerData = new List<PickerData>();
                lusterPickerData.Add(new PickerData() { Amount = 0, PickerDisplayVal = "光沢なし" });
                lusterPickerData.Add(new PickerData() { Amount = 1, PickerDisplayVal = "光沢あり" });

                LusterPickerItem = lusterPickerData;
            }
        }

        /// <summary>
        /// Returns the device id already held by DeviceInfoManager.Instance. If none is held, it
        /// registers through the AddDevice API and returns the id the server assigns. If
        /// registration fails, the null or empty value read at the start comes back, and Initialize
        /// then stops.
        /// </summary>
        string GetUdid()
        {
            // 同期処理にする
            var cmp = new TaskCompletionSource<string>();

            Task.Run(async () =>
            {
                string udid = DeviceInfoManager.Instance.Udid;

                // ユーザーIDを新規取得する
                if (string.IsNullOrEmpty(udid))
                {
                    // The registration request is a UserData with no fields set here.
                    UserData req = new UserData();
                    var braw = await APIManager.Post(APIManager.GetNorvivelAPI(APIManager.NorvivelAPIName.AddDevice), req);
                    RespAddDevice resp = Newtonsoft.Json.JsonConvert.DeserializeObject<RespAddDevice>(braw);
                    // The new id is stored only when the reply succeeded and carries a non-empty
                    // Udid. Any other outcome leaves udid as it was first read.
                    if (resp.Status == APIManager.APIStatus.Succeeded && !string.IsNullOrEmpty(resp.Data.Udid))
                    {
                        // Storing the id in the shared DeviceInfoManager is also what releases the
                        // polling loop in SetPickerData. The value is then read back from the
                        // singleton, so the id returned is the one the singleton holds.
                        DeviceInfoManager.Instance.Udid = resp.Data.Udid;
                        udid = DeviceInfoManager.Instance.Udid;
                    }
                }

                cmp.SetResult(udid);
            });

            // Initialize reads this result before anything else that needs the id, so the caller
            // waits here for the whole AddDevice round trip.
            return cmp.Task.Result;

        }

        /// <summary>
        /// Initialize starts this method without awaiting it, so startup carries on while the
        /// request runs. Each dialog is queued to the main thread. A required update leads to a
        /// store page after the alert; an optional update only informs the user.
        /// </summary>
        async Task CheckAppVersion()
        {
            // バージョン情報取得
            string encRes = await APIManager.Post(APIManager.GetNorvivelAPI("app_version.php"), new ReqAppVersion());

            // Unlike the other replies in this class, this Status is compared against the literal
            // 0 below rather than against APIStatus.Succeeded.
            RespAppVersion appVersionResp = Newtonsoft.Json.JsonConvert.DeserializeObject<RespAppVersion>(encRes);

            // A required update needs all three conditions: Status 0, ExistNewVersion true and
            // IsRequired true. When IsRequired is false but the other two hold, the else branch
            // shows the optional notice.
            if (appVersionResp.Status == 0 && appVersionResp.Data.ExistNewVersion == true && appVersionResp.Data.IsRequired == true)
            {
                // 必須更新ダイアログ
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // iOSの場合
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        // The message text comes from the server. Once the single button is
                        // pressed, the App Store URL from the same reply is opened.
                        await Application.Current.MainPage.DisplayAlert("お知らせ", appVersionResp.Message, "ストアへ移動");
                        DependencyService.Get<IWebService>().GoStorePage(appVersionResp.Data.AppStoreUrl);
                    }
                    // Androidの場合
                    else
                    {
                        // Android goes through the platform IDialogService method
                        // InvalidCanselableDisplayAlert rather than DisplayAlert, and then opens
                        // GooglePlayUrl.
                        await DependencyService.Get<IDialogService>().InvalidCanselableDisplayAlert("お知らせ", appVersionResp.Message, "ストアへ移動");
                        DependencyService.Get<IWebService>().GoStorePage(appVersionResp.Data.GooglePlayUrl);
                    }
                });
            }
            else if (appVersionResp.Status == 0 && appVersionResp.Data.ExistNewVersion == true)
            {
                // 任意更新ダイアログ
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // The optional notice has only an OK button and opens no store page.
                    await Application.Current.MainPage.DisplayAlert("お知らせ", appVersionResp.Message, "OK");
                });
            }

        }

        /// <summary>
        /// Blocks until the template list arrives. A non-zero status or a failed request gives an
        /// empty list, which CreateFrontTemplate and CreateBackTemplate turn into null.
        /// </summary>
        List<Template> GetTemplateData()
        {
            // 同期処理にする
            var cmp = new TaskCompletionSource<List<Template>>();

            // When the task throws, the OnlyOnFaulted continuation supplies an empty list, so the
            // Result wait below still returns. TrySetResult leaves a result that was already set
            // untouched.
            Task.Run(async () =>
            {
                string encRes = await APIManager.Post(APIManager.GetNorvivelAPI(APIManager.NorvivelAPIName.GetTemplateData), new ReqUdid());
                RespGetTemplateData resp = Newtonsoft.Json.JsonConvert.DeserializeObject<RespGetTemplateData>(encRes);

                // A successful reply passes Data.TemplateList through unchanged, even when it is
                // null. The callers check for both null and empty.
                if (resp.Status == APIManager.APIStatus.Succeeded)
                {
                    // 終了処理
                    cmp.SetResult(resp.Data.TemplateList);
                }
                else
                {
                    // 終了処理
                    cmp.SetResult(new List<Template>());
                }
            }).ContinueWith(t => cmp.TrySetResult(new List<Template>()), TaskContinuationOptions.OnlyOnFaulted);

            return cmp.Task.Result;
        }

        #region TokenCell
        /// <summary>
        /// Row model for the card list. It holds the Card plus its newest front side (Type 1) and
        /// back side (Type 2). FrameBorderColor raises a change so the highlight redraws, and the
        /// tap handler uses that color to find the selected row.
        /// </summary>
        public class MyCardListItem : ViewModelBase
        {
            public Card Card { get; set; }

            public CardBase FrontCardBase { get; set; }

            public CardBase BackCardBase { get; set; }
 
            private Color frameBorderColor;
            public Color FrameBorderColor
            {
                get { return frameBorderColor; }
                set
                {
                    frameBorderColor = value;
                    OnPropertyChanged("FrameBorderColor");
                }
            }

            /// <summary>
            /// A vertical front side uses the short side for width; every other direction uses the
            /// long side. Both sizes are multiplied by DisplaySizeManager.WidthScale, and
            /// CardHeight uses the same factor, so the thumbnail's aspect ratio does not depend on
            /// the screen.
            /// </summary>
            public double CardWidth
            {
                get
                {
                    if (FrontCardBase.CardDirection == (int)AppConst.DirectionCard.Vertical)
                    {
                        return MeishiSizeManager.TopPageThumbnailShortSideSize * DisplaySizeManager.WidthScale;
                    }
                    else
                    {
                        return MeishiSizeManager.TopPageThumbnailLongSideSize * DisplaySizeManager.WidthScale;
                    }
                }
            }

            /// <summary>
            /// Mirrors CardWidth: only a horizontal card gets the short side as height. A direction
            /// value that is neither vertical nor horizontal gets the long side for both width and
            /// height.
            /// </summary>
            public double CardHeight
            {
                get
                {
                    if (FrontCardBase.CardDirection == (int)AppConst.DirectionCard.Horizontal)
                    {
                        return MeishiSizeManager.TopPageThumbnailShortSideSize * DisplaySizeManager.WidthScale;
                    }
                    else
                    {
                        return MeishiSizeManager.TopPageThumbnailLongSideSize * DisplaySizeManager.WidthScale;
                    }
                }
            }

        }
        #endregion

        /// <summary>
        /// Backing field for MyCardItemsSource. It is replaced as a whole by GetMyCardData and
        /// never edited in place here.
        /// </summary>
        ObservableCollection<MyCardListItem> myCardItemsSource;
        /// <summary>
        /// Backing field for SelectedItem. The tap handler sets it, and OnExit, OnDestroy, DelCmd
        /// and CenterBtnCmd clear it.
        /// </summary>
        TopPageViewModel.MyCardListItem selectedItem;

        /// <summary>
        /// Rebuilds the whole card list on the calling thread from the local managers, then
        /// publishes it in one assignment. The argument true is passed to CardManager.GetItems as
        /// it stands.
        /// </summary>
        void GetMyCardData()
        {
            ObservableCollection<MyCardListItem> itemsSource = new ObservableCollection<MyCardListItem>();

            CardBaseManager cardBaseManager = new CardBaseManager();

            IEnumerable<Card> cards = new CardManager().GetItems(true);

            foreach (Card card in cards)
            {
                // Every row starts with a transparent frame. The tap handler identifies the
                // selected row by its LightPink frame, so a fresh list has no row marked as
                // selected.
                MyCardListItem tmp = new MyCardListItem()
                {
                    FrameBorderColor = Color.Transparent,
                };

                tmp.Card = card;

                IEnumerable<CardBase> list = cardBaseManager.GetItemsCardId(card.ID);

                // Type 1 is the front and Type 2 the back. When several rows share a type, the
                // last one in the manager's order wins; when there are none, the side is null.
                CardBase front = list.Where(w => w.Type == 1).LastOrDefault();
                CardBase back = list.Where(w => w.Type == 2).LastOrDefault();

                tmp.FrontCardBase = front;
                tmp.BackCardBase = back;

                itemsSource.Add(tmp);
            }

            // Assigning the new collection raises both MyCardItemsSource and CardListVisible,
            // which switches between the list and its empty state.
            MyCardItemsSource = itemsSource;
        }

        #region Cart
        /// <summary>
        /// One cart set. SetId ties the row to its stored Set. Its picker setters write Order, Size
        /// and Luster back to SetManager as soon as a selection changes, so the cart in storage
        /// follows the UI.
        /// </summary>
        public class CartListItem : ViewModelBase
        {
            /// <summary>
            /// This must be set before any Selected*PickerData setter runs, because those setters
            /// load the Set by this id. GetCartData assigns it first.
            /// </summary>
            public int SetId;

            #region Child TokenCell
            /// <summary>
            /// One card inside a set, carrying its thumbnails, orientation and per-card order. Its
            /// sizes are fixed values that are not scaled by the display.
            /// </summary>
            public class CartItem : ViewModelBase
            {
                public int CardID { get; set; }
                public int Orientation { get; set; }
                public int Order { get; set; }

                public string FrontThumbnail { get; set; }
                public string BackThumbnail { get; set; }

                /// <summary>
                /// The short side is fixed at 59 and the long side below at 94.4. Unlike
                /// MyCardListItem, neither is multiplied by WidthScale.
                /// </summary>
                double shortSideSize
                {
                    get
                    {
                        return 59;
                    }
                }

                double longSideSize
                {
                    get
                    {
                        return 94.4;
                    }
                }

                /// <summary>
                /// A vertical card is tall: 94.4. Any other orientation is 59 high.
                /// </summary>
                public double ImageHeight
                {
                    get
                    {
                        if (Orientation == (int)AppConst.DirectionCard.Vertical)
                        {
                            return longSideSize;
                        }
                        else
                        {
                            return shortSideSize;
                        }
                    }
                }

                /// <summary>
                /// A horizontal card is wide: 94.4. Any other orientation is 59 wide.
                /// </summary>
                public double ImageWidth
                {
                    get
                    {
                        if (Orientation == (int)AppConst.DirectionCard.Horizontal)
                        {
                            return longSideSize;
                        }
                        else
                        {
                            return shortSideSize;
                        }
                    }
                }

                /// <summary>
                /// The image height plus 52 of fixed spacing. A vertical card gives 94.4 + 52 =
                /// 146.4 and a horizontal one 59 + 52 = 111.
                /// </summary>
                public double CellHeight
                {
                    get
                    {
                        return ImageHeight + 16 + 20 + 16;
                    }
                }
            }
            #endregion

            ObservableCollection<CartItem> setMeishiItemSource;
            public ObservableCollection<CartItem> SetMeishiItemSource
            {
                get
                {
                    return setMeishiItemSource;
                }
                set
                {
                    setMeishiItemSource = value;
                    OnPropertyChanged("SetMeishiItemSource");
                }
            }

            Color frameBorderColor;
            public Color FrameBorderColor
            {
                get
                {
                    return frameBorderColor;
                }
                set
                {
                    frameBorderColor = value;
                    OnPropertyChanged("FrameBorderColor");
                }
            }

            /// <summary>
            /// GetCartData sets this to the page's UpdateTotalPriceCmd, so a quantity change in
            /// this row can recompute the cart-wide totals.
            /// </summary>
            public Command UpdatePriceCmd { get; set; }

            /// <summary>
            /// Screens narrower than 375 get the extra-small font here and a width of 80 in
            /// PickerWidth. Wider screens get the small font and a width of 90.
            /// </summary>
            public double PickerFontSize
            {
                get
                {
                    if (DisplaySizeManager.displayWidth < 375)
                    {
                        return FontSizeManager.ExSmallFontSize;
                    }
                    else
                    {
                        return FontSizeManager.SmallFontSize;
                    }
                }
            }

            public double PickerWidth
            {
                get
                {
                    if (DisplaySizeManager.displayWidth < 375)
                    {
                        return 80;
                    }
                    else
                    {
                        return 90;
                    }
                }
            }

            #region カート内情報

            /// <summary>
            /// Order, Size and Luster raise no change notification of their own. They are set
            /// together with their picker selections, and the Order setter path raises Price by
            /// hand.
            /// </summary>
            public int Order
            {
                get;
                set;
            }

            public int Size
            {
                get;
                set;
            }

            public int Luster
            {
                get;
                set;
            }

            /// <summary>
            /// Computed on each read from the global Constants.SetPrice. For example, an Order of 2
            /// at a price of 1500 gives 3000. It stays 0 while GetPrice has the global reset to 0.
            /// </summary>
            public int Price
            {
                get
                {
                    return Order * Constants.SetPrice;
                }
            }

            /// <summary>
            /// Sums the fixed cell heights of the cards in the set. Two horizontal cards give 2 ×
            /// 111 = 222. It assumes SetMeishiItemSource is already assigned and raises no change
            /// notification.
            /// </summary>
            public double RepeatableStackLayoutHeight
            {
                get
                {
                    double ret = 0;
                    foreach (CartItem item in SetMeishiItemSource)
                    {
                        ret += item.CellHeight;
                    }
                    return ret;
                }
            }

            List<PickerData> pickerItem;
            public List<PickerData> PickerItem
            {
                get
                {
                    return pickerItem;
                }
                set
                {
                    pickerItem = value;
                    OnPropertyChanged("PickerItem");
                }
            }

            PickerData selectedPickerData;
            /// <summary>
            /// Checks a new quantity against Constants.OrderMax for the whole cart before accepting
            /// it. An accepted value is written to the stored Set and the totals are refreshed; a
            /// rejected one leaves the old choice in place after an alert.
            /// </summary>
            public PickerData SelectedPickerData
            {
                get
                {
                    return selectedPickerData;
                }
                set
                {
                    // Assigning a value that compares equal to the current one does nothing: no
                    // storage read, no write and no notification.
                    if (selectedPickerData != value)
                    {
                        SetManager setManager = new SetManager();
                    
                        // カート全体の枚数を集計
                        int pcsTotal = 0;
                        // カートに入っているセットの数量を出す
                        var list = setManager.GetCartItems();
                        // Sums the stored Order of every set in the cart, but uses the proposed
                        // amount for this row's set. For example, with OrderMax 10 and sets at 4
                        // and 3, changing the second to 7 gives 11 and is rejected; changing it to
                        // 6 gives 10 and is accepted, because the check is strictly greater.
                        foreach (Set loop in list)
                        {
                            // 数量を変える予定のセットであれば
                            if(loop.ID == this.SetId)
                            {
                                pcsTotal += value.Amount;
                            }
                            else
                            {
                                pcsTotal += loop.Order;
                            }
                        }

                        if ( Constants.OrderMax < pcsTotal)
                        {
                            // On rejection the backing field has not changed. Assigning it back is
                            // caught by the equality check, so the explicit OnPropertyChanged is
                            // what pushes the old choice back to the picker after the alert
                            // closes.
                            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
                            {
                                string MessageContet = "カートに追加できるセット数は" + System.Environment.NewLine + "合計" + Constants.OrderMax.ToString() + "セットまでです。";
                                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("", MessageContet, "閉じる");

                                // UIを元に戻す
                                SelectedPickerData = selectedPickerData;
                                OnPropertyChanged("SelectedPickerData");
                            });
                        }
                        else
                        {
                            // On acceptance the steps run in this order: update the backing field
                            // and notify, copy Amount into Order, persist Order to the stored Set,
                            // raise Price, then ask the page to total the cart.
                            selectedPickerData = value;
                            OnPropertyChanged("SelectedPickerData");

                            Order = selectedPickerData.Amount;
                            Set editSet = setManager.GetItem(SetId);
                            editSet.Order = Order;
                            setManager.UpdateItem(editSet);
                            OnPropertyChanged("Price");

                            // The null-conditional call skips the page totals for a row that has
                            // no command. While GetCartData is still building rows, this runs
                            // against the empty CartItemsSource set at its start, so the final
                            // call there sums the new rows.
                            UpdatePriceCmd?.Execute("");
                        }

                    }
                }
            }

            List<PickerData> sizePickerItem;
            public List<PickerData> SizePickerItem
            {
                get
                {
                    return sizePickerItem;
                }
                set
                {
                    sizePickerItem = value;
                    OnPropertyChanged("SizePickerItem");
                }
            }

            PickerData selectedSizePickerData;
            /// <summary>
            /// There is no equality check and no limit here. Every assignment, including the one
            /// GetCartData makes while loading, writes Size back to the stored Set.
            /// </summary>
            public PickerData SelectedSizePickerData
            {
                get
                {
                    return selectedSizePickerData;
                }
                set
                {
                    selectedSizePickerData = value;
                    OnPropertyChanged("SelectedSizePickerData");

                    Size = selectedSizePickerData.Amount;

                    SetManager setManager = new SetManager();
                    Set editSet = setManager.GetItem(SetId);
                    editSet.Size = Size;
                    setManager.UpdateItem(editSet);
                }
            }

            List<PickerData> lusterPickerItem;
            public List<PickerData> LusterPickerItem
            {
                get
                {
                    return lusterPickerItem;
                }
                set
                {
                    lusterPickerItem = value;
                    OnPropertyChanged("LusterPickerItem");
                }
            }

            PickerData selectedLusterPickerData;
            /// <summary>
            /// Behaves like the size setter: every assignment copies Amount into Luster and saves
            /// it to the stored Set by SetId.
            /// </summary>
            public PickerData SelectedLusterPickerData
            {
                get
                {
                    return selectedLusterPickerData;
                }
                set
                {
                    selectedLusterPickerData = value;
                    OnPropertyChanged("SelectedLusterPickerData");

                    Luster = selectedLusterPickerData.Amount;

                    SetManager setManager = new SetManager();
                    Set editSet = setManager.GetItem(SetId);
                    editSet.Luster = Luster;
                    setManager.UpdateItem(editSet);
                }
            }
            #endregion
        }

        /// <summary>
        /// Runs on a background task. It waits up to about ten seconds for the quantity list and
        /// then continues even if the list is still empty. It builds one CartListItem per stored
        /// cart set, then publishes the whole collection on the main thread.
        /// </summary>
        void GetCartData()
        {
            Task.Run(async () =>
            {

                // PickerItemを取得する処理が終わっているか
                int loop = 0;
                // Unlike SetPickerData, which returns on timeout, this loop uses break. Rows are
                // still built after ten waits, with whatever PickerItem holds at that point.
                while ((PickerItem == null || PickerItem.Count < 1))
                {
                    await Task.Delay(1000);
                    // 10秒で終了
                    loop++;
                    if (loop > 9)
                    {
                        break;
                    }
                }

                // The shown cart empties immediately, before the new rows are ready. Row setters
                // that total the cart during construction therefore iterate an empty collection.
                CartItemsSource = new ObservableCollection<CartListItem>();

                ObservableCollection<CartListItem> itemsSource = new ObservableCollection<CartListItem>();

                IEnumerable<Set> sets = new SetManager().GetCartItems();

                SetBaseManager setBaseManager = new SetBaseManager();
                CardManager cardManager = new CardManager();
                CardBaseManager cardBaseManager = new CardBaseManager();

                foreach (Set set in sets)
                {
                    // Each Set has SetBase rows. Every SetBase points to one card and carries that
                    // card's order within the set.
                    IEnumerable<SetBase> setBases = setBaseManager.GetItemsSetId(set.ID);

                    CartListItem tmp = new CartListItem();
                    tmp.SetId = set.ID;

                    ObservableCollection<CartListItem.CartItem> tokenMeishiItemSource = new ObservableCollection<CartListItem.CartItem>();
                    foreach (SetBase setBase in setBases)
                    {
                        // Each card's newest front and back sides are chosen the same way as in
                        // GetMyCardData: the last row of Type 1 and the last row of Type 2.
                        Card card = cardManager.GetItemCardId(setBase.CardID);

                        IEnumerable<CardBase> cardBases = cardBaseManager.GetItemsCardId(card.ID);

                        CardBase front = cardBases.Where(w => w.Type == 1).LastOrDefault();
                        CardBase back = cardBases.Where(w => w.Type == 2).LastOrDefault();

                        // The row takes its card id and orientation from the front side, and one
                        // thumbnail from each side.
                        CartListItem.CartItem newCartItem = new CartListItem.CartItem()
                        {
                            CardID = front.CardID,
                            Orientation = front.CardDirection,
                            FrontThumbnail = front.ThumbnailImagePath,
                            BackThumbnail = back.ThumbnailImagePath,
                            Order = setBase.Order
                        };

                        tokenMeishiItemSource.Add(newCartItem);
                    }

                    tmp.SetMeishiItemSource = tokenMeishiItemSource;
                    // Every row shares the same command and the same three picker lists as the
                    // page. A list that SetPickerData replaces later is not picked up by rows that
                    // were already built.
                    tmp.UpdatePriceCmd = UpdateTotalPriceCmd;
                    tmp.PickerItem = PickerItem;
                    tmp.SizePickerItem = SizePickerItem;
                    tmp.LusterPickerItem = LusterPickerItem;

                    // The stored values are copied before the picker selections are made, so
                    // Order, Size and Luster hold the stored numbers even when no picker entry
                    // matches them.
                    tmp.Order = set.Order;
                    tmp.Size = set.Size;
                    tmp.Luster = set.Luster;

                    // PickerItem holds Amount i at index i-1, so a stored Order of 3 selects index
                    // 2, which is Amount 3. An Order of 0 or less falls back to the first entry
                    // (Amount 1). An Order past the list (a lower limit now, or no list) selects
                    // nothing and keeps the stored amount.
                    if (set.Order > 0)
                    {
                        tmp.SelectedPickerData = PickerItem.ElementAtOrDefault(set.Order - 1);
                    }
                    else
                    {
                        tmp.SelectedPickerData = PickerItem.FirstOrDefault();
                    }

                    // Size 2 selects index 1 (スモール). A stored value of 0 or less falls back to
                    // index 0 (レギュラー).
                    if (set.Size > 0)
                    {
                        tmp.SelectedSizePickerData = SizePickerItem[(set.Size - 1)];
                    }
                    else
                    {
                        tmp.SelectedSizePickerData = SizePickerItem[0];
                    }

                    // Indexes directly with set.Luster: 0 selects 光沢なし and 1 selects 光沢あり.
                    tmp.SelectedLusterPickerData = LusterPickerItem[set.Luster];


                    itemsSource.Add(tmp);
                }

                // The finished collection is assigned once on the main thread, which raises
                // CartItemsSource, GoOrderBtnColor and CartItemsVisible. The total is then
                // recomputed over the new rows.
                Device.BeginInvokeOnMainThread(() =>
                {
                    CartItemsSource = itemsSource;

                    UpdateTotalPriceCmd?.Execute("");
                });
            });
        }

        #endregion

        /// <summary>
        /// Backing field for CartItemsSource. GetCartData replaces it as a whole, and
        /// UpdateTotalPriceCmd and GetSetCount read it.
        /// </summary>
        ObservableCollection<CartListItem> cartItemsSource;
        CartListItem selectedCartItem;
        double safeAreaBottom;
        bool bottomMenuVisible;
        List<PickerData> pickerItem;
        List<PickerData> sizePickerItem;
        List<PickerData> lusterPickerItem;
        /// <summary>
        /// Backing values for TotalPrice and TotalSet. They are written only by
        /// UpdateTotalPriceCmd.
        /// </summary>
        int totalPrice;
        int totalSet;
        /// <summary>
        /// The push type passed to the constructor. OnEntry acts on Torvelia once and then resets
        /// this to None.
        /// </summary>
        PushNotificationManager.PushType pushType;
        List<EditTemplateItem> getTextList;
        List<EditTemplateItem> getTextSuccessList;

        #region Convert

        /// <summary>
        /// カード情報を複写する
        /// </summary>
        bool CardBaseCopy(CardBaseManager cardBaseManager, EditTemplateItemManager editTemplateItemManager, int copyCardId, int newCardId)
        {
            // Both new sides start with only the new card id. Each side is filled and saved only
            // when the source card has a side of that type, so a source with just a front produces
            // a copy with just a front. The method returns false at the first failed file copy,
            // leaving earlier saves for the caller to remove.
            CardBase front = new CardBase()
            {
                CardID = newCardId
            };
            CardBase back = new CardBase()
            {
                CardID = newCardId
            };

            // Sides are read by the source card id. Rows with a Type other than 1 or 2 are skipped
            // and not copied.
            IEnumerable<CardBase> cardBaseList = cardBaseManager.GetItemsCardId(copyCardId);

            foreach (CardBase loop in cardBaseList)
            {
                if (loop.Type == 1)
                {
                    #region 表面

                    // データ作成
                    front.CardDirection = loop.CardDirection;
                    front.Type = loop.Type;
                    front.TemplateID = loop.TemplateID;
                    // The background offset and scale are copied as values, while every file below
                    // gets a fresh GUID name. The copy therefore shares no file with its source.
                    front.BackgroundPictureOrgImgX = loop.BackgroundPictureOrgImgX;
                    front.BackgroundPictureOrgImgY = loop.BackgroundPictureOrgImgY;
                    front.BackgroundPictureOrgImgScale = loop.BackgroundPictureOrgImgScale;

                    // The new thumbnail name is stored on the side before the file copy. If the
                    // copy fails, nothing has been saved for this side yet.
                    string thumbnailImageName = Guid.NewGuid().ToString() + ".png";
                    front.ThumbnailImageName = thumbnailImageName;

                    string copyThumbnailPath
                        = ContentsManager.GetContentsPath(AppDataFolders.FrontThumbnailImage)
                        + "/"
                        + thumbnailImageName;

                    // FileManager.FileCopy takes the source path first and the destination second.
                    // A false result stops the whole copy.
                    if (FileManager.FileCopy(loop.ThumbnailImagePath, copyThumbnailPath) == false)
                    {
                        return false;
                    }

                    // Background files are copied only when the source side has a background name.
                    // Both the displayed image (BgImage folder) and its original (BgOrgImage
                    // folder) get new names.
                    if (string.IsNullOrEmpty(loop.BackgroundPictureName) == false)
                    {
                        string imageName = Guid.NewGuid().ToString() + ".png";
                        front.BackgroundPictureName = imageName;

                        string copyBgImgPath
                            = ContentsManager.GetContentsPath(AppDataFolders.BgImage)
                            + "/"
                            + imageName;

                        if (FileManager.FileCopy(loop.BackgroundPicturePath, copyBgImgPath) == false)
                        {
                            return false;
                        }

                        string origImageName = Guid.NewGuid().ToString() + ".png";
                        front.BackgroundPictureOrgImgName = origImageName;
                        string copyBgOrgImgPath
                            = ContentsManager.GetContentsPath(AppDataFolders.BgOrgImage)
                            + "/"
                            + origImageName;

                        if (FileManager.FileCopy(loop.BackgroundPictureOrgImgPath, copyBgOrgImgPath) == false)
                        {
                            return false;
                        }
                    }

                    // CardBase格納
                    cardBaseManager.SaveItem(front);
                    // GetLastId is taken right after SaveItem and used as the parent id for the
                    // copied template items, so no other CardBase insert may happen between the
                    // two calls.
                    int frontCardBaseId = cardBaseManager.GetLastId();

                    // EditTemplteDataコピー
                    IEnumerable<EditTemplateItem> editList = editTemplateItemManager.GetItemsCardBaseId(loop.ID);

                    // Each template item is copied under the new side. The first failure returns
                    // false, and items already saved stay in storage.
                    foreach (EditTemplateItem item in editList)
                    {
                        bool ret = SaveEditTemplateItem(editTemplateItemManager, frontCardBaseId, item);
                        if (ret == false)
                        {
                            return false;
                        }
                    }

                    #endregion
                }
                else if (loop.Type == 2)
                {
                    #region 裏面

                    // データ作成
                    back.CardDirection = loop.CardDirection;
                    back.Type = loop.Type;
                    back.TemplateID = loop.TemplateID;
                    back.BackgroundPictureOrgImgX = loop.BackgroundPictureOrgImgX;
                    back.BackgroundPictureOrgImgY = loop.BackgroundPictureOrgImgY;
                    back.BackgroundPictureOrgImgScale = loop.BackgroundPictureOrgImgScale;

                    // Same steps as the front, but the thumbnail goes to the BackThumbnailImage
                    // folder.
                    string thumbnailImageName = Guid.NewGuid().ToString() + ".png";
                    back.ThumbnailImageName = thumbnailImageName;

                    string copyThumbnailPath
                        = ContentsManager.GetContentsPath(AppDataFolders.BackThumbnailImage)
                        + "/"
                        + thumbnailImageName;

                    if (FileManager.FileCopy(loop.ThumbnailImagePath, copyThumbnailPath) == false)
                    {
                        return false;
                    }

                    if (string.IsNullOrEmpty(loop.BackgroundPictureName) == false)
                    {
                        string imageName = Guid.NewGuid().ToString() + ".png";
                        back.BackgroundPictureName = imageName;

                        string copyBgImgPath
                            = ContentsManager.GetContentsPath(AppDataFolders.BgImage)
                            + "/"
                            + imageName;

                        if (FileManager.FileCopy(loop.BackgroundPicturePath, copyBgImgPath) == false)
                        {
                            return false;
                        }

                        string origImageName = Guid.NewGuid().ToString() + ".png";
                        back.BackgroundPictureOrgImgName = origImageName;
                        string copyBgOrgImgPath
                            = ContentsManager.GetContentsPath(AppDataFolders.BgOrgImage)
                            + "/"
                            + origImageName;

                        if (FileManager.FileCopy(loop.BackgroundPictureOrgImgPath, copyBgOrgImgPath) == false)
                        {
                            return false;
                        }
                    }

                    // CardBase格納
                    cardBaseManager.SaveItem(back);
                    int BackCardBaseId = cardBaseManager.GetLastId();

                    // EditTemplteDataコピー
                    IEnumerable<EditTemplateItem> editList = editTemplateItemManager.GetItemsCardBaseId(loop.ID);

                    foreach (EditTemplateItem item in editList)
                    {

                        // backFlag true makes SaveEditTemplateItem store Kind 2 on each copied
                        // back-side item; front items get Kind 1.
                        bool ret = SaveEditTemplateItem(editTemplateItemManager, BackCardBaseId, item, true);
                        if (ret == false)
                        {
                            return false;
                        }
                    }

                    #endregion
                }
            }

            // True when every file copy succeeded. This includes a source card with no sides at
            // all, which yields a copy with no sides.
            return true;
        }

        /// <summary>
        /// True when at least one SetBase row references the card, meaning the card sits in some
        /// cart set. DelCmd uses this to refuse deletion.
        /// </summary>
        bool CheckInCart(int cardId)
        {
            SetBaseManager baseManager = new SetBaseManager();

            IEnumerable<SetBase> setBase = baseManager.GetItemsCardId(cardId);

            if (setBase != null && 0 < setBase.Count())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// カードに関連する情報すべて削除
        /// </summary>
        void DeleteCardData(CardBaseManager cardBaseManager, EditTemplateItemManager editTemplateItemManager, int  cardId)
        {
            // Deletes every file belonging to each side of the card, then the card's storage rows.
            // Empty paths are skipped, so a side without a background deletes only its thumbnail.
            IEnumerable<CardBase> list = cardBaseManager.GetItemsCardId(cardId);

            foreach (CardBase baseData in list)
            {

                if (string.IsNullOrEmpty(baseData.ThumbnailImagePath) == false)
                {
                    FileManager.FileDelete(baseData.ThumbnailImagePath);
                }

                if (string.IsNullOrEmpty(baseData.BackgroundPicturePath) == false)
                {
                    FileManager.FileDelete(baseData.BackgroundPicturePath);
                }

                if (string.IsNullOrEmpty(baseData.BackgroundPictureOrgImgPath) == false)
                {
                    FileManager.FileDelete(baseData.BackgroundPictureOrgImgPath);
                }

                IEnumerable<EditTemplateItem> templateItemList = editTemplateItemManager.GetItemsCardBaseId(baseData.ID);

                foreach (EditTemplateItem item in templateItemList)
                {
                    // Which files an item owns depends on its Type: 2 has a QR image, 5 has a
                    // material image plus its original, and 1 has a text image. The remaining
                    // types own no files here.
                    if (item.Type == 2)
                    {
                        // QRコード
                        string imagePath
                        = ContentsManager.GetContentsPath(AppDataFolders.QrCodeImage)
                        + "/"
                        + item.ImageName;

                        FileManager.FileDelete(imagePath);
                    }
                    else if (item.Type == 5)
                    {
                        // 画像素材
                        string imagePath
                        = ContentsManager.GetContentsPath(AppDataFolders.ImageMaterial)
                        + "/"
                        + item.ImageName;

                        FileManager.FileDelete(imagePath);

                        // ImageMaterialOrgImg is used as a full path, while ImageName is a bare
                        // file name joined with its folder.
                        FileManager.FileDelete(item.ImageMaterialOrgImg);
                    }
                    else if (item.Type == 1)
                    {
                        // テキスト
                        string imagePath
                        = ContentsManager.GetContentsPath(AppDataFolders.TextImage)
                        + "/"
                        + item.ImageName;

                        FileManager.FileDelete(imagePath);
                    }
                }
            }

            // カード関連のSqliteのデータ消去
            MultipleFileCommonProcess.ResetCardSqliteData(new CardManager(), cardBaseManager, cardId);
        }


        #region ConvertData
        /// <summary>
        /// Copies one template item under a new side id, duplicating any image file it owns under a
        /// fresh GUID name. Returns false when a copy fails, before anything is saved for that
        /// item.
        /// </summary>
        bool SaveEditTemplateItem(EditTemplateItemManager editTemplateItemManager, int cardBaseId, EditTemplateItem item, bool backFlag = false)
        {
            // Picture items are not copied at all, and they count as success, so they never stop a
            // card copy.
            if (item.Type == ItemType.Picture)
            {
                return true;
            }

            // All layout and style fields are copied and the parent becomes cardBaseId. Image
            // names are filled only in the file branches below, so other types are stored without
            // a copied image name.
            EditTemplateItem insertItem = new EditTemplateItem()
            {
                Type = item.Type,
                Text = item.Text,
                TextColorID = item.TextColorID,
                TextDecorationType = item.TextDecorationType,
                TextEdgeColorID = item.TextEdgeColorID,
                FontId = item.FontId,
                TextPositionID = item.TextPositionID,
                FontSize = item.FontSize,
                TextRowType = item.TextRowType,
                TextAttribute = item.TextAttribute,
                QRCodeUrl = item.QRCodeUrl,
                QRCodeSize = item.QRCodeSize,
                StampID = item.StampID,
                ShapeID = item.ShapeID,
                ShapeColorID = item.ShapeColorID,
                CardBaseID = cardBaseId,
                Angle = item.Angle,
                X = item.X,
                Y = item.Y,
                Width = item.Width,
                Height = item.Height,
                Scale = item.Scale,
                Kind = backFlag ? 2 : 1,
                IsLock = item.IsLock,
                SnsFlag = item.SnsFlag,
                Priority = item.Priority,
            };

            // In these branches copyPath is the existing file and destPath the new one. FileCopy
            // takes them in that order.
            if (item.Type == 5)
            {
                // 画像素材
                string imageName = Guid.NewGuid().ToString() + ".png";

                // The material image is copied within the ImageMaterial folder under a new name.
                // Its original is copied from the full path in ImageMaterialOrgImg into the
                // ImageMaterialOrgImg folder.
                string destPath = ContentsManager.GetContentsPath(AppDataFolders.ImageMaterial) + "/" + imageName;
                string copyPath = ContentsManager.GetContentsPath(AppDataFolders.ImageMaterial) + "/" + item.ImageName;

                if (FileManager.FileCopy(copyPath, destPath) == false)
                {
                    return false;
                }

                insertItem.ImageName = imageName;

                imageName = Guid.NewGuid().ToString() + ".png";

                destPath = ContentsManager.GetContentsPath(AppDataFolders.ImageMaterialOrgImg) + "/" + imageName;
                copyPath = item.ImageMaterialOrgImg;

                if (FileManager.FileCopy(copyPath, destPath) == false)
                {
                    return false;
                }

                insertItem.ImageMaterialOrgImgName = imageName;
            }
            else if (item.Type == 2)
            {
                // QRコード
                string imageName = Guid.NewGuid().ToString() + ".png";

                // The QR image is copied within the QrCodeImage folder. The URL and size fields
                // were already copied above.
                string destPath = ContentsManager.GetContentsPath(AppDataFolders.QrCodeImage) + "/" + imageName;
                string copyPath = ContentsManager.GetContentsPath(AppDataFolders.QrCodeImage) + "/" + item.ImageName;

                if (FileManager.FileCopy(copyPath, destPath) == false)
                {
                    return false;
                }

                insertItem.ImageName = imageName;
            }
            else if (item.Type == 1)
            {
                // テキスト
                string imageName = Guid.NewGuid().ToString() + ".png";

                // The rendered text image is copied within the TextImage folder. The text and
                // style fields were already copied above.
                string destPath = ContentsManager.GetContentsPath(AppDataFolders.TextImage) + "/" + imageName;
                string copyPath = ContentsManager.GetContentsPath(AppDataFolders.TextImage) + "/" + item.ImageName;

                if (FileManager.FileCopy(copyPath, destPath) == false)
                {
                    return false;
                }

                insertItem.ImageName = imageName;
            }

            // The item is saved only after all of its files were copied, so a failed copy leaves
            // no item row for it.
            editTemplateItemManager.SaveItem(insertItem);


            return true;
        }

        #endregion

        #endregion

        #region EditFactory

        /// <summary>
        /// Combines the server template design for cardBase.TemplateID with the card's own
        /// background files and thumbnail. It returns null when the template list could not be
        /// fetched or no longer holds that template.
        /// </summary>
        FrontTemplate CreateFrontTemplate(CardBase cardBase)
        {
            // Each call blocks on a fresh GetTemplateData request. EditCmd calls this and
            // CreateBackTemplate, so opening one card for editing fetches the template list twice.
            List<Template> templateList = GetTemplateData();
            if (templateList == null || templateList.Count < 1)
            {
                return null;
            }
            // When several templates share the Id, the last one wins. The ?. operator turns "no
            // match" into null, which the next check turns into a null result.
            TemplateBase frontTemplate = templateList.Where(w => w.Id == cardBase.TemplateID).LastOrDefault()?.FrontTemplate;
            if (frontTemplate == null)
            {
                return null;
            }

            // テンプレートのデザインをセット
            return new FrontTemplate
            {
                ID = cardBase.ID,
                CardDirection = cardBase.CardDirection,
                TemplateId = cardBase.TemplateID,
                BaseDesignId = frontTemplate.BaseDesignId,
                BaseDesignImage = frontTemplate.BaseDesignImage,
                FrameDesignId = frontTemplate.FrameDesignId,
                FrameDesignImage = frontTemplate.FrameDesignImage,
                BackgroundOriginalPicture = cardBase.BackgroundPictureOrgImgPath,
                BackgroundOriginalPictureX = cardBase.BackgroundPictureOrgImgX,
                BackgroundOriginalPictureY = cardBase.BackgroundPictureOrgImgY,
                BackgroundOriginalPictureScale = cardBase.BackgroundPictureOrgImgScale,
                BackgroundPicture = cardBase.BackgroundPicturePath,
                BackgroundPictureX = frontTemplate.BackgroundPictureX,
                BackgroundPictureY = frontTemplate.BackgroundPictureY,
                BackgroundPictureWidth = frontTemplate.BackgroundPictureWidth,
                BackgroundPictureHeight = frontTemplate.BackgroundPictureHeight,
                ThumbnailImage = cardBase.ThumbnailImageName,
                Update = cardBase.Update
            };
        }

        /// <summary>
        /// Builds the back-side equivalent of CreateFrontTemplate. A TemplateID of 0 returns a
        /// BackTemplate that carries no design, but only after the template list has loaded
        /// successfully.
        /// </summary>
        BackTemplate CreateBackTemplate(CardBase cardBase)
        {
            List<Template> templateList = GetTemplateData();
            if (templateList == null || templateList.Count < 1)
            {
                return null;
            }

            // TemplateID 0 skips the template lookup, so this side needs no matching server entry.
            // Its design and background fields stay at their default values.
            if (cardBase.TemplateID == 0)
            {
                // 会社名名刺裏面は設定しない
                return new BackTemplate
                {
                    ID = cardBase.ID,
                    TemplateId = cardBase.TemplateID,
                    CardDirection = cardBase.CardDirection,
                    ThumbnailImage = cardBase.ThumbnailImageName,
                    Update = cardBase.Update
                };
            }

            // The lookup matches the front's: the last template with this Id, taking its
            // BackTemplate part. Null means either no match or a template without a back.
            TemplateBase backTemplate = templateList.Where(w => w.Id == cardBase.TemplateID).LastOrDefault()?.BackTemplate;
            if (backTemplate == null)
            {
                return null;
            }

            // テンプレートのデザインをセット
            return new BackTemplate
            {
                ID = cardBase.ID,
                TemplateId = cardBase.TemplateID,
                CardDirection = cardBase.CardDirection,
                BaseDesignId = backTemplate.BaseDesignId,
                BaseDesignImage = backTemplate.BaseDesignImage,
                FrameDesignId = backTemplate.FrameDesignId,
                FrameDesignImage = backTemplate.FrameDesignImage,
                BackgroundOriginalPicture = cardBase.BackgroundPictureOrgImgPath,
                BackgroundOriginalPictureX = cardBase.BackgroundPictureOrgImgX,
                BackgroundOriginalPictureY = cardBase.BackgroundPictureOrgImgY,
                BackgroundOriginalPictureScale = cardBase.BackgroundPictureOrgImgScale,
                BackgroundPicture = cardBase.BackgroundPicturePath,
                BackgroundPictureX = backTemplate.BackgroundPictureX,
                BackgroundPictureY = backTemplate.BackgroundPictureY,
                BackgroundPictureWidth = backTemplate.BackgroundPictureWidth,
                BackgroundPictureHeight = backTemplate.BackgroundPictureHeight,
                ThumbnailImage = cardBase.ThumbnailImageName,
                Update = cardBase.Update
            };
        }

        /// <summary>
        /// Blocks until the stamp list arrives and flattens the server's categories into one list.
        /// A reply that is not Succeeded gives an empty list. The method is static, so callers
        /// outside this page can use it too.
        /// </summary>
        internal static List<RespGetStamp.StampList> GetStampData()
        {
            List<RespGetStamp.StampList> stampList = new List<RespGetStamp.StampList>();

            // 同期処理にする
            var cmp = new TaskCompletionSource<List<RespGetStamp.StampList>>();

            Task.Run(async () =>
            {
                string encRes = await APIManager.Post(APIManager.GetNorvivelAPI(APIManager.NorvivelAPIName.GetStampData), new ReqUdid());
                RespGetStamp resp = Newtonsoft.Json.JsonConvert.DeserializeObject<RespGetStamp>(encRes);

                if (resp.Status == APIManager.APIStatus.Succeeded)
                {
                    // Categories are walked in reply order and their stamps appended. Two
                    // categories holding 3 and 2 stamps give 5 entries, the first category's
                    // first.
                    foreach (RespGetStamp.StampCategoryList categoryList in resp.Data.StampCategoryList)
                    {
                        foreach (RespGetStamp.StampList loop in categoryList.StampList)
                        {

                            stampList.Add(loop);
                        }
                    }

                    // 終了処理
                    cmp.SetResult(stampList);
                }
                else
                {
                    // 終了処理
                    cmp.SetResult(stampList);
                }
            });

            return cmp.Task.Result;
        }

        /// <summary>
        /// Works like GetStampData, but for shapes: it blocks, flattens categories in order and
        /// returns an empty list for a reply that is not Succeeded.
        /// </summary>
        internal static List<RespGetShape.ShapeList> GetShapeData()
        {
            List<RespGetShape.ShapeList> shapeList = new List<RespGetShape.ShapeList>();

            // 同期処理にする
            var cmp = new TaskCompletionSource<List<RespGetShape.ShapeList>>();

            Task.Run(async () =>
            {
                string encRes = await APIManager.Post(APIManager.GetNorvivelAPI(APIManager.NorvivelAPIName.GetShapeData), new ReqUdid());
                RespGetShape resp = Newtonsoft.Json.JsonConvert.DeserializeObject<RespGetShape>(encRes);

                if (resp.Status == APIManager.APIStatus.Succeeded)
                {
                    foreach (RespGetShape.ShapeCategoryList categoryList in resp.Data.ShapeCategoryList)
                    {
                        foreach (RespGetShape.ShapeList loop in categoryList.ShapeList)
                        {

                            shapeList.Add(loop);
                        }
                    }

                    // 終了処理
                    cmp.SetResult(shapeList);
                }
                else
                {
                    // 終了処理
                    cmp.SetResult(shapeList);
                }
            });

            return cmp.Task.Result;
        }

        /// <summary>
        /// Fills item.Image for display according to Type and returns the same object it was given.
        /// QR, material and text images point into the temp folders, so the matching
        /// *CopyTempFolder helper must already have set ImageName. Stamps and shapes resolve to
        /// server files.
        /// </summary>
        internal static EditTemplateItem SetEditTemplateData(EditTemplateItem item, List<RespGetStamp.StampList> stampList, List<RespGetShape.ShapeList> shapeList)
        {
            if (item.Type == 2)
            {
                // QRコードの場合
                item.Image = ContentsManager.GetContentsPath(AppDataFolders.tempQrCodeImage)
                    + "/"
                    + item.ImageName;
            }
            else if (item.Type == 3)
            {
                // 図形の場合
                RespGetShape.ShapeList source = shapeList.Where(w => w.ShapeId == item.ShapeID).LastOrDefault();
                // A shape is matched first by ShapeID, then by ShapeColorID inside its image list.
                // When either match fails, Image keeps its previous value.
                if(source != null)
                {
                    var temp = source.ImageList.Where(w => w.ColorID == item.ShapeColorID).LastOrDefault();
                    if(temp != null)
                    {
                        item.Image = temp.File;
                    }
                }
            }
            else if (item.Type == 4)
            {
                // スタンプの場合
                var temp = stampList.Where(w => w.StampId == item.StampID).LastOrDefault();
                // A stamp without a match keeps its previous Image as well.
                if(temp != null)
                {
                    item.Image = temp.File;
                }
            }
            else if (item.Type == 5)
            {
                // 画像素材の場合
                item.Image = ContentsManager.GetContentsPath(AppDataFolders.tempImageMaterial)
                    + "/"
                    + item.ImageName;
            }
            else if (item.Type == 1)
            {
                // テキストの場合
                item.Image = ContentsManager.GetContentsPath(AppDataFolders.tempTextImage)
                    + "/"
                    + item.ImageName;
            }

            return item;
        }

        #endregion

        /// <summary>
        /// Applies the same rule as CheckInCart: any SetBase row for the card means it is in the
        /// cart. EditCmd uses this to refuse editing.
        /// </summary>
        bool InCartCheck(int cardId)
        {
            SetBaseManager baseManager = new SetBaseManager();

            IEnumerable<SetBase> baseList = baseManager.GetItemsCardId(cardId);
            if (baseList != null && 0 < baseList.Count())
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Each read returns a new Command that sums every cart row. Rows with Order 2 and 3 at a
        /// SetPrice of 1000 give a TotalPrice of 5000 and a TotalSet of 5. CartItemsSource must be
        /// non-null when it runs.
        /// </summary>
        public Command UpdateTotalPriceCmd
        {
            get
            {
                return new Command(() =>
                {
                    int totalPrice = 0;
                    int totalSet = 0;
                    foreach (CartListItem loop in CartItemsSource)
                    {
                        totalPrice += loop.Price;
                        totalSet += loop.Order;
                    }

                    TotalPrice = totalPrice;
                    TotalSet = totalSet;
                });
            }
        }

        /// <summary>
        /// カート内セット合計数を返却
        /// </summary>
        int GetSetCount()
        {
            // Recomputes the same sum as TotalSet directly from the rows, so the add-set checks do
            // not depend on TotalSet having been refreshed.
            int totalSet = 0;
            foreach (CartListItem loop in CartItemsSource)
            {
                totalSet += loop.Order;
            }
            return totalSet;
        }

        /// <summary>
        /// Puts copies of an image-material item's two files into the temp folders under new names
        /// and switches the item to those names. The source paths go into delFileList. It returns
        /// false at the first failed copy, keeping any path added before it.
        /// </summary>
        bool ImgMaterialCopyTempFolder(EditTemplateItem item, List<string> delFileList)
        {
            /// 原稿コピー
            string origImageName = Guid.NewGuid().ToString() + ".png";

            string origDestPath = ContentsManager.GetContentsPath(AppDataFolders.tempImageMaterialOrgImg) + "/" + origImageName;
            string origCopyPath = item.ImageMaterialOrgImg;

            if (FileManager.FileCopy(origCopyPath, origDestPath) == false)
            {
                return false;
            }
            // A source path is recorded only after its copy succeeded.
            delFileList.Add(origCopyPath);
            item.ImageMaterialOrgImgName = origImageName;

            string imageName = Guid.NewGuid().ToString() + ".png";
            string destPath = ContentsManager.GetContentsPath(AppDataFolders.tempImageMaterial) + "/" + imageName;
            string copyPath = ContentsManager.GetContentsPath(AppDataFolders.ImageMaterial) + "/" + item.ImageName;

            if (FileManager.FileCopy(copyPath, destPath) == false)
            {
                return false;
            }
            delFileList.Add(copyPath);

            item.ImageName = imageName;

            return true;
        }

        /// <summary>
        /// Gives a text item the same treatment with one file: the copy goes to tempTextImage, and
        /// the source path from the TextImage folder is recorded for later deletion.
        /// </summary>
        bool TextImgCopyTempFolder(EditTemplateItem item, List<string> delFileList)
        {
            string imageName = Guid.NewGuid().ToString() + ".png";

            string destPath = ContentsManager.GetContentsPath(AppDataFolders.tempTextImage) + "/" + imageName;
            string copyPath = ContentsManager.GetContentsPath(AppDataFolders.TextImage) + "/" + item.ImageName;

            if (FileManager.FileCopy(copyPath, destPath) == false)
            {
                return false;
            }
            delFileList.Add(copyPath);
            item.ImageName = imageName;
            return true;
        }

        /// <summary>
        /// Gives a QR item the same treatment with one file: the copy goes to tempQrCodeImage, and
        /// the source path from the QrCodeImage folder is recorded.
        /// </summary>
        bool QrCodeCopyTempFolder(EditTemplateItem item, List<string> delFileList)
        {
            string imageName = Guid.NewGuid().ToString() + ".png";

            string destPath = ContentsManager.GetContentsPath(AppDataFolders.tempQrCodeImage) + "/" + imageName;
            string copyPath = ContentsManager.GetContentsPath(AppDataFolders.QrCodeImage) + "/" + item.ImageName;

            if (FileManager.FileCopy(copyPath, destPath) == false)
            {
                return false;
            }
            delFileList.Add(copyPath);
            item.ImageName = imageName;

            return true;
        }

        /// <summary>
        /// Requests a rendered image for a text item. FontSize is cast to int, so 12.8 becomes 12.
        /// relativeCharacter is 0 when TextDecorationType is 1 and 1 for any other value.
        /// </summary>
        internal static async Task<RespCreateObjectImage> GetTextImage(EditTemplateItem item, int cardDirection)
        {
            // テキスト画像作成
            ReqCreateObjectImage req = new ReqCreateObjectImage()
            {
                width = item.Width,
                height = item.Height,
                cardDirection = cardDirection,
                textType = item.TextRowType,
                fontSize = (int)(item.FontSize),
                fontId = item.FontId,
                fillColorId = item.TextColorID,
                positionId = item.TextPositionID,
                text = item.Text,
                relativeCharacter = item.TextDecorationType == 1 ? 0 : 1,
                relativeCharacterColorId = item.TextEdgeColorID
            };

            string encRes = await APIManager.Post(APIManager.GetNorvivelAPI(APIManager.NorvivelAPIName.CreateObjectImage), req, null, 20);

            RespCreateObjectImage resp = Newtonsoft.Json.JsonConvert.DeserializeObject<RespCreateObjectImage>(encRes);
            // A reply that is not Succeeded gets one more attempt after a 1-second wait. Whatever
            // that second reply holds is returned without another check.
            if (resp.Status != APIManager.APIStatus.Succeeded)
            {
                await Task.Delay(1000);
                encRes = await APIManager.Post(APIManager.GetNorvivelAPI(APIManager.NorvivelAPIName.CreateObjectImage), req, null, 20);
                resp = Newtonsoft.Json.JsonConvert.DeserializeObject<RespCreateObjectImage>(encRes);
            }

            return resp;
        }

        #region BindProperty

        #region TabButton
        /// <summary>
        /// Switches to the card tab and rebuilds the card list synchronously. The bottom menu keeps
        /// its current visibility.
        /// </summary>
        public Command MyCardTabCmd
        {
            get
            {
                return new Command(() =>
                {
                    ProcessManager.CanInvoke(() =>
                    {
                        SelectedTab = TabType.MyCard;

                        GetMyCardData();

                        ProcessManager.OnComplete();
                    });
                });
            }
        }

        /// <summary>
        /// In template-creation mode, an action sheet offers three choices, matched by their text:
        /// index 0 opens front template selection, 1 starts a horizontal illustration card and 2 a
        /// vertical one. Cancel or dismissal returns null and opens nothing. Outside that mode,
        /// template selection opens directly.
        /// </summary>
        public Command MakeCmd
        {
            get
            {
                return new Command(() =>
                {
                    ProcessManager.CanInvoke(async () =>
                    {
                        if (App.CreateTemplateMode == true)
                        {
                            string ret = await Application.Current.MainPage.DisplayActionSheet("選択してください", "キャンセル", null, Constants.UseTopPageActionSheetChoice);

                            if (ret != null && ret.Equals(Constants.UseTopPageActionSheetChoice[0]))
                            {
                                await PageManager.PushAsync<TemplateSelectPage>(new TemplateSelectPageViewModel((int)TemplateType.Front));
                            }
                            else if (ret != null && ret.Equals(Constants.UseTopPageActionSheetChoice[1]))
                            {
                                // 新規作成名刺データ横表示に
                                await PageManager.PushAsync<IllustrationSetPage>(new IllustrationSetPageViewModel(CardOrientation.Horizontal));
                            }
                            else if (ret != null && ret.Equals(Constants.UseTopPageActionSheetChoice[2]))
                            {
                                // 新規作成名刺データ縦表示に
                                await PageManager.PushAsync<IllustrationSetPage>(new IllustrationSetPageViewModel(CardOrientation.Vertical));
                            }
                        }
                        else
                        {
                            // 新規作成名刺データ生成
                            await PageManager.PushAsync<TemplateSelectPage>(new TemplateSelectPageViewModel((int)TemplateType.Front));
                        }

                        ProcessManager.OnComplete();
                    });
                });
            }
        }

        /// <summary>
        /// On the card tab, the selected card is deleted after confirmation unless it sits in the
        /// cart. On the cart tab, the selected set is removed from the cart. Both paths clear the
        /// selection and reload their list.
        /// </summary>
        public Command DelCmd
        {
            get
            {
                return new Command(() =>
                {
                    ProcessManager.CanInvoke(async () =>
                    {
                        if (SelectedTab == TabType.MyCard)
                        {
                            bool ret = await DependencyService.Get<IDialogService>().DisplayAlert("名刺を削除", "選択中の名刺を削除しますか？", "削除", "キャンセル");

                            if (ret)
                            {
                                // 削除処理
                                CardBaseManager cardBaseManager = new CardBaseManager();
                                EditTemplateItemManager editTemplateItemManager = new EditTemplateItemManager();
                                // SelectedItem comes from the tap handler, and the bottom menu
                                // showing this command is visible only while a row is selected.
                                int cardId = SelectedItem.Card.ID;

                                // カート内に同じ名刺が存在したら処理中止
                                if(CheckInCart(cardId))
                                {
                                    await Application.Current.MainPage.DisplayAlert("", "カートに入っているため削除できません。" + System.Environment.NewLine + "カートから削除後、削除してください。", "閉じる");
                                    ProcessManager.OnComplete();
                                    return;
                                }

                                DeleteCardData(cardBaseManager, editTemplateItemManager, cardId);

                                // UI戻す
                                SelectedItem = null;
                                BottomMenuVisible = false;

                                GetMyCardData();
                            }
                        }
                        else
                        {
                            bool ret = await DependencyService.Get<IDialogService>().DisplayAlert("セットを削除", "選択中のセットをカートから削除しますか？", "削除", "キャンセル");

                            if (ret)
                            {
                                // 削除処理
                                new SetBaseManager().DeleteItemSetId(SelectedCartItem.SetId);
                                // The set's SetBase rows are deleted before the Set row itself.
                                new SetManager().DeleteItem(SelectedCartItem.SetId);

                                // 再描画
                                SelectedCartItem = null;
                                BottomMenuVisible = false;

                                GetCartData();
                            }
                        }

                        ProcessManager.OnComplete();
                    });
                });
            }
        }

        /// <summary>
        /// On the card tab, this duplicates the selected card. On the cart tab, it opens a preview
        /// of the selected set in a modal view.
        /// </summary>
        public Command CenterBtnCmd
        {
            get
            {
                return new Command(() =>
                {
                    ProcessManager.CanInvoke(() =>
                    {
                        if (SelectedTab == TabType.MyCard)
                        {
                            CardManager cardManager = new CardManager();
                            CardBaseManager cardBaseManager = new CardBaseManager();
                            EditTemplateItemManager editTemplateItemManager = new EditTemplateItemManager();

                            // The copy keeps the source name with "_copy" appended, so "Sales"
                            // becomes "Sales_copy".
                            Card newCard = new Card()
                            {
                                Name = SelectedItem.Card.Name + "_copy"
                            };
                            cardManager.SaveItem(newCard);
                            int newCardId = cardManager.GetLastId();
                            bool ret =  CardBaseCopy(cardBaseManager, editTemplateItemManager, SelectedItem.Card.ID, newCardId);
                            // When copying fails, DeleteCardData removes the new card's files and
                            // rows, including any sides saved before the failure, and then shows
                            // the error alert.
                            if (ret == false)
                            {
                                // DBデータ削除
                                DeleteCardData(cardBaseManager, editTemplateItemManager, newCardId);

                                Application.Current.MainPage.DisplayAlert("エラー", "複製に失敗しました", "閉じる");
                                ProcessManager.OnComplete();
                                return;
                            }

                            // 再描画
                            SelectedItem = null;
                            BottomMenuVisible = false;

                            GetMyCardData();
                        }
                        else
                        {
                             DependencyService.Get<IModalViewService>().Show(new SetPreviewView(SelectedCartItem));
                        } 

                        ProcessManager.OnComplete();
                    });
                });
            }
        }

        /// <summary>
        /// Card-tab flow: refuse cards in the cart, ask how to edit, confirm a template change,
        /// rebuild both templates, copy item images into temp folders, copy background images to
        /// fixed paths, gather delFileList, then navigate. Cart-tab flow: build a
        /// CreateSetPageViewModel from the selected set.
        /// </summary>
        public Command EditCmd
        {
            get
            {
                return new Command(() =>
                {
                    ProcessManager.CanInvoke(async () =>
                    {
                        if (SelectedTab == TabType.MyCard)
                        {
                            // カート内に同じ名刺が存在したら処理中止
                            if (InCartCheck(SelectedItem.Card.ID) == true)
                            {
                                await Application.Current.MainPage.DisplayAlert("", "カートに入っているため編集できません。" + System.Environment.NewLine + "カートから削除し編集してください。", "閉じる");
                                ProcessManager.OnComplete();
                                return;
                            }

                            // Choices are compared by text later on: index 0 edits as is, 1
                            // replaces the front template and 2 the back.
                            string[] button = { "このまま編集する", "表面のテンプレート変更", "裏面のテンプレート変更" };

                            string actionResult = await Application.Current.MainPage.DisplayActionSheet("テンプレートを選び直すことができます", "キャンセル", null, button);

                            // Dismissing the sheet returns null. Either null or the cancel text
                            // ends the command here.
                            if (actionResult == null || actionResult == "キャンセル")
                            {
                                ProcessManager.OnComplete();
                                return;
                            }
                            else if (actionResult == button[1] || actionResult == button[2])
                            {
                                string message = "";
                                if (actionResult == button[1])
                                {
                                    message = "表面のテンプレートを選び直します。現在使用中の表面デザインはすべて削除されます。よろしいですか？";
                                }
                                else
                                {
                                    message = "裏面のテンプレートを選び直します。現在使用中の裏面デザインはすべて削除されます。よろしいですか？";
                                }

                                // Answering いいえ to the confirmation ends the command before any
                                // file or storage work.
                                if (await Application.Current.MainPage.DisplayAlert("", message, "はい", "いいえ") == false)
                                {
                                    ProcessManager.OnComplete();
                                    return;
                                }
                            }

                            // ポップアップ表示して編集中データ読み込み
                            DependencyService.Get<IDialogService>().ProgressDialogShow("データ読み込み中");
                            // ポップアップ安定させるためウェイト入れる
                            await Task.Delay(500);

                            // バックにたまった原稿削除
                            ContentsManager.ClearTempBgImgFoldrData();

                            // 名刺情報からテンプレートを構築
                            CardBaseManager cardBaseManager = new CardBaseManager();
                            IEnumerable<CardBase> cardBase = cardBaseManager.GetItemsCardId(SelectedItem.Card.ID);

                            // The newest front and back are chosen the same way as in
                            // GetMyCardData.
                            CardBase front = cardBase.Where(w => w.Type == 1).LastOrDefault();
                            CardBase back = cardBase.Where(w => w.Type == 2).LastOrDefault();

                            // フロント
                            FrontTemplate frontTemplate = CreateFrontTemplate(front);
                            // Each failure from here on repeats the same exit: close the progress
                            // dialog, show an alert, call OnComplete and return. Files already
                            // copied to temp folders stay where they are.
                            if (frontTemplate == null)
                            {
                                DependencyService.Get<IDialogService>().ProgressDialogClose();
                                await Application.Current.MainPage.DisplayAlert("エラー", "エラーが発生しました", "閉じる");
                                ProcessManager.OnComplete();
                                return;
                            }

                            // バック
                            BackTemplate backTemplate = CreateBackTemplate(back);
                            if (backTemplate == null)
                            {
                                DependencyService.Get<IDialogService>().ProgressDialogClose();
                                await Application.Current.MainPage.DisplayAlert("エラー", "エラーが発生しました", "閉じる");
                                ProcessManager.OnComplete();
                                return;
                            }

                            List<string> delFileList = new List<string>();

                            // フロント編集用データ
                            EditTemplateItemManager editTemplateItemManager = new EditTemplateItemManager();
                            // Items are sorted by Priority, so the edit lists keep the stacking
                            // order.
                            IEnumerable<EditTemplateItem> frontItems = editTemplateItemManager.GetItemsCardBaseId(front.ID).OrderBy(o => o.Priority);

                            ObservableCollection<EditTemplateItem> frontEditTemplateList = new ObservableCollection<EditTemplateItem>();

                            // スタンプ取得
                            List<RespGetStamp.StampList> stampList = GetStampData();

                            // シェイプ取得
                            List<RespGetShape.ShapeList> shapeList = GetShapeData();

                            // Types 5, 2 and 1 get temp copies first, because SetEditTemplateData
                            // builds their Image path from the new temp name. Types 3 and 4
                            // resolve from the stamp and shape lists fetched above. Any other type
                            // passes through with Image unchanged.
                            foreach (EditTemplateItem item in frontItems)
                            {
                                if (item.Type == 5)
                                {
                                    if (ImgMaterialCopyTempFolder(item, delFileList) == false)
                                    {
                                        DependencyService.Get<IDialogService>().ProgressDialogClose();
                                        // ファイル有効期限切れ
                                        await Application.Current.MainPage.DisplayAlert("エラー", "画像の読み込みに失敗しました", "閉じる");
                                        ProcessManager.OnComplete();
                                        return;
                                    }
                                }
                                else if (item.Type == 2)
                                {
                                    if (QrCodeCopyTempFolder(item, delFileList) == false)
                                    {
                                        DependencyService.Get<IDialogService>().ProgressDialogClose();
                                        // ファイル有効期限切れ
                                        await Application.Current.MainPage.DisplayAlert("エラー", "画像の読み込みに失敗しました", "閉じる");
                                        ProcessManager.OnComplete();
                                        return;
                                    }
                                }
                                else if (item.Type == 1)
                                {
                                    if (TextImgCopyTempFolder(item, delFileList) == false)
                                    {
                                        DependencyService.Get<IDialogService>().ProgressDialogClose();
                                        // ファイル有効期限切れ
                                        await Application.Current.MainPage.DisplayAlert("エラー", "画像の読み込みに失敗しました", "閉じる");
                                        ProcessManager.OnComplete();
                                        return;
                                    }
                                }
                                frontEditTemplateList.Add(SetEditTemplateData(item, stampList, shapeList));
                            }

                            // バック編集用データ
                            IEnumerable<EditTemplateItem> backItems = editTemplateItemManager.GetItemsCardBaseId(back.ID).OrderBy(o => o.Priority);

                            ObservableCollection<EditTemplateItem> backEditTemplateList = new ObservableCollection<EditTemplateItem>();

                            // Back items follow the same steps as the front and add to the same
                            // delFileList.
                            foreach (EditTemplateItem item in backItems)
                            {
                                if (item.Type == 5)
                                {
                                    if (ImgMaterialCopyTempFolder(item, delFileList) == false)
                                    {
                                        DependencyService.Get<IDialogService>().ProgressDialogClose();
                                        // ファイル有効期限切れ
                                        await Application.Current.MainPage.DisplayAlert("エラー", "画像の読み込みに失敗しました", "閉じる");
                                        ProcessManager.OnComplete();
                                        return;
                                    }
                                }
                                else if (item.Type == 2)
                                {
                                    if (QrCodeCopyTempFolder(item, delFileList) == false)
                                    {
                                        DependencyService.Get<IDialogService>().ProgressDialogClose();
                                        // ファイル有効期限切れ
                                        await Application.Current.MainPage.DisplayAlert("エラー", "画像の読み込みに失敗しました", "閉じる");
                                        ProcessManager.OnComplete();
                                        return;
                                    }
                                }
                                else if (item.Type == 1)
                                {
                                    if (TextImgCopyTempFolder(item, delFileList) == false)
                                    {
                                        DependencyService.Get<IDialogService>().ProgressDialogClose();
                                        // ファイル有効期限切れ
                                        await Application.Current.MainPage.DisplayAlert("エラー", "画像の読み込みに失敗しました", "閉じる");
                                        ProcessManager.OnComplete();
                                        return;
                                    }
                                }
                                backEditTemplateList.Add(SetEditTemplateData(item, stampList, shapeList));
                            }

                            // Backgrounds are copied to fixed paths in Constants. A later edit
                            // therefore overwrites the files left by an earlier one. Empty paths
                            // are skipped.
                            if (string.IsNullOrEmpty(frontTemplate.BackgroundOriginalPicture) == false)
                            {
                                if (FileManager.FileCopy(frontTemplate.BackgroundOriginalPicture, Constants.FrontBgOrgImgPath) == false)
                                {
                                    DependencyService.Get<IDialogService>().ProgressDialogClose();
                                    // ファイル有効期限切れ
                                    await Application.Current.MainPage.DisplayAlert("エラー", "画像の読み込みに失敗しました", "閉じる");
                                    ProcessManager.OnComplete();
                                    return;
                                }
                            }

                            if (string.IsNullOrEmpty(backTemplate.BackgroundOriginalPicture) == false)
                            {
                                if (FileManager.FileCopy(backTemplate.BackgroundOriginalPicture, Constants.BackBgOrgImgPath) == false)
                                {
                                    DependencyService.Get<IDialogService>().ProgressDialogClose();
                                    // ファイル有効期限切れ
                                    await Application.Current.MainPage.DisplayAlert("エラー", "画像の読み込みに失敗しました", "閉じる");
                                    ProcessManager.OnComplete();
                                    return;
                                }
                            }


                            if (string.IsNullOrEmpty(frontTemplate.BackgroundPicture) == false)
                            {
                                if (FileManager.FileCopy(frontTemplate.BackgroundPicture, Constants.FrontBgImgPath) == false)
                                {
                                    DependencyService.Get<IDialogService>().ProgressDialogClose();
                                    // ファイル有効期限切れ
                                    await Application.Current.MainPage.DisplayAlert("エラー", "画像の読み込みに失敗しました", "閉じる");
                                    ProcessManager.OnComplete();
                                    return;
                                }
                            }

                            if (string.IsNullOrEmpty(backTemplate.BackgroundPicture) == false)
                            {
                                if (FileManager.FileCopy(backTemplate.BackgroundPicture, Constants.BackBgImgPath) == false)
                                {
                                    DependencyService.Get<IDialogService>().ProgressDialogClose();
                                    // ファイル有効期限切れ
                                    await Application.Current.MainPage.DisplayAlert("エラー", "画像の読み込みに失敗しました", "閉じる");
                                    ProcessManager.OnComplete();
                                    return;
                                }
                            }

                            // 戻るボタン押下時の背景画像残さないようにするパスたまっていく
                            delFileList.Add(ContentsManager.GetContentsPath(AppDataFolders.FrontThumbnailImage) + "/" + frontTemplate.ThumbnailImage);
                            delFileList.Add(ContentsManager.GetContentsPath(AppDataFolders.BackThumbnailImage) + "/" + backTemplate.ThumbnailImage);
                            // delFileList now holds the source files of items, thumbnails and
                            // backgrounds. This page deletes none of them and hands the list on to
                            // the next page.
                            if (string.IsNullOrEmpty(frontTemplate.BackgroundPicture) == false)
                            {
                                delFileList.Add(frontTemplate.BackgroundPicture);
                            }
                            if (string.IsNullOrEmpty(frontTemplate.BackgroundOriginalPicture) == false)
                            {
                                delFileList.Add(frontTemplate.BackgroundOriginalPicture);
                            }
                            if (string.IsNullOrEmpty(backTemplate.BackgroundPicture) == false)
                            {
                                delFileList.Add(backTemplate.BackgroundPicture);
                            }
                            if (string.IsNullOrEmpty(backTemplate.BackgroundOriginalPicture) == false)
                            {
                                delFileList.Add(backTemplate.BackgroundOriginalPicture);
                            }

                            // ポップアップ閉じる
                            DependencyService.Get<IDialogService>().ProgressDialogClose();

                            // For a front template change, only the front's ID is kept and the
                            // front items start empty, while the back keeps its template and
                            // items. The back choice mirrors this. The plain choice opens
                            // CardEditPage with both sides and CardEditMode.Card.
                            if (actionResult == button[1])
                            {
                                await PageManager.PushAsync<TemplateSelectPage>(
                                    new TemplateSelectPageViewModel((int)TemplateType.FrontEdit, new FrontTemplate() { ID = frontTemplate.ID }, backTemplate, new ObservableCollection<EditTemplateItem>(), backEditTemplateList, SelectedItem.Card.ID, delFileList));
                            }
                            else if (actionResult == button[2])
                            {
                                await PageManager.PushAsync<TemplateSelectPage>(
                                    new TemplateSelectPageViewModel((int)TemplateType.BackEdit, frontTemplate, new BackTemplate() { ID = backTemplate.ID }, frontEditTemplateList, new ObservableCollection<EditTemplateItem>(), SelectedItem.Card.ID, delFileList));
                            }
                            else
                            {
                                await PageManager.PushAsync<CardEditPage>(
                                    new CardEditPageViewModel(frontTemplate, backTemplate, frontEditTemplateList, backEditTemplateList, SelectedItem.Card.ID, CardEditMode.Card, delFileList));
                            }
                        }
                        else
                        {
                            // The cart-tab path rebuilds the set's card rows for
                            // CreateSetPageViewModel and opens it modally for this SetId.
                            CreateSetPageViewModel vm = new CreateSetPageViewModel(isModal: true, SelectedCartItem.SetId);
                            // 編集の時は元データを復元
                            vm.ItemsSource = new ObservableCollection<CreateSetPageViewModel.ListItem>();

                            foreach (CartListItem.CartItem loop in SelectedCartItem.SetMeishiItemSource)
                            {
                                // SelectedPickerData indexes vm.pickerItem directly with the
                                // card's stored Order. The layout of that list comes from
                                // CreateSetPageViewModel.
                                CreateSetPageViewModel.ListItem tmp = new CreateSetPageViewModel.ListItem()
                                {
                                    CardID = loop.CardID,
                                    FrontThumbnail = loop.FrontThumbnail,
                                    BackThumbnail = loop.BackThumbnail,
                                    Orientation = loop.Orientation,
                                    UpdateOrderCmd = vm.UpdateOrderCountCmd,
                                    DeleteItemsSourceCmd = vm.DeleteItemsSourceCmd,
                                    PickerItem = vm.pickerItem,
                                    SelectedPickerData = vm.pickerItem[loop.Order]
                                };

                                vm.ItemsSource.Add(tmp);
                            }
                            // Each row's setter counted only the rows added before it, so the total is taken again.
                            vm.UpdateOrderCountCmd.Execute(null);

                            // The list height is the sum of the row heights, capped at
                            // MaxListHeight. For example, three rows of 120 give 360, and with a
                            // MaxListHeight of 300 the list gets 300.
                            double tmpListHeight = 0;
                            foreach (CreateSetPageViewModel.ListItem i in vm.ItemsSource)
                            {
                                tmpListHeight += i.CellHeight;
                            }
                            if (tmpListHeight >= vm.MaxListHeight)
                            {
                                vm.ListHeight = vm.MaxListHeight;
                            }
                            else
                            {
                                vm.ListHeight = tmpListHeight;
                            }

                            // Replaces the set page's edit command so it opens SetSelectPage in
                            // mix mode for the same SetId, sharing the current rows through
                            // CreateSetPageList.
                            vm.EditCmd = new Command(() =>
                            {
                                ProcessManager.CanInvoke(() =>
                                {
                                    // セット内の名刺を追加する画面へ移動
                                    SetSelectPageViewModel setSelectPageViewModel = new SetSelectPageViewModel(_mixFlg: true, _isModal: false, _setId: vm.SetId)
                                    {
                                        CreateSetPageList = vm.ItemsSource
                                    };
                                    PageManager.PushAsync<SetSelectPage>(setSelectPageViewModel);
                                });
                            });

                            await PageManager.PushModalAsync<CreateSetPage>(vm);
                        }

                        ProcessManager.OnComplete();
                    });
                });
            }
        }

        #endregion

        #region Cart

        /// <summary>
        /// Switching to the cart is refused in template-creation mode. Otherwise the price is
        /// fetched synchronously, the picker lists are filled if empty, the tab is switched and the
        /// cart reloads in the background.
        /// </summary>
        public Command CartTabCmd
        {
            get
            {
                return new Command(() =>
                {
                    ProcessManager.CanInvoke(() =>
                    {
                        // テンプレート作成モードでは表示がおかしくなるので選択不可にする

                        if(App.CreateTemplateMode == true)
                        {
                            Application.Current.MainPage.DisplayAlert("", "テンプレート作成モードのため注文できません", "OK");
                            ProcessManager.OnComplete();
                            return;
                        }

                        // The price is set before GetCartData, so the Price of every new row reads
                        // the current value.
                        Constants.SetPrice = GetPrice();
                        SetPickerData();

                        SelectedTab = TabType.Cart;

                        GetCartData();

                        ProcessManager.OnComplete();
                    });
                });
            }
        }

        #endregion

        /// <summary>
        /// Opens the menu modally with PushType.None, so it carries no push request, unlike the one
        /// OnEntry opens for a Torvelia push.
        /// </summary>
        public Command NavCmd
        {
            get
            {
                return new Command(() =>
                {
                    ProcessManager.CanInvoke(() =>
                    {
                        // メニュー画面遷移
                        PageManager.PushModalAsync<MenuPage>(new MenuPageViewModel(PushNotificationManager.PushType.None));
                    });
                });
            }
        }

        #endregion

        #region ListViewProperty

        /// <summary>
        /// MyCardListViewタップイベントハンドラ
        /// </summary>
        public Command MyCardItemTappedCmd
        {
            // Acts only on ItemTappedEventArgs whose Item is a MyCardListItem; every other
            // argument is ignored. The selected row is identified by its LightPink frame rather
            // than by SelectedItem.
            get
            {
                return new Command<object>((obj) =>
                {
                    if (obj is ItemTappedEventArgs eventArgs)
                    {
                        if (eventArgs.Item is MyCardListItem model)
                        {
                            ProcessManager.CanInvoke(() =>
                            {
                                // 選択枠の色をTransparentに
                                MyCardListItem preSelect = MyCardItemsSource.Where(m => m.FrameBorderColor == ColorManager.LightPink).LastOrDefault();
                                if (preSelect != null)
                                {
                                    preSelect.FrameBorderColor = Color.Transparent;
                                }

                                // 前に選択していた項目を押下したらUI状態戻すように
                                if (preSelect == null || preSelect.Equals(model) == false)
                                {
                                    model.FrameBorderColor = ColorManager.LightPink;

                                    // ボトムメニュー表示
                                    BottomMenuVisible = true;

                                    SelectedItem = model;
                                }
                                else
                                {
                                    // 前に押したセルを再度押下したらハイライトを解除する
                                    SelectedItem = null;
                                    // ボトムメニュー非表示
                                    BottomMenuVisible = false;
                                }

                                ProcessManager.OnComplete();
                            });
                        }
                    }
                });
            }
        }

        /// <summary>
        /// CartListViewタップイベントハンドラ
        /// </summary>
        public Command CartListItemTappedCmd
        {
            get
            {
                // Follows the same toggle rules as MyCardItemTappedCmd, applied to cart rows and
                // SelectedCartItem.
                return new Command<object>((obj) =>
                {
                    if (obj is ItemTappedEventArgs eventArgs)
                    {
                        if (eventArgs.Item is CartListItem model)
                        {
                            ProcessManager.CanInvoke(() =>
                            {
                                // 選択枠の色をTransparentに
                                CartListItem preSelect = CartItemsSource.Where(m => m.FrameBorderColor == ColorManager.LightPink).LastOrDefault();
                                if (preSelect != null)
                                {
                                    preSelect.FrameBorderColor = Color.Transparent;
                                }

                                // 前に選択していた項目を押下したらUI状態戻すように
                                if (preSelect == null || preSelect.Equals(model) == false)
                                {
                                    model.FrameBorderColor = ColorManager.LightPink;

                                    // ボトムメニュー表示
                                    BottomMenuVisible = true;

                                    SelectedCartItem = model;
                                }
                                else
                                {
                                    // 前に押したセルを再度押下したらハイライトを解除する
                                    SelectedCartItem = null;
                                    // ボトムメニュー非表示
                                    BottomMenuVisible = false;
                                }

                                ProcessManager.OnComplete();
                            });
                        }
                    }
                });
            }
        }

        #endregion

        #region CartBottomMenuButton

        /// <summary>
        /// Adding is refused once the cart total reaches OrderMax. With OrderMax 10, a total of 10
        /// is refused and 9 is allowed. Otherwise SetSelectPage opens modally with arguments
        /// (false, true).
        /// </summary>
        public Command AddMeishiSetCmd
        {
            get
            {
                return new Command(() =>
                {
                    ProcessManager.CanInvoke(async () =>
                    {
                        // カート内セット数チェック
                        int total = GetSetCount();
                        if ( Constants.OrderMax <= total)
                        {
                            string MessageContet = "カートに追加できるセット数は" + System.Environment.NewLine + "合計" + Constants.OrderMax.ToString() + "セットまでです。";
                            await Application.Current.MainPage.DisplayAlert("これ以上追加できません", MessageContet, "OK");

                            ProcessManager.OnComplete();
                            return;
                        }
                        await PageManager.PushModalAsync<SetSelectPage>(new SetSelectPageViewModel(false, true));
                    });
                });
            }
        }

        /// <summary>
        /// Applies the same limit as AddMeishiSetCmd, but opens SetSelectPage with (true, true).
        /// </summary>
        public Command AddMixMeishiSetCmd
        {
            get
            {
                return new Command(() =>
                {
                    ProcessManager.CanInvoke(async () =>
                    {
                        // カート内セット数チェック
                        int total = GetSetCount();
                        if ( Constants.OrderMax <= total)
                        {
                            string MessageContet = "カートに追加できるセット数は" + System.Environment.NewLine + "合計" + Constants.OrderMax.ToString() + "セットまでです。";
                            await Application.Current.MainPage.DisplayAlert("これ以上追加できません", MessageContet, "OK");

                            ProcessManager.OnComplete();
                            return;
                        }
                        await PageManager.PushModalAsync<SetSelectPage>(new SetSelectPageViewModel(true, true));
                    });
                });
            }
        }

        /// <summary>
        /// Does nothing for an empty cart. The total may equal OrderMax, but anything above it is
        /// refused with an alert. Both checks run before ProcessManager.CanInvoke.
        /// </summary>
        public Command GoOrderBtnCmd
        {
            get
            {
                return new Command(() =>
                {
                    if (CartItemsSource == null || CartItemsSource.Count < 1)
                    {
                        return;
                    }

                    int totalSets = GetSetCount();
                    if ( Constants.OrderMax < totalSets)
                    {

                        string MessageContet = "合計" + Constants.OrderMax.ToString() + "セットを超えるご注文はできません。" + System.Environment.NewLine + "合計" + Constants.OrderMax.ToString() + "セットまでに調整をお願いします。";
                        Application.Current.MainPage.DisplayAlert("エラー", MessageContet, "OK");
                        return;
                    }
                    // カート内の商品をまとめて注文
                    ProcessManager.CanInvoke(() =>
                    {
                        // 注文画面へ遷移
                        PageManager.PushAsync<ImageDataSendPage>(new ImageDataSendPageViewModel());
                    });
                });
            }
        }

        #endregion

        #region Binding
        /// <summary>
        /// タブ状態
        /// </summary>
        TabType selectedTab;
        /// <summary>
        /// The setter raises change notifications for every property derived from the tab.
        /// Switching to Cart also hides the bottom menu, while switching to My Card leaves it as it
        /// was.
        /// </summary>
        public TabType SelectedTab
        {
            get
            {
                return selectedTab;
            }
            set
            {
                selectedTab = value;

                OnPropertyChanged("SelectedTab");
                OnPropertyChanged("MyCardViewVisible");
                OnPropertyChanged("MyCardTabIcon");
                OnPropertyChanged("CartTabIcon");
                OnPropertyChanged("DelIcon");
                OnPropertyChanged("EditIcon");
                OnPropertyChanged("CenterButtonIcon");

                if (selectedTab == TabType.Cart)
                {
                    BottomMenuVisible = false;
                }
            }
        }

        /// <summary>
        /// The trash button shows the card icon on the My Card tab and the set icon on the cart
        /// tab, and DelCmd branches on the same tab.
        /// </summary>
        public string DelIcon
        {
            get
            {
                if (SelectedTab == TabType.MyCard)
                {
                    return Constants.IconDel;
                }
                else
                {
                    return Constants.IconSetDel;
                }
            }
        }

        public string EditIcon
        {
            get
            {
                if (SelectedTab == TabType.MyCard)
                {
                    return Constants.IconEdit;
                }
                else
                {
                    return Constants.IconSetEdit;
                }
            }
        }

        /// <summary>
        /// The center button shows a copy icon for cards and a preview icon for sets, matching the
        /// two branches of CenterBtnCmd.
        /// </summary>
        public string CenterButtonIcon
        {
            get
            {
                if (SelectedTab == TabType.MyCard)
                {
                    return Constants.IconCopy;
                }
                else
                {
                    return Constants.IconPreview;
                }
            }
        }

        /// <summary>
        /// ListViewタップによる選択項目
        /// </summary>
        public MyCardListItem SelectedItem
        {
            get
            {
                return selectedItem;
            }
            set
            {
                selectedItem = value;
                OnPropertyChanged("SelectedItem");
            }
        }

        public string MyCardTabIcon
        {
            get
            {
                if (SelectedTab == TabType.MyCard)
                {
                    return "icon_my_card_on.png";
                }
                else
                {
                    return "icon_my_card_off.png";
                }
            }
        }

        public string CartTabIcon
        {
            get
            {
                if (SelectedTab == TabType.Cart)
                {
                    return "icon_cart_on.png";
                }
                else
                {
                    return "icon_cart_off.png";
                }
            }
        }

        /// <summary>
        /// False for a null or empty list. It refreshes only when MyCardItemsSource is replaced.
        /// </summary>
        public bool CardListVisible
        {
            get
            {
                if (MyCardItemsSource == null || MyCardItemsSource.Count < 1)
                {
                    return false;
                }
                else return true;
            }
        }

        public bool MyCardViewVisible
        {
            get
            {
                if (SelectedTab == TabType.MyCard)
                {
                    return true;
                }
                return false;
            }
        }

        public ObservableCollection<MyCardListItem> MyCardItemsSource
        {
            get
            {
                return myCardItemsSource;
            }
            set
            {
                myCardItemsSource = value;
                OnPropertyChanged("MyCardItemsSource");
                OnPropertyChanged("CardListVisible");
            }
        }

        public double SafeAreaBottom
        {
            get
            {
                return safeAreaBottom;
            }
            set
            {
                safeAreaBottom = value;
                OnPropertyChanged("SafeAreaBottom");
            }
        }

        public bool BottomMenuVisible
        {
            get
            {
                return bottomMenuVisible;
            }
            set
            {
                bottomMenuVisible = value;
                OnPropertyChanged("BottomMenuVisible");
            }
        }

        /// <summary>
        /// GoOrderBtnColor and CartItemsVisible refresh only when the collection is replaced, as
        /// GetCartData does. They do not refresh when rows are added or removed in place.
        /// </summary>
        public ObservableCollection<CartListItem> CartItemsSource
        {
            get
            {
                return cartItemsSource;
            }
            set
            {
                cartItemsSource = value;
                OnPropertyChanged("CartItemsSource");
                OnPropertyChanged("GoOrderBtnColor");
                OnPropertyChanged("CartItemsVisible");
            }
        }

        public CartListItem SelectedCartItem
        {
            get
            {
                return selectedCartItem;
            }
            set
            {
                selectedCartItem = value;
                OnPropertyChanged("SelectedCartItem");
            }
        }

        /// <summary>
        /// The order button shows DoNotOrderBtnColor while the cart is empty or not yet loaded, and
        /// LightPink otherwise.
        /// </summary>
        public Color GoOrderBtnColor
        {
            get
            {
                if (CartItemsSource == null || CartItemsSource.Count < 1)
                {
                    return ColorManager.DoNotOrderBtnColor;
                }
                else
                {
                    return ColorManager.LightPink;
                }
            }
        }

        public bool CartItemsVisible
        {
            get
            {
                if (CartItemsSource == null || CartItemsSource.Count < 1)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Starts as an empty placeholder and is replaced once by the background request in
        /// SetPickerData. GetCartData polls its Count to decide when the list is ready.
        /// </summary>
        public List<PickerData> PickerItem
        {
            get
            {
                return pickerItem;
            }
            set
            {
                pickerItem = value;
                OnPropertyChanged("PickerItem");
            }
        }

        public List<PickerData> SizePickerItem
        {
            get
            {
                return sizePickerItem;
            }
            set
            {
                sizePickerItem = value;
                OnPropertyChanged("SizePickerItem");
            }
        }

        public List<PickerData> LusterPickerItem
        {
            get
            {
                return lusterPickerItem;
            }
            set
            {
                lusterPickerItem = value;
                OnPropertyChanged("LusterPickerItem");
            }
        }

        /// <summary>
        /// Written only by UpdateTotalPriceCmd as the sum of each row's Order × SetPrice.
        /// </summary>
        public int TotalPrice
        {
            get
            {
                return totalPrice;
            }
            set
            {
                totalPrice = value;
                OnPropertyChanged("TotalPrice");
            }
        }

        public int TotalSet
        {
            get
            {
                return totalSet;
            }
            set
            {
                totalSet = value;
                OnPropertyChanged("TotalSet");
            }
        }
        #endregion
    }
}
