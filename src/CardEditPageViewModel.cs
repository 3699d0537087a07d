/*
 * Runs the card editor. It holds both sides' templates and item lists and shows one side at a time
 * through properties that all read isFront. It opens modal text and background editors, and their
 * completion commands write results back into the shown side. Saving runs SaveCard off the UI
 * thread, which writes the Card row and then, for each side, the background copies, a SkiaSharp
 * thumbnail, the CardBase row and renumbered item rows, copying item images out of temporary
 * folders under new GUID names. The pre-edit files in deleteFileList and the temporary folders are
 * deleted only after a successful save; a failed save keeps them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SkiaSharp;
using Xamarin.Forms;

namespace MinnanoMeishi
{
    /// <summary>
    /// 名刺編集。表裏を切り替えて MeishiView に表示し、保存で名刺・表裏・アイテムの行と画像、
    /// 表裏のサムネイルを作ってトップへ戻る。戻るは保存せず一時ファイルを消す（テンプレートの選び直しへ戻るときは残す）
    /// </summary>
    public class CardEditPageViewModel : ViewModelBase
    {
        /// <summary>
        /// サムネイルの解像度（px/mm）
        /// </summary>
        const float ThumbnailPxPerMm = 10f;

        /// <summary>
        /// One HttpClient is shared by every thumbnail draw whose image source is a URL.
        /// </summary>
        static readonly HttpClient httpClient = new HttpClient();

        FrontTemplate frontTemplate;
        BackTemplate backTemplate;
        ObservableCollection<EditTemplateItem> frontItems;
        ObservableCollection<EditTemplateItem> backItems;
        /// <summary>
        /// 0 means a new card; any other value is the ID of the Card row being edited (see
        /// SaveCard).
        /// </summary>
        int editCardId;
        CardEditMode mode;
        /// <summary>
        /// Files of the card as it was before editing; SaveCmd deletes them only after SaveCard
        /// succeeds.
        /// </summary>
        List<string> deleteFileList;

        /// <summary>
        /// Every side-dependent property reads this flag, and only SideChangeCmd flips it.
        /// </summary>
        bool isFront = true;
        /// <summary>
        /// Keeps the design-line alert to one showing per view model, even when OnEntry runs again
        /// after a modal page closes.
        /// </summary>
        bool isAlertDisplayed;
        /// <summary>
        /// Screen units per millimetre, used for all items of both sides and for the design-line
        /// margins.
        /// </summary>
        double displayScale;

        public CardEditPageViewModel(FrontTemplate _frontTemplate, BackTemplate _backTemplate, ObservableCollection<EditTemplateItem> _frontItems, ObservableCollection<EditTemplateItem> _backItems, int _editCardId, CardEditMode _mode, List<string> _deleteFileList)
        {
            frontTemplate = _frontTemplate;
            backTemplate = _backTemplate;
            frontItems = _frontItems;
            backItems = _backItems;
            editCardId = _editCardId;
            mode = _mode;
            deleteFileList = _deleteFileList;

            // 長辺をテンプレート選択の表示と同じ 311 × WidthScale にする（mm → 画面）
            displayScale = 311d * DisplaySizeManager.WidthScale / MeishiSizeManager.MeishiLongSideBaseSize;
            // Both sides get the scale now, so the hidden side's items already draw at the right
            // size when the side is switched.
            foreach (EditTemplateItem item in frontItems.Concat(backItems))
            {
                item.DisplayScale = displayScale;
            }
            // デザイン線は仕上がり線から 3.5 mm 内側（サーバーの印刷可能範囲と同じ）
            MeishiSizeManager.BetweenCutAndDesignLineHorizontalMargin = MeishiSizeManager.BetweenCutAndDesignLineBaseMargin / 2 * displayScale;
            MeishiSizeManager.BetweenCutAndDesignLineVerticalMargin = MeishiSizeManager.BetweenCutAndDesignLineBaseMargin / 2 * displayScale;

            // Runs without await: the constructor returns at once and the stamp list arrives
            // later.
            GetCanProtrudeStamps();
        }

        public override void OnEntry()
        {
            base.OnEntry();
            // デザイン線の説明は「今後表示しない」にするまで、開くたびに一度出す
            if (!DeviceInfoManager.Instance.DesignLineAlertChecked && !isAlertDisplayed)
            {
                isAlertDisplayed = true;
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var view = new DesignLineAlertView();
                    var service = DependencyService.Get<IModalViewService>();
                    await service.Show(view);
                    // If the box is ticked before OK, the choice is stored so later openings skip
                    // the alert; OK closes the modal either way.
                    view.ButtonOK.Clicked += async (_sender, _arg) =>
                    {
                        if (view.IsChecked)
                        {
                            DeviceInfoManager.Instance.DesignLineAlertChecked = true;
                        }
                        await service.Done();
                    };
                });
            }
        }

        /// <summary>
        /// デザイン線をはみ出せるスタンプ
        /// </summary>
        async void GetCanProtrudeStamps()
        {
            string result = await APIManager.Post(APIManager.GetNorvivelAPI(APIManager.NorvivelAPIName.CanProtrudeStamps), new ReqUdid());
            RespCanProtrudeStamps resp = JsonConvert.DeserializeObject<RespCanProtrudeStamps>(result);
            // On any other status the list already in Constants stays in place.
            if (resp.Status == APIManager.APIStatus.Succeeded)
            {
                Constants.CanProtrudeStampIds = resp.Data.StampIdList;
            }
        }

        TemplateBase CurrentTemplate => isFront ? (TemplateBase)frontTemplate : backTemplate;

        /// <summary>
        /// 表示中の面のアイテム。MeishiView が移動・拡縮のあと新しいコレクションを書き戻す
        /// </summary>
        public ObservableCollection<EditTemplateItem> ItemsSource
        {
            // The setter writes to whichever side is shown, so the collection MeishiView hands
            // back replaces only that side's list.
            get { return isFront ? frontItems : backItems; }
            set
            {
                if (isFront)
                {
                    frontItems = value;
                }
                else
                {
                    backItems = value;
                }
                OnPropertyChanged(nameof(ItemsSource));
            }
        }

        public string DesignImgSource => CurrentTemplate.BaseDesignImage ?? "";

        public string FrameImgSource => CurrentTemplate.FrameDesignImage ?? "";

        /// <summary>
        /// 背景写真のある面は一時背景画像（情報入力・編集開始時に作られる）
        /// </summary>
        public string BgImgSource => BgImgPath(isFront);

        /// <summary>
        /// Returns empty when the side's template has no original background picture. Otherwise it
        /// returns that side's fixed temporary image, which SaveCardBase copies from.
        /// </summary>
        string BgImgPath(bool front)
        {
            TemplateBase template = front ? (TemplateBase)frontTemplate : backTemplate;
            if (string.IsNullOrEmpty(template.BackgroundOriginalPicture))
            {
                return "";
            }
            return front ? Constants.FrontBgImgPath : Constants.BackBgImgPath;
        }

        bool IsHorizontal => CurrentTemplate.CardDirection == (int)AppConst.DirectionCard.Horizontal;

        /// <summary>
        /// Horizontal cards put the long side across and vertical ones the short side, both scaled
        /// from mm to screen units.
        /// </summary>
        public double MeishiWidth => (IsHorizontal ? MeishiSizeManager.MeishiLongSideBaseSize : MeishiSizeManager.MeishiShortSideBaseSize) * displayScale;

        public double MeishiHeight => (IsHorizontal ? MeishiSizeManager.MeishiShortSideBaseSize : MeishiSizeManager.MeishiLongSideBaseSize) * displayScale;

        /// <summary>
        /// カタログのデザインは仕上がりサイズ（塗り足しなし）なので、仕上がり線は名刺の端
        /// </summary>
        public Thickness CutLineSizeImageMargin { get; } = new Thickness(0);

        public Thickness DesignLineMargin => new Thickness(MeishiSizeManager.BetweenCutAndDesignLineHorizontalMargin, MeishiSizeManager.BetweenCutAndDesignLineVerticalMargin);

        public string SideTitle => isFront ? "おもて" : "うら";

        public string SideChangeText => isFront ? "うらを編集" : "おもてを編集";

        /// <summary>
        /// おもて・うらの切り替え
        /// </summary>
        public Command SideChangeCmd
        {
            get
            {
                return new Command(() =>
                {
                    ProcessManager.CanInvoke(() =>
                    {
                        isFront = !isFront;
                        // Every property in this list reads isFront, so each one is announced
                        // again after the flip for the bindings to show the other side.
                        foreach (string name in new[] { nameof(ItemsSource), nameof(DesignImgSource), nameof(FrameImgSource), nameof(BgImgSource), nameof(MeishiWidth), nameof(MeishiHeight), nameof(SideTitle), nameof(SideChangeText) })
                        {
                            OnPropertyChanged(name);
                        }
                        ProcessManager.OnComplete();
                    });
                });
            }
        }

        EditTemplateItem selectedItem;

        /// <summary>
        /// MeishiView で選択中のアイテム
        /// </summary>
        public EditTemplateItem SelectedItem
        {
            get { return selectedItem; }
            set
            {
                selectedItem = value;
                OnPropertyChanged(nameof(SelectedItem));
                // ItemAngle is announced too, so the slider moves to the newly selected item's
                // angle.
                OnPropertyChanged(nameof(ItemAngle));
            }
        }

        /// <summary>
        /// MeishiView が選択のたびに渡す回転コマンド（引数は表示の回転 = 360 - Angle）
        /// </summary>
        public Command SelectedItemAngleChangeCommand { get; set; }

        /// <summary>
        /// 回転スライダー：選択中アイテムの角度
        /// </summary>
        public double ItemAngle
        {
            // Returns 0 when nothing is selected.
            get { return selectedItem?.Angle ?? 0; }
            // The slider gives the item's angle and the command takes the displayed rotation, so
            // 30 on the slider is sent as 330. If MeishiView has not set the command yet, nothing
            // happens.
            set { SelectedItemAngleChangeCommand?.Execute(360 - value); }
        }

        bool isCheckedUseBleedLine;

        /// <summary>
        /// アイテムを塗り足し線まで置けるようにする（オフはデザイン線まで）
        /// </summary>
        public bool IsCheckedUseBleedLine
        {
            get { return isCheckedUseBleedLine; }
            set
            {
                isCheckedUseBleedLine = value;
                OnPropertyChanged(nameof(IsCheckedUseBleedLine));
            }
        }

        /// <summary>
        /// 選択中のテキストを編集、テキスト以外の選択・未選択は新しいテキスト。
        /// 完了で最終の文字画像を一時フォルダに取り、面のアイテムに書き戻す
        /// </summary>
        public Command TextEditCmd
        {
            get
            {
                return new Command(() =>
                {
                    ProcessManager.CanInvoke(async () =>
                    {
                        // Only a text item (Type 1) is edited; any other selection, or no
                        // selection, opens the editor for a new text.
                        EditTemplateItem item = selectedItem?.Type == 1 ? selectedItem : null;
                        var vm = new TextEditPageViewModel(item, mode, CurrentTemplate.CardDirection);
                        vm.CompCmd = new Command(() =>
                        {
                            ProcessManager.CanInvoke(async () =>
                            {
                                // Empty text stops here, and the text editor stays open.
                                if (vm.CheckEmptyText())
                                {
                                    await Application.Current.MainPage.DisplayAlert("", "テキストを入力してください", "閉じる");
                                    ProcessManager.OnComplete();
                                    return;
                                }
                                await vm.GetTextDataClickCompBtn();
                                // Each completion gets a new GUID file name, so the text images of
                                // other items are not overwritten.
                                string path = ContentsManager.GetContentsPath(AppDataFolders.tempTextImage) + "/" + Guid.NewGuid().ToString() + ".png";
                                // An empty image URL and a failed download both end here, and the
                                // item is left unchanged.
                                if (string.IsNullOrEmpty(vm.TextImageSource) || !await HttpManager.DownloadWebImageFile(vm.TextImageSource, path))
                                {
                                    await Application.Current.MainPage.DisplayAlert("エラー", "テキストの取得に失敗しました", "閉じる");
                                    ProcessManager.OnComplete();
                                    return;
                                }

                                // 新しいテキストはデザイン線の内側の左上に置く
                                EditTemplateItem target = item ?? new EditTemplateItem
                                {
                                    Type = 1,
                                    X = MeishiSizeManager.BetweenCutAndDesignLineBaseMargin / 2,
                                    Y = MeishiSizeManager.BetweenCutAndDesignLineBaseMargin / 2,
                                    DisplayScale = displayScale,
                                };
                                // An existing text item is changed in place, so it keeps its
                                // position and rotation.
                                target.Text = vm.Text;
                                // Last throws when one of these lists has no selected entry. For
                                // edge colour and attribute, LastOrDefault keeps the item's
                                // earlier value when nothing is selected.
                                target.FontId = vm.FontItemsSource.Last(w => w.IsSelected).ID;
                                target.FontSize = vm.FontSizeValue;
                                target.TextColorID = vm.TextColorItemsSource.Last(w => w.IsSelected).ID;
                                target.TextDecorationType = vm.TextEdgeItemsSource.Last(w => w.IsSelected).ID;
                                target.TextEdgeColorID = vm.TextEdgeColorItemsSource.LastOrDefault(w => w.IsSelected)?.ID ?? target.TextEdgeColorID;
                                target.TextPositionID = vm.TextOrientationItemsSource.Last(w => w.IsSelected).ID;
                                target.TextRowType = vm.TextLineItemsSource.Last(w => w.IsSelected).ID;
                                target.TextAttribute = vm.TextAttributeItemsSource.LastOrDefault(w => w.IsSelected)?.ID ?? target.TextAttribute;
                                // Turns the text image's pixel size back into the units of X and
                                // Y; for example, a 300 px wide image at textDisplayScale 5 gives
                                // Width 60.
                                target.Width = vm.TextImageWidth / vm.textDisplayScale;
                                target.Height = vm.TextImageHeight / vm.textDisplayScale;
                                target.Image = path;
                                // Shows the caution mark when the text editor reports the text as
                                // out of range.
                                target.CautionVisible = !vm.InRange;

                                // 新しいコレクションにして MeishiView に描き直させる
                                var items = new ObservableCollection<EditTemplateItem>(ItemsSource);
                                // A new text is appended last, so it is drawn on top and gets the
                                // highest Priority when saved.
                                if (item == null)
                                {
                                    items.Add(target);
                                }
                                ItemsSource = items;
                                await PageManager.PopModalAsync(true, true);
                            });
                        });
                        await PageManager.PushModalAsync<TextEditPage>(vm);
                    });
                });
            }
        }

        /// <summary>
        /// 表示中の面の背景写真を選んで位置・拡大を決める。完了で一時背景画像を作り直す
        /// </summary>
        public Command BgImgCmd
        {
            get
            {
                return new Command(() =>
                {
                    ProcessManager.CanInvoke(async () =>
                    {
                        // Exactly one of front and back is non-null, which tells the trim page and
                        // SaveTempBgImage which side to change.
                        FrontTemplate front = isFront ? frontTemplate : null;
                        BackTemplate back = isFront ? null : backTemplate;
                        var vm = new BgImgTrimPageViewModel(front, back, ItemsSource, MeishiWidth, MeishiHeight, CutLineSizeImageMargin) { SelectPictureFlg = true };
                        vm.CompCommand = new Command(() =>
                        {
                            ProcessManager.CanInvoke(async () =>
                            {
                                if (!string.IsNullOrEmpty(CurrentTemplate.BackgroundOriginalPicture)
                                    && MultipleFileCommonProcess.SaveTempBgImage(front, back, MeishiWidth, MeishiHeight, 1))
                                {
                                    await Application.Current.MainPage.DisplayAlert("エラー", "画像の読み込みに失敗しました", "閉じる");
                                    ProcessManager.OnComplete();
                                    return;
                                }
                                // Announced so the binding shows the side's current background,
                                // which may have gone from none to a picture.
                                OnPropertyChanged(nameof(BgImgSource));
                                await PageManager.PopModalAsync(true, true);
                            });
                        });
                        await PageManager.PushModalAsync<BgImgTrimPage>(vm);
                    });
                });
            }
        }

        /// <summary>
        /// 保存せずに戻る
        /// </summary>
        public Command NavCmd
        {
            get
            {
                return new Command(() =>
                {
                    ProcessManager.CanInvoke(() =>
                    {
                        // テンプレートの選び直しへ戻るときは、選び直したあとの編集も残した面の一時ファイルを使う
                        IReadOnlyList<Page> stack = PageManager.currentNavigation.NavigationStack;
                        // Looks at the page below this one, so the stack must hold at least two
                        // pages here.
                        if (!(stack[stack.Count - 2] is TemplateSelectPage))
                        {
                            DeleteTempFiles();
                        }
                        // Returns without saving, and the card's saved rows and files stay as they
                        // were.
                        PageManager.PopAsync();
                    });
                });
            }
        }

        /// <summary>
        /// 保存してトップへ戻る。トップは表示のたびに一覧を読み直す
        /// </summary>
        public Command SaveCmd
        {
            get
            {
                return new Command(() =>
                {
                    ProcessManager.CanInvoke(async () =>
                    {
                        DependencyService.Get<IDialogService>().ProgressDialogShow("保存中");
                        // SaveCard copies files, draws images and writes to the database, so it
                        // runs on a pool thread while the progress dialog is shown.
                        bool success = await Task.Run(SaveCard);
                        DependencyService.Get<IDialogService>().ProgressDialogClose();
                        // On failure, deleteFileList and the temporary files are kept, so saving
                        // can be tried again.
                        if (!success)
                        {
                            await Application.Current.MainPage.DisplayAlert("エラー", "名刺の保存に失敗しました", "閉じる");
                            ProcessManager.OnComplete();
                            return;
                        }

                        // 編集前の画像・サムネイル
                        foreach (string path in deleteFileList)
                        {
                            FileManager.FileDelete(path);
                        }
                        DeleteTempFiles();

                        // Popping to the root skips every page between the top page and this one.
                        await PageManager.currentNavigation.PopToRootAsync();
                        ProcessManager.OnComplete();
                    });
                });
            }
        }

        /// <summary>
        /// 新しい名刺は名前を入力の氏名にして追加し、編集中の名刺は表裏の行を更新する
        /// </summary>
        async Task<bool> SaveCard()
        {
            CardManager cardManager = new CardManager();
            CardBaseManager cardBaseManager = new CardBaseManager();
            EditTemplateItemManager editTemplateItemManager = new EditTemplateItemManager();

            int cardId = editCardId;
            // A new card takes the Name field from the cached input JSON, or 名刺 when there is no
            // JSON or the name is empty.
            if (cardId == 0)
            {
                string json = DeviceInfoManager.Instance.CacheInputDataJson;
                string name = string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<CacheInputData>(json).Name;
                cardManager.SaveItem(new Card { Name = string.IsNullOrEmpty(name) ? "名刺" : name });
                // The database assigns the Card ID on insert, and it is read back here.
                cardId = cardManager.GetLastId();
            }
            else
            {
                // An edited card's row is read and saved again unchanged.
                cardManager.SaveItem(cardManager.GetItemCardId(cardId));
            }

            // The back side is saved only if the front side succeeded.
            if (!await SaveCardBase(cardBaseManager, editTemplateItemManager, cardId, frontTemplate, frontItems, 1)
                || !await SaveCardBase(cardBaseManager, editTemplateItemManager, cardId, backTemplate, backItems, 2))
            {
                // Only a new card's rows are removed on failure; an edited card keeps any rows
                // written before the failure.
                if (editCardId == 0)
                {
                    MultipleFileCommonProcess.ResetCardSqliteData(cardManager, cardBaseManager, cardId);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// 片面（type 1 おもて / 2 うら）：背景写真、サムネイル、CardBase 行、アイテム行。
        /// アイテムの画像は一時フォルダから保存フォルダへ新しい名前で移す
        /// </summary>
        async Task<bool> SaveCardBase(CardBaseManager cardBaseManager, EditTemplateItemManager editTemplateItemManager, int cardId, TemplateBase template, ObservableCollection<EditTemplateItem> items, int type)
        {
            bool front = type == 1;
            // With ID 0 the row is new and its ID is read back with GetLastId; a non-zero ID is
            // used as the row's ID as it stands.
            CardBase cardBase = new CardBase
            {
                // 編集ではテンプレートの ID が CardBase の ID
                ID = editCardId == 0 ? 0 : template.ID,
                CardID = cardId,
                Type = type,
                CardDirection = template.CardDirection,
                TemplateID = template.TemplateId,
                ThumbnailImageName = Guid.NewGuid().ToString() + ".png",
                BackgroundPictureOrgImgX = template.BackgroundOriginalPictureX,
                BackgroundPictureOrgImgY = template.BackgroundOriginalPictureY,
                BackgroundPictureOrgImgScale = template.BackgroundOriginalPictureScale,
            };

            string bgImgPath = BgImgPath(front);
            // Only a side with a background picture gets these file names; otherwise both stay
            // null and the path properties return empty.
            if (!string.IsNullOrEmpty(bgImgPath))
            {
                cardBase.BackgroundPictureName = Guid.NewGuid().ToString() + ".png";
                cardBase.BackgroundPictureOrgImgName = Guid.NewGuid().ToString() + ".png";
                // Both the trimmed background and its untrimmed original are kept, together with
                // the original's X, Y and scale.
                if (!FileManager.FileCopy(bgImgPath, cardBase.BackgroundPicturePath)
                    || !FileManager.FileCopy(front ? Constants.FrontBgOrgImgPath : Constants.BackBgOrgImgPath, cardBase.BackgroundPictureOrgImgPath))
                {
                    return false;
                }
            }

            // The thumbnail is drawn from the temporary background before any row is written, so a
            // drawing failure leaves no CardBase row for this side.
            if (!await SaveThumbnail(template, items, bgImgPath, cardBase.ThumbnailImagePath))
            {
                return false;
            }

            cardBaseManager.SaveItem(cardBase);
            int cardBaseId = cardBase.ID != 0 ? cardBase.ID : cardBaseManager.GetLastId();

            // 編集前のアイテム行は作り直す
            editTemplateItemManager.DeleteItemsCardBaseId(cardBaseId);

            // Priority counts up from 1 in list order and skips no numbers for background-picture
            // items; the thumbnail draws in the same order.
            int priority = 1;
            foreach (EditTemplateItem item in items)
            {
                // The background-picture area is stored in CardBase fields, not as an item row.
                if (item.Type == ItemType.Picture)
                {
                    continue;
                }

                // Text, QR and image-material items each have a temporary image, which is copied
                // to its permanent folder under a new name; other types are saved without a copy.
                if (item.Type == 1 || item.Type == 2 || item.Type == 5)
                {
                    AppDataFolders folder = item.Type == 1 ? AppDataFolders.TextImage : item.Type == 2 ? AppDataFolders.QrCodeImage : AppDataFolders.ImageMaterial;
                    string imageName = Guid.NewGuid().ToString() + ".png";
                    if (!FileManager.FileCopy(item.Image, ContentsManager.GetContentsPath(folder) + "/" + imageName))
                    {
                        return false;
                    }
                    item.ImageName = imageName;

                    // Image material also has an untrimmed original, which is copied the same way.
                    if (item.Type == 5)
                    {
                        string orgImageName = Guid.NewGuid().ToString() + ".png";
                        if (!FileManager.FileCopy(ContentsManager.GetContentsPath(AppDataFolders.tempImageMaterialOrgImg) + "/" + item.ImageMaterialOrgImgName,
                            ContentsManager.GetContentsPath(AppDataFolders.ImageMaterialOrgImg) + "/" + orgImageName))
                        {
                            return false;
                        }
                        item.ImageMaterialOrgImgName = orgImageName;
                    }
                }

                // Reset to 0 so each item is inserted as a new row once the old rows are gone.
                item.ID = 0;
                item.CardBaseID = cardBaseId;
                // Kind repeats the side: 1 for front, 2 for back.
                item.Kind = type;
                item.Priority = priority++;
                editTemplateItemManager.SaveItem(item);
            }
            return true;
        }

        /// <summary>
        /// サムネイル：デザイン、背景写真、枠、アイテム（リスト順、回転つき）を名刺の大きさで描いて PNG に
        /// </summary>
        static async Task<bool> SaveThumbnail(TemplateBase template, IEnumerable<EditTemplateItem> items, string bgImgPath, string path)
        {
            // The thumbnail is the card size in mm times 10 px/mm; for example, an item at X 5
            // with Width 10 covers 50 to 150 px.
            bool horizontal = template.CardDirection == (int)AppConst.DirectionCard.Horizontal;
            float width = (float)(horizontal ? MeishiSizeManager.MeishiLongSideBaseSize : MeishiSizeManager.MeishiShortSideBaseSize) * ThumbnailPxPerMm;
            float height = (float)(horizontal ? MeishiSizeManager.MeishiShortSideBaseSize : MeishiSizeManager.MeishiLongSideBaseSize) * ThumbnailPxPerMm;
            SKRect card = new SKRect(0, 0, width, height);

            using (var bitmap = new SKBitmap((int)width, (int)height))
            using (var canvas = new SKCanvas(bitmap))
            {
                // Layers go from bottom to top: white, base design, background picture, frame,
                // then the items, so the items sit above the frame.
                canvas.Clear(SKColors.White);
                if (!await DrawImage(canvas, template.BaseDesignImage, card, 0)
                    || !await DrawImage(canvas, bgImgPath, card, 0)
                    || !await DrawImage(canvas, template.FrameDesignImage, card, 0))
                {
                    return false;
                }
                // Items are drawn in list order, so later items cover earlier ones.
                foreach (EditTemplateItem item in items.Where(w => w.Type != ItemType.Picture))
                {
                    SKRect rect = SKRect.Create((float)item.X * ThumbnailPxPerMm, (float)item.Y * ThumbnailPxPerMm, (float)item.Width * ThumbnailPxPerMm, (float)item.Height * ThumbnailPxPerMm);
                    if (!await DrawImage(canvas, item.Image, rect, item.Rotation))
                    {
                        return false;
                    }
                }

                using (var image = SKImage.FromBitmap(bitmap))
                using (var data = image.Encode(SKEncodedImageFormat.Png, 100))
                {
                    // Writes the PNG bytes to the thumbnail path and returns the result of that
                    // write.
                    return FileManager.SaveFile(path, data.ToArray());
                }
            }
        }

        /// <summary>
        /// 画像（ファイルまたは URL）を rect に引き伸ばして中心で回転して描く。画像がなければ何もしない
        /// </summary>
        static async Task<bool> DrawImage(SKCanvas canvas, string source, SKRect rect, double rotation)
        {
            if (string.IsNullOrEmpty(source))
            {
                return true;
            }

            byte[] data;
            // Template images may be URLs; any other source is read as a local file.
            if (source.StartsWith("http", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    data = await httpClient.GetByteArrayAsync(source);
                }
                catch (Exception ex)
                {
                    // A failed download is logged and fails the thumbnail, so the save stops.
                    LogManager.WriteMsg(ex);
                    return false;
                }
            }
            else
            {
                data = FileManager.ReadBytes(source);
            }

            // Data that cannot be read or decoded gives a null bitmap and a false result.
            using (var bitmap = data == null ? null : SKBitmap.Decode(data))
            using (var paint = new SKPaint { FilterQuality = SKFilterQuality.High, IsAntialias = true })
            {
                if (bitmap == null)
                {
                    return false;
                }
                // Save and Restore stop this rotation from carrying over to the next image.
                canvas.Save();
                canvas.RotateDegrees((float)rotation, rect.MidX, rect.MidY);
                // The image is stretched to fill rect, without keeping its aspect ratio.
                canvas.DrawBitmap(bitmap, rect, paint);
                canvas.Restore();
            }
            return true;
        }

        /// <summary>
        /// 編集用にアイテム画像と背景を置いた一時フォルダを空にする
        /// </summary>
        static void DeleteTempFiles()
        {
            // Clears the editing folders for item images, then the temporary backgrounds of both
            // sides.
            foreach (AppDataFolders folder in new[] { AppDataFolders.tempTextImage, AppDataFolders.tempQrCodeImage, AppDataFolders.tempImageMaterial, AppDataFolders.tempImageMaterialOrgImg })
            {
                FileManager.DeleteFiles(ContentsManager.GetContentsPath(folder));
            }
            ContentsManager.ClearTempBgImgFoldrData();
        }
    }
}
