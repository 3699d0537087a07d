/*
 * Alert view with a checkbox toggle. It exposes its OK button so that outside code can handle the
 * button's taps.
 */
using Xamarin.Forms;

namespace MinnanoMeishi
{
	public partial class SetDescriptionAlertView : ContentView
	{
		public SetDescriptionAlertView()
		{
			InitializeComponent();
			this.HeightRequest = DisplaySizeManager.displayHeight;
			this.WidthRequest = DisplaySizeManager.displayWidth;

			// The view starts unchecked. Each click flips IsChecked and swaps the icon to match.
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

            // Places SL at (0.5, 0.5) with a size of 311 by 211.
            AbsoluteLayout.SetLayoutBounds(SL,
                                    new Rectangle(0.5,
                                                0.5,
													311.0,
													211.0));

          // ButtonOK lets callers attach handlers to OkBtn.
          ButtonOK = OkBtn;

		}
		public bool IsChecked { get; set; }

    public Button ButtonOK { get; set; }
	}
}
