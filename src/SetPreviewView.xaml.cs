/*
 * Shows the cards of one cart entry one at a time, with Front and Back buttons choosing which
 * thumbnail appears and left and right buttons stepping through the list. displaingItemNumber is a
 * 1-based position. UpdateNumberLabel turns it into displaingItem and refreshes the label, size
 * and arrows, and UpdateImage must run after it to show that item's chosen side. The close button
 * ends the view through IModalViewService.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MinnanoMeishi
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SetPreviewView : ContentView
	{
		private TopPageViewModel.CartListItem selectedCartItem;
		/// <summary>
		/// 1-based: position n reads element n - 1 of SetMeishiItemSource.
		/// </summary>
		private int displaingItemNumber;
		private int meishiItemsCount;
		private TopPageViewModel.CartListItem.CartItem displaingItem;
		private SelectedTabs selectedTab;
		private int baseLongSideSize = 300;
		private int baseShortSideSize = 187;
		public SetPreviewView(TopPageViewModel.CartListItem _selectedCartItem)
		{
			InitializeComponent();
			this.HeightRequest = DisplaySizeManager.displayHeight;
			this.WidthRequest = DisplaySizeManager.displayWidth;
			selectedTab = SelectedTabs.Front;
			FrontBtn.BackgroundColor = ColorManager.DarkGray;
			BackBtn.BackgroundColor = ColorManager.LightGray;
			selectedCartItem = _selectedCartItem;
			// Reading element 0 requires the entry to hold at least one card.
			displaingItem = selectedCartItem.SetMeishiItemSource[0];
			// With WidthScale 1.2 the frame height is 300 * 1.2 * 1.5 = 540.
			var adjustedBaseLongSideSize = baseLongSideSize * DisplaySizeManager.WidthScale * 1.5;
			AbsoluteLayout.SetLayoutBounds(SL, new Rectangle(0.5, 0.5, 1, adjustedBaseLongSideSize));
			meishiItemsCount = selectedCartItem.SetMeishiItemSource.Count;
			displaingItemNumber = 1;
			UpdateNumberLabel();
			UpdateOrientation();
			UpdateImage();
			CloseBtn.Clicked += (_sender, _arg) => DependencyService.Get<IModalViewService>().Done();
			FrontBtn.Clicked += (_sender, _arg) =>
			{
				FrontBtn.BackgroundColor = ColorManager.DarkGray;
				BackBtn.BackgroundColor = ColorManager.LightGray;
				selectedTab = SelectedTabs.Front;
				UpdateImage();
			};
			BackBtn.Clicked += (_sender, _arg) =>
			{
				FrontBtn.BackgroundColor = ColorManager.LightGray;
				BackBtn.BackgroundColor = ColorManager.DarkGray;
				selectedTab = SelectedTabs.Back;
				UpdateImage();
			};
			LeftBtn.Clicked += (_sender, _arg) =>
			{
				if (displaingItemNumber - 1 < 1)
				{
					return;
				}
				else
				{
					displaingItemNumber--;
					UpdateNumberLabel();
					UpdateImage();
				}
			};
			RightBtn.Clicked += (_sender, _arg) =>
			{
				// With three cards, at position 3 the check 3 < 4 holds and the click does
				// nothing; LeftBtn likewise stops at 1.
				if (meishiItemsCount < (displaingItemNumber + 1))
				{
					return;
				}
				else
				{
					displaingItemNumber++;
					UpdateNumberLabel();
					UpdateImage();
				}
			};
			if (Device.RuntimePlatform == Device.iOS)
			{
				// iOSでは下のバーのサイズが小さい
				CloseBtn.Margin = new Thickness(0, 0, 0, 11 + DisplaySizeManager.safeArea.Bottom);
			}
            else
            {
				// Other platforms lift the close button by the navigation bar height instead.
				CloseBtn.Margin = new Thickness(0, 0, 0, DisplaySizeManager.navigationBarHeight);
			}
		}

		private void UpdateImage()
		{
			if(this.selectedTab == SelectedTabs.Front)
			{
				MeishiImg.Source = displaingItem.FrontThumbnail;
			}
			else
			{
				MeishiImg.Source = displaingItem.BackThumbnail;
            }
        }
        private void UpdateNumberLabel()
        {
			displaingItem = selectedCartItem.SetMeishiItemSource[displaingItemNumber - 1];
			NumberLabel.Text = displaingItemNumber.ToString() + "/" + meishiItemsCount.ToString();
            UpdateOrientation();
            UpdateAroowImageVisible();
        }

        private void UpdateOrientation()
        {
            // Vertical cards swap the sides: at WidthScale 2 a vertical card is 374 wide and 600
            // tall, and a horizontal one is 600 by 374.
            if (displaingItem.Orientation == (int)AppConst.DirectionCard.Vertical)
            {
				Card.WidthRequest = baseShortSideSize * DisplaySizeManager.WidthScale;
				Card.HeightRequest = baseLongSideSize * DisplaySizeManager.WidthScale;
            }
            else
            {
				Card.WidthRequest = baseLongSideSize * DisplaySizeManager.WidthScale;
				Card.HeightRequest = baseShortSideSize * DisplaySizeManager.WidthScale;
			}
        }

		private void UpdateAroowImageVisible()
		{
			// Opacity hides an arrow at an end of the list. With three cards, position 1 shows
			// only the right arrow, 2 shows both and 3 shows only the left; a single card shows
			// neither.
			if (meishiItemsCount == 1 && meishiItemsCount == displaingItemNumber)
			{
				LeftBtn.Opacity = 0;
				RightBtn.Opacity = 0;
			}
			else if(meishiItemsCount <= displaingItemNumber)
			{
				LeftBtn.Opacity = 1;
				RightBtn.Opacity = 0;
			}
			else if (1 >= displaingItemNumber)
			{
				LeftBtn.Opacity = 0;
				RightBtn.Opacity = 1;
			}
			else
			{
				LeftBtn.Opacity = 1;
				RightBtn.Opacity = 1;
			}
		}
	}
}
