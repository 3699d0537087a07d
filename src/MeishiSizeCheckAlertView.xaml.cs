/*
 * Full-screen alert overlay with a checkbox-style button that toggles IsChecked and swaps its
 * icon. It exposes OkBtn as ButtonOK so the caller can attach its own close handling.
 */
using Xamarin.Forms;
namespace MinnanoMeishi
{
    public partial class MeishiSizeCheckAlertView : ContentView
    {
        public bool IsChecked { get; set; }
        public Button ButtonOK { get; set; }
        public MeishiSizeCheckAlertView()
        {
            InitializeComponent();
            this.HeightRequest = DisplaySizeManager.displayHeight;
            this.WidthRequest = DisplaySizeManager.displayWidth;

            IsChecked = false;

            CheckButton.ImageSource = Constants.CheckBoxIconOff;
            CheckButton.Clicked += async (sender, e) =>
            {
                if (IsChecked)
                {
                    IsChecked = false;
                    CheckButton.ImageSource = Constants.CheckBoxIconOff;
                }
                else
                {
                    IsChecked = true;
                    CheckButton.ImageSource = Constants.CheckBoxIconOn;
                }
            };
            AbsoluteLayout.SetLayoutBounds(SL, new Rectangle(0.5, 0.5, 271, 211));

            // The view attaches no handler to OkBtn. Closing the alert and reading IsChecked are
            // left to the caller.
            ButtonOK = OkBtn;
        }
    }
}
