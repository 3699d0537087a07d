/*
 * Draws a card face made of a background picture that the user can pan and pinch, with a layer of
 * item views built from ItemsSource on top of it. All changes to the bindable properties go
 * through one PropertyChanged handler, which rebuilds the item layer, reloads the picture from the
 * stored template data, or opens the photo picker. The front template wins over the back one
 * everywhere, and when a gesture ends, or a new photo is picked, the picture's translation and
 * scale are written into that template and it is reassigned to its property. Each pan and pinch
 * step is checked by CheckBgImagePosition against the bleed-extended area of the Picture item, so
 * the picture keeps covering that area except in template creation mode.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using SkiaSharp;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MinnanoMeishi
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StaticMeishiView : ContentView
    {
        /// <summary>
        /// List of items shown as views in TemplateItemDrawView; each change rebuilds that layer
        /// from scratch in ItemsSourceUpdate.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(propertyName: "ItemsSource", returnType: typeof(IEnumerable<EditTemplateItem>), declaringType: typeof(StaticMeishiView), defaultValue: null);

        public static readonly BindableProperty FrontTemplateDataProperty =
            BindableProperty.Create(nameof(FrontTemplateData), typeof(FrontTemplate), typeof(StaticMeishiView), defaultValue: null);
        public static readonly BindableProperty BackTemplateDataProperty =
            BindableProperty.Create(nameof(BackTemplateData), typeof(BackTemplate), typeof(StaticMeishiView), defaultValue: null);

        /// <summary>
        /// When false, no item view shows its dotted frame; toggling it rebuilds the item layer.
        /// </summary>
        public static readonly BindableProperty FrameVisibleProperty =
            BindableProperty.Create(nameof(FrameVisible), typeof(bool), typeof(StaticMeishiView), defaultValue: true, defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Acts as a trigger: only a change to true opens the photo picker, and nothing here sets
        /// it back to false.
        /// </summary>
        public static readonly BindableProperty SelectPictureExecutedProperty = BindableProperty.Create(nameof(SelectPictureExecuted), typeof(bool), typeof(StaticMeishiView), false, BindingMode.TwoWay);

        /// <summary>
        /// Shared by every instance: true puts BgPicture's anchor at its top-left corner, so
        /// scaling never moves that corner; false anchors at the centre and the edge positions must
        /// be recomputed through ExMath.GetNewGridChart.
        /// </summary>
        public static bool Anchor0Flg = true;

        public IEnumerable<EditTemplateItem> ItemsSource
        {
            get { return (IEnumerable<EditTemplateItem>)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public FrontTemplate FrontTemplateData
        {
            get { return (FrontTemplate)GetValue(FrontTemplateDataProperty); }
            set { SetValue(FrontTemplateDataProperty, value); }
        }
        public BackTemplate BackTemplateData
        {
            get { return (BackTemplate)GetValue(BackTemplateDataProperty); }
            set { SetValue(BackTemplateDataProperty, value); }
        }

        public bool FrameVisible
        {
            get { return (bool)GetValue(FrameVisibleProperty); }
            set { SetValue(FrameVisibleProperty, value); }
        }

        public bool SelectPictureExecuted
        {
            get { return (bool)GetValue(SelectPictureExecutedProperty); }
            set { SetValue(SelectPictureExecutedProperty, value); }
        }

        /// <summary>
        /// Cached copies of the bindable values, refreshed in the PropertyChanged handler; every
        /// method reads these rather than calling GetValue.
        /// </summary>
        FrontTemplate frontTemplateData;
        BackTemplate backTemplateData;
        bool frameVisible;
        /// <summary>
        /// Aspect-fill rectangle of the current picture inside Board, set by SetBgPictureParam and
        /// initBgPictureParam; its Left and Top are added to pan positions before the coverage
        /// check.
        /// </summary>
        Rectangle picRect = default(Rectangle);
        /// <summary>
        /// Bleed-extended area of the Picture item, in display units; the picture must cover it. It
        /// is not reset when the items are rebuilt, so with no Picture item it keeps its earlier
        /// value.
        /// </summary>
        Rectangle bgImageRectangle = default(Rectangle);

        /// <summary>
        /// Picture translation at the end of the last pan or load; a running pan adds its
        /// cumulative TotalX and TotalY to these.
        /// </summary>
        double xOffset = 0;
        double yOffset = 0;
        DateTime dt;
        Point touchPoint = new Point();

        public StaticMeishiView()
        {
            InitializeComponent();

            // Board size can change after the template is set, and the aspect-fill size depends on
            // it, so the picture is resized again.
            SizeChanged += (object sender, EventArgs arg) =>
            {
                SetBgPictureSource();
            };

            // One dispatcher for every bindable property; reassigning a template property
            // refreshes the cache before the picture is reloaded from it.
            PropertyChanged += (object sender, PropertyChangedEventArgs arg) =>
            {
                if (arg.PropertyName == ItemsSourceProperty.PropertyName)
                {
                    ItemsSourceUpdate();
                }
                else if (arg.PropertyName == FrontTemplateDataProperty.PropertyName)
                {
                    frontTemplateData = FrontTemplateData;
                    SetBgPictureSource();
                }
                else if (arg.PropertyName == BackTemplateDataProperty.PropertyName)
                {
                    backTemplateData = BackTemplateData;
                    SetBgPictureSource();
                }
                else if (arg.PropertyName == FrameVisibleProperty.PropertyName)
                {
                    ItemsSourceUpdate();
                }
                else if (arg.PropertyName == SelectPictureExecutedProperty.PropertyName)
                {
                    // Reacts only to a change to true.
                    if (SelectPictureExecuted)
                    {
                        PictureSelect();
                    }
                }
            };
            // Set once at construction; the same flag picks the coordinate conversion in
            // calcPinchScale and OnPanUpdated, so both must agree with this anchor.
            if (Anchor0Flg)
            {
                BgPicture.AnchorX = 0;
                BgPicture.AnchorY = 0;
            }
            else
            {
                BgPicture.AnchorX = 0.5;
                BgPicture.AnchorY = 0.5;
            }
        }

        /// <summary>
        /// Rebuilds the item layer: clears it and, when ItemsSource is null, leaves it empty.
        /// </summary>
        private void ItemsSourceUpdate()
        {
            TemplateItemDrawView.Children.Clear();
            if (ItemsSource == null)
            {
                return;
            }
            foreach (EditTemplateItem item in ItemsSource)
            {
                var editTemplateItemView = new EditTemplateItemView();
                // Size and position are in item units times DisplayScale; an item 100 wide with
                // scale 0.5 gets a view 50 wide.
                editTemplateItemView.ImageWidth = item.Width * item.DisplayScale;
                editTemplateItemView.ImageHeight = item.Height * item.DisplayScale;
                editTemplateItemView.ImageRotation = item.Rotation;
                AbsoluteLayout.SetLayoutBounds(editTemplateItemView, new Rectangle(
                    item.X * item.DisplayScale,
                    item.Y * item.DisplayScale,
                    item.Width * item.DisplayScale,
                    item.Height * item.DisplayScale));
                editTemplateItemView.ImageSource = item.Image;
                editTemplateItemView.IsSelected = false;
                // A Picture item sets the area the background must cover: the item rectangle grown
                // on each side by half the difference between the bleed line and the cut line;
                // with several Picture items, the last one wins.
                if (item.Type == ItemType.Picture)
                {
                    editTemplateItemView.BgTrimPageFlg = true;
                    var bleedLinePath = SKPath.ParseSvgPathData(MeishiSizeManager.HorizontalMeishiBleedLinePath);
                    var cutLinePath = SKPath.ParseSvgPathData(MeishiSizeManager.HorizontalMeishiCutLinePath);
                    // Ratio that fits the cut-line path to the base card size, so both paths are
                    // measured in the item's units.
                    var ratio = ExMath.GetAspectFillRatio(
                        MeishiSizeManager.MeishiLongSideBaseSize,
                        MeishiSizeManager.MeishiShortSideBaseSize,
                        cutLinePath.Bounds.Width,
                        cutLinePath.Bounds.Height);
                    var orgCutWidth = cutLinePath.Bounds.Width * ratio;
                    var orgBleedWidth = bleedLinePath.Bounds.Width * ratio;
                    // Bleed margin on one side: if the scaled bleed width is 106 and the cut width
                    // 100, diffWX is 3, so the area starts 3 units further left and is 6 units
                    // wider, then everything is multiplied by DisplayScale.
                    var diffWX = (orgBleedWidth - orgCutWidth) / 2;
                    var orgCutHeight = cutLinePath.Bounds.Height * ratio;
                    var orgBleedHeight = bleedLinePath.Bounds.Height * ratio;
                    var diffWY = (orgBleedHeight - orgCutHeight) / 2;
                    bgImageRectangle = new Rectangle(
                        (item.X - diffWX) * item.DisplayScale,
                        (item.Y - diffWY) * item.DisplayScale,
                        (item.Width + (diffWX * 2)) * item.DisplayScale,
                        (item.Height + (diffWY * 2)) * item.DisplayScale);
                }
                editTemplateItemView.TemplateItemData = item;
                // Relies on the enum order: types after Picture never show the dotted frame.
                if (item.Type > ItemType.Picture || !FrameVisible)
                {
                    editTemplateItemView.DotFrameVisible = false;
                }
                // Inserting at index 0 reverses the order, so the first item in ItemsSource ends
                // last among the children and is drawn on top.
                TemplateItemDrawView.Children.Insert(0, editTemplateItemView);
            }
        }

        /// <summary>
        /// Runs on the main thread because the picker and the alert are UI work; the bitmap is
        /// decoded only for its size and is disposed when the using block ends.
        /// </summary>
        void PictureSelect()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                var mediaManager = new MediaPluginManager();
                var getPhotoPaths = await mediaManager.PickPhotoAsyncGetPathAndAlbumPath();
                // A cancelled pick returns null or an empty list and leaves everything unchanged.
                if (getPhotoPaths == null || getPhotoPaths.Count < 1) { return; }
                using (var bitmap = SkiaManager.GetRotatedBitmap(getPhotoPaths))
                {
                    // An unreadable photo shows an alert and calls ProcessManager.OnComplete, and
                    // the stored template keeps its old picture.
                    if (bitmap == null)
                    {
                        await Application.Current.MainPage.DisplayAlert(null, "画像が読み込めませんでした", "閉じる");
                        ProcessManager.OnComplete();
                        return;
                    }
                    if (getPhotoPaths != null && getPhotoPaths.Count > 0)
                    {
                        var path = getPhotoPaths[0];
                        // Only the first path is stored, in the front template if there is one,
                        // otherwise in the back one.
                        if (frontTemplateData != null)
                        {
                            frontTemplateData.BackgroundOriginalPicture = path;
                            FrontTemplateData = frontTemplateData;
                        }
                        else if (backTemplateData != null)
                        {
                            backTemplateData.BackgroundOriginalPicture = path;
                            BackTemplateData = backTemplateData;
                        }
                        // A new photo always starts with no translation and scale 1; the old
                        // offsets are not reused.
                        initBgPictureParam(path, bitmap);
                    }
                }
            });
        }

        /// <summary>
        /// Reloads the stored picture with its saved offsets and scale; called when a template is
        /// set and on every size change.
        /// </summary>
        void SetBgPictureSource()
        {
            if (frontTemplateData != null)
            {
                // With no stored path, the path is passed straight to Source and no sizing or
                // transform is applied.
                if (string.IsNullOrEmpty(frontTemplateData.BackgroundOriginalPicture))
                {
                    BgPicture.Source = frontTemplateData.BackgroundOriginalPicture;
                    return;
                }
                var path = new List<string> { frontTemplateData.BackgroundOriginalPicture };
                // Decoded only for its width and height; the bitmap is disposed once
                // SetBgPictureParam returns.
                using (var bitmap = SkiaManager.GetRotatedBitmap(path))
                {
                    SetBgPictureParam(frontTemplateData.BackgroundOriginalPicture, bitmap);
                }
            }
            else if (backTemplateData != null)
            {
                if (string.IsNullOrEmpty(backTemplateData.BackgroundOriginalPicture))
                {
                    BgPicture.Source = backTemplateData.BackgroundOriginalPicture;
                    return;
                }
                var path = new List<string> { backTemplateData.BackgroundOriginalPicture };
                using (var bitmap = SkiaManager.GetRotatedBitmap(path))
                {
                    SetBgPictureParam(backTemplateData.BackgroundOriginalPicture, bitmap);
                }
            }
        }

        /// <summary>
        /// Sizes BgPicture to cover Board and restores the saved transform from the template.
        /// </summary>
        void SetBgPictureParam(string path, SKBitmap bitmap)
        {
            BgPicture.Source = path;
            // A file that is missing or cannot be decoded has no size to fit to.
            if (bitmap == null)
            {
                return;
            }

            // Uses the requested Board size, not its measured size, so Board must have
            // WidthRequest and HeightRequest set.
            var displayRect = new Rectangle(0, 0, (float)Board.WidthRequest, (float)Board.HeightRequest);
            var pictureRect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
            // Aspect fill: the picture is scaled so it covers the whole display rectangle and may
            // overflow on one axis.
            picRect = ExMath.GetAspectFillRectangle(displayRect, pictureRect);
            BgPicture.WidthRequest = picRect.Width;
            BgPicture.HeightRequest = picRect.Height;

            xOffset = 0;
            yOffset = 0;
            // With neither template set, the translation stays as it was and the offsets below
            // take that value.
            if (frontTemplateData != null)
            {
                BgPicture.TranslationX = frontTemplateData.BackgroundOriginalPictureX;
                BgPicture.TranslationY = frontTemplateData.BackgroundOriginalPictureY;
                BgPicture.Scale = frontTemplateData.BackgroundOriginalPictureScale;
            }
            else if (backTemplateData != null)
            {
                BgPicture.TranslationX = backTemplateData.BackgroundOriginalPictureX;
                BgPicture.TranslationY = backTemplateData.BackgroundOriginalPictureY;
                BgPicture.Scale = backTemplateData.BackgroundOriginalPictureScale;
            }
            // Keeps the pan base in step with the restored translation, so the next pan moves on
            // from it.
            xOffset = BgPicture.TranslationX;
            yOffset = BgPicture.TranslationY;
        }

        /// <summary>
        /// Same sizing as SetBgPictureParam but resets the transform and saves it into the
        /// template; the caller must pass a non-null bitmap.
        /// </summary>
        void initBgPictureParam(string path, SKBitmap bitmap)
        {
            BgPicture.Source = path;

            var displayRect = new Rectangle(0, 0, (float)Board.WidthRequest, (float)Board.HeightRequest);
            var pictureRect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
            picRect = ExMath.GetAspectFillRectangle(displayRect, pictureRect);
            BgPicture.WidthRequest = picRect.Width;
            BgPicture.HeightRequest = picRect.Height;

            xOffset = 0;
            yOffset = 0;
            if (Anchor0Flg)
            {
                BgPicture.TranslationX = 0;
                BgPicture.TranslationY = 0;
                BgPicture.Scale = 1;
            }
            else
            {
                BgPicture.TranslationX = 0;
                BgPicture.TranslationY = 0;
                BgPicture.Scale = 1;
            }
            // The reset values are saved at once, so a reload on a later size change does not
            // restore the previous photo's offsets.
            if (frontTemplateData != null)
            {
                frontTemplateData.BackgroundOriginalPictureX = BgPicture.TranslationX;
                frontTemplateData.BackgroundOriginalPictureY = BgPicture.TranslationY;
                frontTemplateData.BackgroundOriginalPictureScale = BgPicture.Scale;
                FrontTemplateData = frontTemplateData;
            }
            else if (backTemplateData != null)
            {
                backTemplateData.BackgroundOriginalPictureX = BgPicture.TranslationX;
                backTemplateData.BackgroundOriginalPictureY = BgPicture.TranslationY;
                backTemplateData.BackgroundOriginalPictureScale = BgPicture.Scale;
                BackTemplateData = backTemplateData;
            }
        }

        /// <summary>
        /// Classifies, with CheckBgImagePosition, where BgPicture's edges would lie at newScale
        /// while the translation stays unchanged; 0 means the picture would still cover the area.
        /// </summary>
        int calcPinchScale(double newScale)
        {
            double xDot;
            double yDot;
            // With the top-left anchor, scaling leaves the left and top edges in place, so they
            // are the layout position plus translation.
            if (Anchor0Flg)
            {
                xDot = BgPicture.X + BgPicture.TranslationX;
                yDot = BgPicture.Y + BgPicture.TranslationY;
            }
            else
            {
                xDot = ExMath.GetNewGridChart(
                    BgPicture.X + BgPicture.TranslationX, BgPicture.WidthRequest, newScale);
                yDot = ExMath.GetNewGridChart(
                    BgPicture.Y + BgPicture.TranslationY, BgPicture.HeightRequest, newScale);
            }
            var width = BgPicture.WidthRequest * newScale;
            var height = BgPicture.HeightRequest * newScale;

            // pinchFlg is true because X and Y already hold the layout position, so picRect's
            // offset is not added again.
            return CheckBgImagePosition(xDot, yDot, width, height, true);
        }

        public void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            if (e.Status == GestureStatus.Started)
            {
            }
            else if (e.Status == GestureStatus.Running)
            {
                // Calculate the scale factor to be applied.
                var newScale = BgPicture.Scale * e.Scale;

                // The step is applied only if the picture would still cover the area;
                // CreateTemplateMode lifts that limit.
                var position = calcPinchScale(newScale);
                if (App.CreateTemplateMode)
                {
                    position = 0;
                }
                if (position < 1)
                {
                    BgPicture.Scale = newScale;
                    return;
                }
                else
                {
                    // A blocked step is retried up to 100 times, 0.001 larger each time, so at
                    // most 0.1 above the requested scale. From 1.0 with e.Scale 0.95 it tries
                    // 0.951, 0.952 and on to 1.05; if none covers, the scale stays as it was.
                    for (int i = 1; i <= 100; i++)
                    {
                        newScale += 0.001; // 0.001ずつ増やして確認する
                        position = calcPinchScale(newScale);
                        if (position < 1)
                        {
                            BgPicture.Scale = newScale;
                            break;
                        }
                    }
                    return;
                }
            }
            else if (e.Status == GestureStatus.Completed)
            {
                // Scale is saved only when the gesture ends; running steps change only BgPicture.
                if (frontTemplateData != null)
                {
                    frontTemplateData.BackgroundOriginalPictureScale = BgPicture.Scale;
                    FrontTemplateData = frontTemplateData;
                }
                else if (backTemplateData != null)
                {
                    backTemplateData.BackgroundOriginalPictureScale = BgPicture.Scale;
                    BackTemplateData = backTemplateData;
                }
            }
        }

        /// <summary>
        /// Moves the picture, axis by axis, while it still covers the area, and saves the
        /// translation when the gesture ends.
        /// </summary>
        public void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            switch (e.StatusType)
            {
                case GestureStatus.Started:
                    // Gesture start time, kept in dt.
                    dt = DependencyService.Get<IDeviceService>().GetDateTimeNow();
                    break;
                case GestureStatus.Running:
                    // TotalX and TotalY add up from the start of the gesture, so they are added to
                    // the offset saved at the last Completed instead of to the current
                    // translation.
                    double panX = e.TotalX * this.Scale + xOffset;
                    double panY = e.TotalY * this.Scale + yOffset;

                    double xDot;
                    double yDot;
                    if (Anchor0Flg)
                    {
                        xDot = panX;
                        yDot = panY;
                    }
                    else
                    {
                        xDot = ExMath.GetNewGridChart(panX, BgPicture.WidthRequest, BgPicture.Scale);
                        yDot = ExMath.GetNewGridChart(panY, BgPicture.HeightRequest, BgPicture.Scale);
                    }
                    var width = BgPicture.WidthRequest * BgPicture.Scale;
                    var height = BgPicture.HeightRequest * BgPicture.Scale;
                    var position = CheckBgImagePosition(xDot, yDot, width, height);

                    if (App.CreateTemplateMode)
                    {
                        position = 0;
                    }

                    // Codes 1 to 4 mean gaps on two sides, so neither axis moves; 5 or 7 is a gap
                    // on the left or right, so only Y follows; 6 or 8 is a gap at the top or
                    // bottom, so only X follows; 0 moves both.
                    if (position == 1 || position == 2 || position == 3 || position == 4)
                    {
                    }
                    else if (position == 5 || position == 7)
                    {
                        BgPicture.TranslationY = panY;
                    }
                    else if (position == 6 || position == 8)
                    {
                        BgPicture.TranslationX = panX;
                    }
                    else
                    {
                        BgPicture.TranslationX = panX;
                        BgPicture.TranslationY = panY;
                    }
                    break;
                case GestureStatus.Completed:

                    // Store the translation delta's of the user interface element.
                    xOffset = BgPicture.TranslationX;
                    yOffset = BgPicture.TranslationY;

                    // Translation is saved into the template only when the pan ends.
                    if (frontTemplateData != null)
                    {
                        frontTemplateData.BackgroundOriginalPictureX = BgPicture.TranslationX;
                        frontTemplateData.BackgroundOriginalPictureY = BgPicture.TranslationY;
                        FrontTemplateData = frontTemplateData;
                    }
                    else if (backTemplateData != null)
                    {
                        backTemplateData.BackgroundOriginalPictureX = BgPicture.TranslationX;
                        backTemplateData.BackgroundOriginalPictureY = BgPicture.TranslationY;
                        BackTemplateData = backTemplateData;
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns 0 when a picture at x, y with the given size covers imgBounds, or else a code
        /// for the sides with a gap: 1 left and top, 2 right and bottom, 3 left and bottom, 4 top
        /// and right, 5 to 8 left, top, right or bottom alone. The tests are strict, so an edge
        /// that lies exactly on the bound counts as covered.
        /// </summary>
        int CheckBgImagePosition(double x, double y, double width, double height, bool pinchFlg = false)
        {
            var imgBounds = bgImageRectangle;
            // With no area from a Picture item, its X and Y are kept and Board's requested size is
            // used.
            if (imgBounds.Width <= 0 && imgBounds.Height <= 0)
            {
                imgBounds.Width = Board.WidthRequest;
                imgBounds.Height = Board.HeightRequest;
            }
            // Pan positions are translations only, so picRect's offset inside Board is added to
            // get the real edge positions.
            if (!pinchFlg)
            {
                x += picRect.Left;
                y += picRect.Top;
            }
            // The earlier tests win: a gap on the left and top returns 1 even if the right side
            // also has a gap.
            if (x > imgBounds.X
                && y > imgBounds.Y)
            {
                // 左上にくる場合
                return 1;
            }
            else if (x + width < imgBounds.X + imgBounds.Width
                && y + height < imgBounds.Y + imgBounds.Height)
            {
                // 右下にくる場合
                return 2;
            }
            else if (x > imgBounds.X
                && y + height < imgBounds.Y + imgBounds.Height)
            {
                // 左下にくる場合
                return 3;
            }
            else if (y > imgBounds.Y
                && x + width < imgBounds.X + imgBounds.Width)
            {
                // 右上にくる場合
                return 4;
            }
            else if (x > imgBounds.X)
            {
                // Bounds 0, 0, 300, 200 and a picture at 10, -5 sized 320 by 220 leave a gap only
                // on the left, so this returns 5 and a pan moves only Y.
                return 5;
            }
            else if (y > imgBounds.Y)
            {
                return 6;
            }
            else if (x + width < imgBounds.X + imgBounds.Width)
            {
                return 7;
            }
            else if (y + height < imgBounds.Y + imgBounds.Height)
            {
                return 8;
            }
            return 0;
        }
    }
}
