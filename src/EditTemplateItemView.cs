using Xamarin.Forms;

namespace MinnanoMeishi
{
    /// <summary>
    /// One item on the card: its image turned by ImageRotation, a dotted frame while it is
    /// selected, and a caution mark when its text leaves the printable area.
    /// </summary>
    public class EditTemplateItemView : ContentView
    {
        private readonly Image image = new Image { Aspect = Aspect.Fill };
        private readonly DashedBorderFrame dotFrame = new DashedBorderFrame { BorderColor = ColorManager.MainColor, BackgroundColor = Color.Transparent, HasShadow = false, Padding = 0, IsVisible = false };
        private readonly Image caution = new Image { Source = "icon_caution.png", WidthRequest = 16, HeightRequest = 16, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Start, IsVisible = false };

        public EditTemplateItemView()
        {
            Content = new Grid { Children = { image, dotFrame, caution } };
        }

        double imageWidth;
        public double ImageWidth
        {
            get { return imageWidth; }
            set { imageWidth = value; image.WidthRequest = value; }
        }

        double imageHeight;
        public double ImageHeight
        {
            get { return imageHeight; }
            set { imageHeight = value; image.HeightRequest = value; }
        }

        /// <summary>
        /// Degrees; the image and its frame turn together.
        /// </summary>
        public double ImageRotation
        {
            get { return Content.Rotation; }
            set { Content.Rotation = value; }
        }

        string imageSource;
        public string ImageSource
        {
            get { return imageSource; }
            set { imageSource = value; image.Source = value; }
        }

        /// <summary>
        /// Kept on the item too, so the selection outlives MeishiView's rebuild of its views.
        /// </summary>
        bool isSelected;
        public bool IsSelected
        {
            get { return isSelected; }
            set { isSelected = value; if (TemplateItemData != null) TemplateItemData.IsSelected = value; UpdateFrame(); }
        }

        bool dotFrameVisible = true;
        public bool DotFrameVisible
        {
            get { return dotFrameVisible; }
            set { dotFrameVisible = value; UpdateFrame(); }
        }

        public bool CautionVisible
        {
            get { return caution.IsVisible; }
            set { caution.IsVisible = value; }
        }

        /// <summary>
        /// On the editor every item shows its frame, the selected one stronger.
        /// </summary>
        bool cardEditPageFlg;
        public bool CardEditPageFlg
        {
            get { return cardEditPageFlg; }
            set { cardEditPageFlg = value; UpdateFrame(); }
        }

        /// <summary>
        /// On the background trimming page the picture region's frame is always shown.
        /// </summary>
        bool bgTrimPageFlg;
        public bool BgTrimPageFlg
        {
            get { return bgTrimPageFlg; }
            set { bgTrimPageFlg = value; UpdateFrame(); }
        }

        /// <summary>
        /// 1 / zoom of the card, so the frame line keeps its width on screen.
        /// </summary>
        double viewScale = 1;
        public double ViewScale
        {
            get { return viewScale; }
            set { viewScale = value; dotFrame.OutlineWidth = value; }
        }

        public EditTemplateItem TemplateItemData { get; set; }

        void UpdateFrame()
        {
            dotFrame.IsVisible = DotFrameVisible && (IsSelected || CardEditPageFlg || BgTrimPageFlg);
            dotFrame.BorderColor = IsSelected ? ColorManager.LightPink : ColorManager.MainColor;
        }
    }
}
