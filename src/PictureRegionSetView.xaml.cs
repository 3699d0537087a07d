/*
 * Lets the user pan and pinch-zoom a canvas and move or resize the PictureRegion element inside
 * it. PointUpdated records the raw touch point from GestureView, and the tap handler and pan start
 * use that point for hit tests against the region's bounds. At pan start the code chooses a mode:
 * resize when the drag begins in the region's bottom-right corner, move when it begins elsewhere
 * in the selected region, and content scroll otherwise. xOffset and yOffset carry the content
 * translation from one pan or pinch to the next, and both gestures read and write them.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

namespace MinnanoMeishi
{
#pragma warning disable CS0414, CS0693, CS0169, CS0067, CS0618
	public partial class PictureRegionSetView : ContentView
	{
		PinchGestureRecognizer pinchGesture;
		PanGestureRecognizer panGesture;
		TapGestureRecognizer tapGesture;
		/// <summary>
		/// These hold the content translation saved when the last pan or pinch ended, and the next
		/// gesture adds its own delta to them.
		/// </summary>
		double xOffset = 0;
		double yOffset = 0;
		/// <summary>
		/// Both flags are set at pan start and cleared at pan end; while both are false, a pan
		/// scrolls the content.
		/// </summary>
		bool IsItemMove = false;
		bool ItemSizeChangeMode = false;
		Point touchPoint;
		/// <summary>
		/// These hold the region's size when a resize began, and the pan totals are added to them.
		/// </summary>
		double selectedItemBaseWidth = 0;
		double selectedItemBaseHeight = 0;

		//ピンチイン or ピンチアウトにより随時更新されるスケール値.1つ目の指に追従してスケール値は更新されていく
		double currentScale = 1;
		//ピンチイン or ピンチアウト開始時のScaleValue格納
		double startScale = 1;

		DateTime dt;

		public PictureRegionSetView()
		{
			InitializeComponent();

			//ピンチジェスチャーを取得
			pinchGesture = new PinchGestureRecognizer();
			this.GestureRecognizers.Add(pinchGesture);

			panGesture = new PanGestureRecognizer();
			this.GestureRecognizers.Add(panGesture);

			tapGesture = new TapGestureRecognizer();
			this.GestureRecognizers.Add(tapGesture);

			pinchGesture.PinchUpdated += OnPinchUpdated;
			panGesture.PanUpdated += OnPanUpdated;
			tapGesture.Tapped += OnTouch;

			// イベントハンドラーを登録
			GestureView.PointUpdate += PointUpdated;

			this.PropertyChanged += (sender, arg) => {
			};

			// The region starts selected, so it can be moved or resized without a tap first.
			PictureRegion.IsSelected = true;

		}

		void PointUpdated(object sender, GestureEventArgsBase e)
        {
			// Only the first touch point is kept, and every hit test in this view uses it.
			touchPoint = e.Points[0];

		}
		void OnTouch(object sender, EventArgs e)
		{
			// Edges count as inside. A tap inside toggles the selection, and a tap outside always
			// clears it.
			if (touchPoint.X >= PictureRegion.X && 
				touchPoint.X <= PictureRegion.X + PictureRegion.Width &&
				touchPoint.Y >= PictureRegion.Y &&
				touchPoint.Y <= PictureRegion.Y + PictureRegion.Height)
			{
				if(PictureRegion.IsSelected == false)
				{
					PictureRegion.IsSelected = !PictureRegion.IsSelected;
				}
				else
				{
					PictureRegion.IsSelected = false;
				}
			}
			else
			{
				PictureRegion.IsSelected = false;
			}
		}

		void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
		{
            // With the anchor at the top-left, scaling grows right and down, and the translation
            // below shifts the content back around the pinch point.
            if (e.Status == GestureStatus.Started)
            {
				startScale = Content.Scale;
				Content.AnchorX = 0;
				Content.AnchorY = 0;
			}

			if (e.Status == GestureStatus.Running)
			{
				// currentScaleを更新してpan起動時にContentに反映できるようにする
				// ピンチ操作のみでの計算
				currentScale += (e.Scale - 1) * startScale;
				currentScale = Math.Max(1, currentScale);

				// ピンチを開始した点のContent上での位置 : contentのサイズは不変。つまりコンテンツのスケール値変更に伴う画面上での点の位置取得にはcontent.widthは定数(コンテンツのスケールは操作対象に直接掛けられるわけではないので)
				double renderX = Content.X + xOffset;
				// This is the content's left edge as a fraction of the view's width, so it can be
				// compared with ScaleOrigin, which is also a fraction.
				double relativeOriginX = renderX / Width;

				double AdjustRatioX = Width / (Content.Width * startScale);
				// This converts the pinch origin into a fraction of the content at its starting
				// scale.
				double RelativeCenterAdjustX = (e.ScaleOrigin.X - relativeOriginX) * AdjustRatioX;

				double renderY = Content.Y + yOffset;
				double relativeOriginY = renderY / Height;

				double AdjustRatioY = Height / (Content.Height * startScale);
				double RelativeCenterAdjustY = (e.ScaleOrigin.Y - relativeOriginY) * AdjustRatioY;

				// The content is shifted back by that fraction of its growth; for example, with
				// Content.Width 300, fraction 0.5 and scale 1 to 1.2, it moves by -30.
				double TargetTransX = xOffset - RelativeCenterAdjustX * Content.Width * (currentScale - startScale);
				double TargetTransY = yOffset - RelativeCenterAdjustY * Content.Height * (currentScale - startScale);
	

				Content.TranslationX = TargetTransX;
				Content.TranslationY = TargetTransY;

				Content.Scale = currentScale;

			}


			if (e.Status == GestureStatus.Completed)
			{
				// The offsets change only on completion, so each Running update computes from the
				// translation the gesture started with.
				xOffset = Content.TranslationX;
				yOffset = Content.TranslationY;
			}
		}

		public void OnPanUpdated(object sender, PanUpdatedEventArgs e)
		{
			switch (e.StatusType)
			{
				// 初期状態
				case GestureStatus.Started:
					dt = DependencyService.Get<IDeviceService>().GetDateTimeNow();

					if(PictureRegion.IsSelected)
                    {
						if (touchPoint.X >= PictureRegion.X &&
											touchPoint.X <= PictureRegion.X + PictureRegion.Width &&
											touchPoint.Y >= PictureRegion.Y &&
											touchPoint.Y <= PictureRegion.Y + PictureRegion.Height)
						{
							// カードサイズ変更用ドラッグ箇所として右下24の判定
							if (touchPoint.X >= PictureRegion.X + PictureRegion.Width - 24 &&
							touchPoint.X <= PictureRegion.X + PictureRegion.Width &&
							touchPoint.Y >= PictureRegion.Y + PictureRegion.Height - 24 &&
							touchPoint.Y <= PictureRegion.Y + PictureRegion.Height)
							{
								ItemSizeChangeMode = true;
								selectedItemBaseWidth = PictureRegion.Width;
								selectedItemBaseHeight = PictureRegion.Height;
							}
							else
							{
								IsItemMove = true;
							}
						}

					}

					break;


				case GestureStatus.Running:
					// 画面スクロール
					if (IsItemMove == false && ItemSizeChangeMode == false)
					{
						// totalってのは移動した距離の総計 移動開始地点から
						double TX = e.TotalX * this.Scale + xOffset;
						double TY = e.TotalY * this.Scale + yOffset;

						var ContentWidth = this.Content.Width * this.Content.Scale;
						var ContentHeight = this.Content.Height * this.Content.Scale;

						// contentの横幅分を引くことで、近づき過ぎないように制限を掛ける
						var leftSideLimit = (DisplaySizeManager.displayWidth * this.Content.Scale - DisplaySizeManager.displayWidth / 2) * -1;
						var rightSideLimit = DisplaySizeManager.displayWidth * this.Content.Scale + DisplaySizeManager.displayWidth / 2 - ContentWidth;
						if (TX < leftSideLimit)
							TX = leftSideLimit;

						if (TX > rightSideLimit)
							TX = rightSideLimit;

						var topSideLimit = (DisplaySizeManager.displayHeight * this.Content.Scale - DisplaySizeManager.displayHeight / 2) * -1;
						var bottomSideLimit = DisplaySizeManager.displayHeight * this.Content.Scale + DisplaySizeManager.displayHeight / 2 - ContentHeight;
						if (TY < topSideLimit)
							TY = topSideLimit;

						if (TY > bottomSideLimit)
							TY = bottomSideLimit;


						this.Content.TranslationX = TX;
						this.Content.TranslationY = TY;
					}

					else if (ItemSizeChangeMode == true)
                    {
						double tx = e.TotalX * this.Scale;
						double ty = e.TotalY * this.Scale;

						// This reduces to requiring a new width and height of at least 20; for
						// example, a base of 100 with tx -85 is rejected and the last accepted
						// bounds remain.
						if (PictureRegion.X + 20 <= PictureRegion.X + selectedItemBaseWidth + tx &&
							PictureRegion.Y + 20 <= PictureRegion.Y + selectedItemBaseHeight + ty)
						{
							AbsoluteLayout.SetLayoutBounds(PictureRegion,
							new Rectangle(PictureRegion.X,
										  PictureRegion.Y,
										  selectedItemBaseWidth + tx,
										  selectedItemBaseHeight + ty));
						}
					}

					// 要素移動
					else
					{
						// During a move only the translation changes; the real position is
						// committed to the layout bounds when the pan ends.
						double tx = e.TotalX * this.Scale;
						double ty = e.TotalY * this.Scale;

						PictureRegion.TranslationX = tx;
						PictureRegion.TranslationY = ty;
					}
					break;


				// A cancelled pan is handled like a completed one, so an interrupted move or
				// resize is still committed.
				case GestureStatus.Canceled:
				case GestureStatus.Completed:

					// 画面スワイプ終了時
					if (IsItemMove == false && ItemSizeChangeMode == false)
					{
						xOffset = this.Content.TranslationX;
						yOffset = this.Content.TranslationY;
					}
					// サイズ変更モード
					else if (ItemSizeChangeMode == true)
					{
						// The image size is synced to the region's final size.
						PictureRegion.ImageWidth = PictureRegion.Width;
						PictureRegion.ImageHeight = PictureRegion.Height;
						ItemSizeChangeMode = false;

					}
					else
					{
						// 要素移動
						AbsoluteLayout.SetLayoutBounds(PictureRegion,
							new Rectangle(PictureRegion.X + PictureRegion.TranslationX,
									  PictureRegion.Y + PictureRegion.TranslationY,
									  PictureRegion.Width,
									  PictureRegion.Height
									  ));

						// The translation is reset because the offset is now part of the layout
						// bounds; leaving it would apply the move twice.
						PictureRegion.TranslationX = 0;
						PictureRegion.TranslationY = 0;

						IsItemMove = false;
					}

					break;
			}
		}


		static void OnItemsSourcePropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
		}


		/// <summary>
		/// Returns the new top-left coordinate when an item is scaled about its center; for
		/// example, XY 10, size 100 and scale 1.2 give 10 - 10 = 0.
		/// </summary>
		static double getNewGridChart(double XY, double widthHeight,double scale)
		{
			// 拡大・縮小後の画像の幅
			double ExtentWH = widthHeight * scale;

			double distance = (ExtentWH - widthHeight) / 2;

			return XY - distance;
		}



	}

}
