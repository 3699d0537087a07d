/*
 * Fills a design picker with base or frame designs that match the card's orientation. The
 * constructor picks the column count and row height from the orientation. It then posts a request
 * on a background task and keeps only the designs whose Direction equals the card's direction.
 * Matching designs are added to the bound collection on the main thread. The properties raise
 * change notifications for binding, and NavCmd closes the modal page.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MinnanoMeishi
{
    public class IllustrationSelectPageViewModel : ViewModelBase
	{
		int flowColumnCount;
		ListItem lastTappedItem;
		double rowHeight;
		ObservableCollection<ListItem> itemsSource;
		public IllustrationSelectPageViewModel(CardOrientation cardOrientation, int type)
		{
			// Starts as horizontal and becomes vertical only in the else branch; each design's
			// Direction is later compared with this value.
			int direction = (int)AppConst.DirectionCard.Horizontal;
			if (cardOrientation == CardOrientation.Horizontal)
			{
				FlowColumnCount = 2;
				// Row height scales with screen width; for example, with WidthScale 1.2 a
				// horizontal row is 115 * 1.2 = 138.
				RowHeight = 115 * DisplaySizeManager.WidthScale;
            }
			else
			{
				FlowColumnCount = 3;
				RowHeight = 180 * DisplaySizeManager.WidthScale;
				direction = (int)AppConst.DirectionCard.Vertical;
            }

			// Any type other than 1 or 2 leaves the API URL empty and the list is never filled.
			string apiUrl = "";

			if (type == 1)
            {
				apiUrl = APIManager.GetNorvivelAPI(APIManager.NorvivelAPIName.GetBaseDesign);
			}
			else if (type == 2)
            {
				apiUrl = APIManager.GetNorvivelAPI(APIManager.NorvivelAPIName.GetFrameDesign);
			}

			// The empty collection is bound first and filled later, so the page shows an empty
			// list until the request returns.
			ItemsSource = new ObservableCollection<ListItem>();


			// The task is not awaited, so the constructor returns before any item exists.
			Task.Run(async () => {

				var result = await APIManager.Post(apiUrl, new ReqUdid());
				var responce = JsonConvert.DeserializeObject<RespGetDesignList>(result);

				// On any other status nothing is added and the list stays empty.
				if (responce.Status == APIManager.APIStatus.Succeeded)
				{
					List<DesignList> designList = null;

					if (type == 1)
					{
						apiUrl = APIManager.GetNorvivelAPI(APIManager.NorvivelAPIName.GetBaseDesign);
						designList = responce.Data.BaseDesignList;
					}
					else if (type == 2)
					{
						apiUrl = APIManager.GetNorvivelAPI(APIManager.NorvivelAPIName.GetFrameDesign);
						designList = responce.Data.BaseFrameList;
					}

					// Items are added on the main thread because each Add raises a collection
					// change that the bound view reacts to.
					Device.BeginInvokeOnMainThread(async () => {
						foreach (var design in designList)
						{
							if (design.Direction == direction)
							{
								var item = new ListItem()
								{
									Image = design.File,
									Id = design.Id,
								};

								if (cardOrientation == CardOrientation.Horizontal)
								{
									// Horizontal tiles are 164 wide by 98.61 high; vertical tiles
									// swap the two sides.
									item.ImageWidth = 164 * DisplaySizeManager.WidthScale;
									item.ImageHeight = 98.61 * DisplaySizeManager.WidthScale;
								}
								else
								{
									item.ImageWidth = 98.61 * DisplaySizeManager.WidthScale;
									item.ImageHeight = 164 * DisplaySizeManager.WidthScale;
								}
								ItemsSource.Add(item);
							}
						}
					});
				}
			});

		}

		public int FlowColumnCount
		{
			set
			{
				flowColumnCount = value;
				OnPropertyChanged(nameof(FlowColumnCount));
			}
			get
			{
				return flowColumnCount;
			}
		}
		public ListItem LastTappedItem
		{
			set
			{
				// Notifies only when the reference changes, whereas FlowColumnCount and RowHeight
				// notify on every set.
				if (lastTappedItem != value)
				{
					lastTappedItem = value;
					OnPropertyChanged(nameof(LastTappedItem));
				}
			}
			get
			{
				return lastTappedItem;
			}
		}

		public double RowHeight
		{
			set
			{
				rowHeight = value;
					OnPropertyChanged(nameof(RowHeight));
			}
			get
			{
				return rowHeight; 
			}
		}

		public ObservableCollection<ListItem> ItemsSource
		{
			set
			{
				if (itemsSource != value)
				{
					itemsSource = value;
					OnPropertyChanged(nameof(ItemsSource));
				}
			}
			get
			{
				return itemsSource;
			}
		}

		public Command ItemTappedCommand
		{
			set;
			get;
		}

		public Command NavCmd
		{
			get
			{
				// Each read of NavCmd builds a new Command; PopModalAsync is not awaited before
				// OnComplete runs.
				return new Command(() => 
				{ 
					ProcessManager.CanInvoke(() =>
					{
						PageManager.PopModalAsync();
						ProcessManager.OnComplete();
					});
				});
			}
		}

		public class ListItem
		{
			public int Id { set; get; }

			public string Image { set; get; }

			public double ImageWidth { set; get; }

			public double ImageHeight { set; get; }
        }

	}
}
