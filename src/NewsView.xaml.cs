/*
 * Builds a modal news panel from a list of unread items. Each item becomes a ListItem, and sizes
 * are scaled from the display width. The list's height depends on how many items there are.
 * Tapping an item's link opens its URL and then posts an information-read request for its topic.
 * The close button dismisses the modal through IModalViewService.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace MinnanoMeishi
{
	public partial class NewsView : ContentView
	{
		public NewsView(List<RespInformation.UnreadNew> list)
		{
			InitializeComponent();
			this.HeightRequest = DisplaySizeManager.displayHeight;
			this.WidthRequest = DisplaySizeManager.displayWidth;

			CloseBtn.WidthRequest = 168.0 * DisplaySizeManager.WidthScale;
			PreviewFrame.WidthRequest = 343.0 * DisplaySizeManager.WidthScale;

            // The image fills the preview width less 28. Its height is 9/16 of its width (0.5625).
            // At WidthScale 1 that is 343 − 28 = 315 wide and 177.1875 high.
            double imageWidth = PreviewFrame.WidthRequest - 28.0;
            double imageHeight = imageWidth * 0.5625;
            double textHeight = 38.0;
            double topHeight = 48.0;
            NewsItemsSource = new ObservableCollection<ListItem>();
            foreach (RespInformation.UnreadNew u in list)
            {
                ListItem item = new ListItem()
                {
                    CategoryId = u.CategoryId,
                    TopicId = u.TopicId,
                    ImageWidth = imageWidth,
                    ImageHeight = imageHeight,
                    ImageSource = u.ImageUrl,
                    Text = u.Title,
                    TextHeight = textHeight,
                    TopHeight = topHeight,
                    Date = DateTime.Parse(u.DateBegin).ToString("yyyy/MM/dd"),
                    LinkUrl = u.LinkUrl
                };
                NewsItemsSource.Add(item);
            }
            NewsList.ItemsSource = NewsItemsSource;
            // With 315 by 177.1875 images, two or more items give a height of 48 + 38 + 265.78 ≈
            // 351.8, which is room for one and a half image heights. A single item gives 263.19.
            if (NewsItemsSource.Count > 1) {
				NewsList.HeightRequest = topHeight + textHeight + imageHeight * 1.5;
            } else {
				NewsList.HeightRequest = topHeight + textHeight + imageHeight;
            }

            CloseBtn.Clicked += (_sender, _arg) =>
            {
                DependencyService.Get<IModalViewService>().Done();
            };
		}

		/// <summary>
		/// Backing field for NewsItemsSource.
		/// </summary>
		ObservableCollection<ListItem> newsItemsSource;
        public ObservableCollection<ListItem> NewsItemsSource
        {
            set
            {
                // A change is only raised when a different collection reference is assigned.
                // Adding items to the same collection does not go through this setter.
                if (newsItemsSource != value)
                {
                    newsItemsSource = value;
                    OnPropertyChanged(nameof(NewsItemsSource));
                }
            }
            get
            {
                return newsItemsSource;
            }
        }

		public class ListItem
        {
            public int CategoryId { get; set; }
            /// <summary>
            /// Category 1 and category 2 get their own colour. Every other id, 0 included, falls
            /// back to MainColor. CategoryTitle maps the ids the same way.
            /// </summary>
            public Color CategoryColor
            {
                get
                {
                    if (CategoryId == 1)
                    {
                        return ColorManager.LightPink;
                    }
                    else if (CategoryId == 2)
                    {
                        return ColorManager.LightPurple;
                    }
                    else
                    {
                        return ColorManager.MainColor;
                    }
                }
            }
            public string CategoryTitle
            {
                get
                {
                    if (CategoryId == 1)
                    {
                        return "新着情報";
                    }
                    else if (CategoryId == 2)
                    {
                        return "不具合情報";
                    }
                    else
                    {
                        return "キャンペーン情報";
                    }
                }
            }
            public string ImageSource { get; set; }
            public double ImageWidth { get; set; }
            public double ImageHeight { get; set; }
            public string Text { get; set; }
            public double TextHeight { get; set; }
            public double TopHeight { get; set; }
            public string Date { get; set; }
            public int TopicId { get; set; }
            public string LinkUrl { get; set; }

            /// <summary>
            /// A new Command is created on every read.
            /// </summary>
            public Command LinkCommand
            {
                get
                {
                    return new Command(async () =>
                    {
                        // Nothing happens for an empty or null LinkUrl. Otherwise the page opens
                        // first and the read report is posted afterwards. new Uri throws on text
                        // it cannot parse.
                        if (!string.IsNullOrEmpty(LinkUrl))
                        {
                            DependencyService.Get<IWebService>().Open(new Uri(LinkUrl));
                            var response = await APIManager.Post(
                                APIManager.GetNorvivelAPI(APIManager.NorvivelAPIName.InformationRead),
                                new ReqInformationRead()
                                {
                                    TopicId = TopicId
                                });
                        }
                    });
                }
            }
        }
	}
}
