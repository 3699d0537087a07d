/*
 * A full-screen content view with a checkbox-style image button and an OK button. Tapping the
 * checkbox flips IsChecked and swaps its icon. The OK button is exposed through ButtonOK so the
 * hosting code can attach its own Clicked handler and read IsChecked.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MinnanoMeishi
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DesignLineAlertView : ContentView
    {
        public bool IsChecked { get; set; }
        public Button ButtonOK { get; set; }

        /// <summary>
        /// コンストラクター
        /// </summary>
        public DesignLineAlertView()
        {
            InitializeComponent();

            // Sizes itself from the values MainActivity.GetDisplaySize stored, so construction
            // must come after those are set.
            this.HeightRequest = DisplaySizeManager.displayHeight;
            this.WidthRequest = DisplaySizeManager.displayWidth;

            this.IsChecked = false;
            this.CheckButton.ImageSource = Constants.CheckBoxIconOff;
            this.CheckButton.Clicked += async (sender, e) =>
            {
                if (this.IsChecked)
                {
                    this.IsChecked = false;
                    this.CheckButton.ImageSource = Constants.CheckBoxIconOff;
                }
                else
                {
                    this.IsChecked = true;
                    this.CheckButton.ImageSource = Constants.CheckBoxIconOn;
                }
            };
            // IsChecked has a public setter, but setting it directly does not change the icon;
            // only the Clicked handler keeps the two in step.
            this.ButtonOK = this.OkBtn;

        }
    }
}
