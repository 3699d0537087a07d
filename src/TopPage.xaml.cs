/*
 * XAML-built page that ignores the hardware back button.
 */
using Xamarin.Forms.Xaml;

namespace MinnanoMeishi;

public partial class TopPage : CustomContentPage {
	public TopPage() {
		InitializeComponent();
	}
	protected override bool OnBackButtonPressed() {
		// Returning true marks the press handled, so no back navigation happens.
		return true;
	}
}
