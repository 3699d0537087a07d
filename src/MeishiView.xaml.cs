/*
 * A card-editing canvas that draws template items as child views of an absolute layout and lets
 * the user select, move, resize and zoom them with tap, pan and pinch gestures. Setting
 * ItemsSource rebuilds every child view from the data, multiplying positions and sizes by each
 * item's DisplayScale. While a gesture runs, the handlers change the views directly; when it ends,
 * they write the result back and assign a new ItemsSource collection, which triggers the rebuild
 * again. Tap selection and pan start both test touchPoint, the position last stored by OnPoint,
 * against item shapes. Pinch and card panning share xOffset/yOffset as the committed translation
 * of Content, and resizing a text item asks a web API for a re-rendered image.
 */
#pragma warning disable
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace MinnanoMeishi {
	[global::Xamarin.Forms.Xaml.XamlFilePathAttribute("/Users/developer/Projects/MinnanoMeishi/MinnanoMeishi/Views/MeishiView.xaml")]
	public partial class MeishiView : global::Xamarin.Forms.ContentView {
		/// <summary>
		/// Named elements from the XAML layout; each field is null until __InitComponentRuntime
		/// looks it up by name, so the constructor must call InitializeComponent before touching
		/// any of them.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private 
global::Xamarin.Forms.AbsoluteLayout Board;

		/// <summary>
		/// Its Width and Height serve as the card edges in CheckBleedLineOut, and its shape (taller
		/// than wide) picks the card direction sent with text resize requests.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private 
global::FFImageLoading.Forms.CachedImage BaseDesign;

		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private 
global::Xamarin.Forms.Image BackGroundPicture;

		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private 
global::FFImageLoading.Forms.CachedImage FrameDesign;

		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private 
global::Xamarin.Forms.Frame CuttingPathFrame;

		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private 
global::Xamarin.Forms.BoxView CutLineMask1;

		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private 
global::Xamarin.Forms.BoxView CutLineMask2;

		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private 
global::Xamarin.Forms.BoxView CutLineMask3;

		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private 
global::Xamarin.Forms.BoxView CutLineMask4;

		/// <summary>
		/// Its Margin, Width and Height are the design-line bounds passed to
		/// GestureManager.CheckDesignLineOut during item moves and resizes.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private 
global::MinnanoMeishi.CustomFrame MeishiBoard;

		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private 
global::MinnanoMeishi.DashedBorderFrame DesignLine;

		/// <summary>
		/// Raises PointUpdate with the raw touch position; OnPoint keeps the first point, which tap
		/// selection and pan start then test.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private 
global::MinnanoMeishi.TapGestureView GestureView;

		/// <summary>
		/// Holds one EditTemplateItemView per item in ItemsSource, in collection order; every child
		/// is cast to EditTemplateItemView in the loops below, so nothing else may be added here.
		/// </summary>
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private 
global::Xamarin.Forms.AbsoluteLayout TemplateItemDrawView;

		/// <summary>
		/// Zoom factor applied to Content during a pinch, never allowed below 1.
		/// </summary>
		private double currentScale = 1d;

		/// <summary>
		/// Content.Scale captured when a pinch starts; it weights each pinch step and the
		/// translation correction.
		/// </summary>
		private double startScale = 1d;

		/// <summary>
		/// Bound collection of item data; assigning a new collection (as UpdateItemsSource does)
		/// clears and rebuilds every child view and resets the selection.
		/// </summary>
		public IEnumerable<EditTemplateItem> ItemsSource {
			get {
				return (IEnumerable<EditTemplateItem>)GetValue(ItemsSourceProperty);
			}
			set {
				SetValue(ItemsSourceProperty, value);
			}
		}

		/// <summary>
		/// Defaults to true, so the constructor attaches the gesture handlers; turning it off
		/// detaches them through the PropertyChanged handler.
		/// </summary>
		public bool UseTouchEvent {
			get {
				return (bool)GetValue(UseTouchEventProperty);
			}
			set {
				SetValue(UseTouchEventProperty, value);
			}
		}

		/// <summary>
		/// Data of the currently selected item, or null; set by tap selection or by the rebuild
		/// when an item's IsSelected is already true.
		/// </summary>
		public EditTemplateItem SelectedItem {
			get {
				return (EditTemplateItem)GetValue(SelectedItemProperty);
			}
			set {
				SetValue(SelectedItemProperty, value);
			}
		}

		public bool DotFrameVisible {
			get {
				return (bool)GetValue(DotFrameVisibleProperty);
			}
			set {
				SetValue(DotFrameVisibleProperty, value);
			}
		}

		public bool PictureRegionFlag {
			get {
				return (bool)GetValue(PictureRegionFlagProperty);
			}
			set {
				SetValue(PictureRegionFlagProperty, value);
			}
		}

		public bool IsCheckedUseBleedLine {
			get {
				return (bool)GetValue(IsCheckedUseBleedLineProperty);
			}
			set {
				SetValue(IsCheckedUseBleedLineProperty, value);
			}
		}

		public bool CardEditPageFlg {
			get {
				return (bool)GetValue(CardEditPageFlgProperty);
			}
			set {
				SetValue(CardEditPageFlgProperty, value);
			}
		}

		/// <summary>
		/// Set to a new command whenever an item becomes selected; its parameter is parsed as a
		/// rotation in degrees, e.g. "30" gives ImageRotation 30 and Angle 330, and a parameter
		/// that does not parse is ignored.
		/// </summary>
		public global::Xamarin.Forms.Command SelectedItemAngleChangeCommand {
			get {
				return (global::Xamarin.Forms.Command)GetValue(SelectedItemAngleChangeCommandProperty);
			}
			set {
				SetValue(SelectedItemAngleChangeCommandProperty, value);
			}
		}

		private TapGestureRecognizer tapGesture;

		private PinchGestureRecognizer pinchGesture;

		private PanGestureRecognizer panGesture;

		/// <summary>
		/// Committed translation of Content, updated only when a card pan or pinch completes;
		/// running pans and pinches add to it rather than overwrite it.
		/// </summary>
		private double xOffset;

		private double yOffset;

		/// <summary>
		/// Pan mode flags chosen at pan start; both false means the pan moves the whole card.
		/// PanEndTask clears them.
		/// </summary>
		private bool IsItemMove;

		private bool ItemSizeChangeMode;

		/// <summary>
		/// True from pinch start until 500 ms after pinch completion; OnPanUpdated returns early
		/// while it is set.
		/// </summary>
		private bool isPichRunning;

		/// <summary>
		/// View of the selected item; OnPanUpdated only enters item modes when this is non-null.
		/// </summary>
		private EditTemplateItemView selectedEditItem;

		/// <summary>
		/// Last touch position from GestureView; reset to (-10, -10) after each pan.
		/// </summary>
		private Point touchPoint;

		/// <summary>
		/// Size and position of the selected view captured at resize start; every running resize
		/// step is computed from these, not from the previous step.
		/// </summary>
		private double selectedItemBaseWidth;

		private double selectedItemBaseHeight;

		private double selectedItemBaseX;

		private double selectedItemBaseY;

		/// <summary>
		/// Smallest width or height, in item units (view size divided by DisplayScale), that a
		/// resize may reach for SNS icons; materialMinimumSize does the same for other items.
		/// </summary>
		private 
double snsIconMinimumSize = 3d;

		private 
double materialMinimumSize = 3d;

		/// <summary>
		/// Order matters: components load first, then the three recognizers are added to this view,
		/// handlers attach only if UseTouchEvent is true (its default), and the cut-line masks are
		/// set to match PictureRegionFlag before the change handler is registered.
		/// </summary>
		public MeishiView() {
			InitializeComponent();

			pinchGesture = new PinchGestureRecognizer();
			GestureRecognizers.Add(pinchGesture);

			panGesture = new PanGestureRecognizer();
			GestureRecognizers.Add(panGesture);

			tapGesture = new TapGestureRecognizer();
			GestureRecognizers.Add(tapGesture);

			if (UseTouchEvent) {
				pinchGesture.PinchUpdated += OnPinchUpdated;
				panGesture.PanUpdated += OnPanUpdated;
				tapGesture.Tapped += OnTouch;
				GestureView.PointUpdate += OnPoint;

			}
			PictureRegionFlagChange();
			this.PropertyChanged += (sender, arg) => {
				//PropertyNameを指定すると確実だが多くの変数が入っている場合は別途処理を行う
				if (arg.PropertyName == ItemsSourceProperty.PropertyName) {

					// Rebuild starts from an empty layout and no selection, so a collection with
					// no selected item leaves SelectedItem and the angle command null.
					TemplateItemDrawView.Children.Clear();
					selectedEditItem = null;
					SelectedItem = null;
					SelectedItemAngleChangeCommand = null;

					// Each item's X, Y, Width and Height are stored in item units and multiplied
					// by DisplayScale here; e.g. X 10 with DisplayScale 2 places the view at 20.
					foreach (EditTemplateItem editTemplateItem in ItemsSource) {
						EditTemplateItemView editTemplateItemView = new EditTemplateItemView();

						editTemplateItemView.ImageWidth = editTemplateItem.Width * editTemplateItem.DisplayScale;
						editTemplateItemView.ImageHeight = editTemplateItem.Height * editTemplateItem.DisplayScale;
						editTemplateItemView.ImageRotation = editTemplateItem.Rotation;

						AbsoluteLayout.SetLayoutBounds(
						editTemplateItemView,
						new Rectangle(editTemplateItem.X * editTemplateItem.DisplayScale
						, editTemplateItem.Y * editTemplateItem.DisplayScale
						, editTemplateItem.Width * editTemplateItem.DisplayScale
						, editTemplateItem.Height * editTemplateItem.DisplayScale));

						editTemplateItemView.ImageSource = editTemplateItem.Image;
						editTemplateItemView.IsSelected = editTemplateItem.IsSelected;
						editTemplateItemView.TemplateItemData = editTemplateItem;
						editTemplateItemView.DotFrameVisible = DotFrameVisible;
						editTemplateItemView.CardEditPageFlg = CardEditPageFlg;
						editTemplateItemView.CautionVisible = editTemplateItem.CautionVisible;
						// Children get the current inverse zoom so their handles are drawn at a
						// constant on-screen size; UpdateSizeEditImgScale refreshes it after a
						// pinch.
						editTemplateItemView.ViewScale = SizeEditImgScale;

						TemplateItemDrawView.Children.Add(editTemplateItemView);

						if (editTemplateItemView.IsSelected) {
							selectedEditItem = editTemplateItemView;
							SelectedItem = editTemplateItemView.TemplateItemData;
							SelectedItemAngleChangeCommand = new Command(
								(pm) => {
									foreach (EditTemplateItemView editTemplateItemViewItem in TemplateItemDrawView.Children) {
										if (editTemplateItemViewItem.TemplateItemData == SelectedItem) {
											try {
												editTemplateItemView.ImageRotation = double.Parse(pm.ToString());
												editTemplateItemView.TemplateItemData.Angle = 360 - editTemplateItemView.ImageRotation;

											} catch (Exception) {
											}
										}
									}
								});
						}
					}
				} else if (arg.PropertyName == UseTouchEventProperty.PropertyName) {
					// Removing each handler before adding it keeps a handler from being attached
					// twice when UseTouchEvent is set to true more than once.
					if (UseTouchEvent) {
						pinchGesture.PinchUpdated -= OnPinchUpdated;
						pinchGesture.PinchUpdated += OnPinchUpdated;
						panGesture.PanUpdated -= OnPanUpdated;
						panGesture.PanUpdated += OnPanUpdated;
						tapGesture.Tapped -= OnTouch;
						tapGesture.Tapped += OnTouch;
						GestureView.PointUpdate -= OnPoint;
						GestureView.PointUpdate += OnPoint;

					} else {
						pinchGesture.PinchUpdated -= OnPinchUpdated;
						panGesture.PanUpdated -= OnPanUpdated;
						tapGesture.Tapped -= OnTouch;
						GestureView.PointUpdate -= OnPoint;
					}
				} else if (arg.PropertyName == DotFrameVisibleProperty.PropertyName) {
					// Pushes the dotted-frame setting to every existing child and to the design
					// outline.
					foreach (EditTemplateItemView editTemplateItemView in TemplateItemDrawView.Children) {
						editTemplateItemView.DotFrameVisible = DotFrameVisible;
					}
					DesignLine.IsVisible = DotFrameVisible;
				} else if (arg.PropertyName == PictureRegionFlagProperty.PropertyName) {
					PictureRegionFlagChange();
				}
			};
		}
		/// <summary>
		/// Relies on OnPoint having stored the touch position before the tap arrives; otherwise the
		/// previously stored or reset point is tested.
		/// </summary>
		private void OnTouch(object sender, EventArgs e) {
			TemplateItemDrawViewChildrenSelecte();
		}
		/// <summary>
		/// Shows either the cutting-path frame or the four cut-line masks, never both.
		/// </summary>
		private void PictureRegionFlagChange() {
			if (PictureRegionFlag) {
				CuttingPathFrame.IsVisible = true;
				CutLineMask1.IsVisible = false;
				CutLineMask2.IsVisible = false;
				CutLineMask3.IsVisible = false;
				CutLineMask4.IsVisible = false;
			} else {
				CuttingPathFrame.IsVisible = false;

				CutLineMask1.IsVisible = true;
				CutLineMask2.IsVisible = true;
				CutLineMask3.IsVisible = true;
				CutLineMask4.IsVisible = true;
			}
		}

		/// <summary>
		/// Walks children from last to first, so the topmost drawn item is tested first. The first
		/// hit item that was not already selected becomes selected and all others are cleared.
		/// Tapping an already selected item clears it and lets the next hit item below be selected,
		/// e.g. with A under B and B selected, a tap on both selects A; with nothing below, the tap
		/// leaves no selection.
		/// </summary>
		private void TemplateItemDrawViewChildrenSelecte() {


			SelectedItem = null;
			selectedEditItem = null;
			SelectedItemAngleChangeCommand = null;

			foreach (EditTemplateItemView editTemplateItemView in TemplateItemDrawView.Children.Reverse()) {
				int type = GestureManager.CheckObjectTap(
				editTemplateItemView.X
				, editTemplateItemView.Y
				, editTemplateItemView.Width
				, editTemplateItemView.Height
				, editTemplateItemView.ImageRotation
				, touchPoint
				, SizeEditImgScale);
				if (type > 0) {
					if (SelectedItem == null && editTemplateItemView.IsSelected == false) {
						editTemplateItemView.IsSelected = !editTemplateItemView.IsSelected;
						selectedEditItem = editTemplateItemView;
					} else {
						editTemplateItemView.IsSelected = false;
					}
				} else {
					editTemplateItemView.IsSelected = false;
				}

				if (editTemplateItemView.IsSelected) {
					SelectedItem = editTemplateItemView.TemplateItemData;
					SelectedItemAngleChangeCommand = new Command(
						(pm) => {
							foreach (EditTemplateItemView editTemplateItemViewItem in TemplateItemDrawView.Children) {
								if (editTemplateItemViewItem.TemplateItemData == SelectedItem) {
									try {
										editTemplateItemViewItem.ImageRotation = double.Parse(pm.ToString());
										editTemplateItemViewItem.TemplateItemData.Angle = 360 - editTemplateItemViewItem.ImageRotation;

									} catch (Exception) {
									}
								}
							}
						});
				}
			}
		}

		/// <summary>
		/// Only the first point is kept; multi-touch positions beyond it are ignored.
		/// </summary>
		private void OnPoint(object sender, GestureEventArgsBase e) {
			touchPoint = e.Points[0];

		}
		private void TouchPointReset() {
			// A point above and left of the origin, used to mark that no fresh touch position has
			// been stored.
			touchPoint = new Point(-10, -10);
		}
		/// <summary>
		/// Anchoring Content at its top-left corner means the zoom would grow from that corner, so
		/// the translation is adjusted each step to keep the pinch origin in place.
		/// </summary>
		private void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e) {
			if (e.Status == GestureStatus.Started) {
				isPichRunning = true;

				startScale = Content.Scale;

				Content.AnchorX = 0;
				Content.AnchorY = 0;

			} else if (e.Status == GestureStatus.Running) {

				// Calculate the scale factor to be applied
				currentScale += (e.Scale - 1) * startScale;
				// Each step adds (e.Scale - 1) times the starting scale, e.g. startScale 1 and
				// e.Scale 1.1 add 0.1; the result is clamped to at least 1, with no upper limit.
				currentScale = Math.Max(1, currentScale);

				// Get the X and Y of the ScaleOrigin relative to the size of Image
				double renderedX = Content.X + xOffset;
				// The pinch origin is given relative to the view; these lines convert it into a
				// fraction of the unscaled Content size, taking the current translation into
				// account.
				double deltaX = renderedX / Width;
				double deltaWidth = Width / (Content.Width * startScale);
				double originX = (e.ScaleOrigin.X - deltaX) * deltaWidth;

				double renderedY = Content.Y + yOffset;
				double deltaY = renderedY / Height;
				double deltaHeight = Height / (Content.Height * startScale);
				double originY = (e.ScaleOrigin.Y - deltaY) * deltaHeight;


				// Calculate the X and Y of the point to the left-bottom corner of the Content View
				var targetX = xOffset - (originX * Content.Width) * (currentScale - startScale);
				var targetY = yOffset - (originY * Content.Height) * (currentScale - startScale);

				// Apply translation based on the change in origin.
				Content.TranslationX = targetX;
				Content.TranslationY = targetY;

				Content.Scale = currentScale;

				// Children's handle scale must follow the new zoom, so it is refreshed on every
				// running step.
				UpdateSizeEditImgScale();

			} else if (e.Status == GestureStatus.Completed) {
				// Stores the final translation so the next card pan or pinch continues from it.
				xOffset = Content.TranslationX;
				yOffset = Content.TranslationY;
				// The delayed clear runs on a background task and keeps pan updates blocked for
				// 500 ms after the pinch ends.
				Task.Run(async () => { await Task.Delay(500); isPichRunning = false; });


			}
		}
		/// <summary>
		/// A pan does one of three things, chosen at Started: it moves the card, resizes the
		/// selected item, or moves the selected item. The mode flags stay set until PanEndTask
		/// clears them at Completed or Canceled.
		/// </summary>
		public void OnPanUpdated(object sender, PanUpdatedEventArgs e) {
			if (isPichRunning) {
				return;
			}
			switch (e.StatusType) {
				case GestureStatus.Started:
					// A locked item, an item missed by the touch, or no selection leaves both mode
					// flags false, so the pan moves the whole card instead.
					if (selectedEditItem != null && !SelectedItem.IsLock) {
						int type = GestureManager.CheckObjectTap(selectedEditItem.X
						, selectedEditItem.Y
						, selectedEditItem.Width
						, selectedEditItem.Height
						, selectedEditItem.ImageRotation
						, touchPoint
						, SizeEditImgScale);

						if (type > 0) {
							// A hit of type 6 starts a resize, unless the item data Type is 2,
							// which is only moved; resize keeps the starting bounds as the base
							// for every later step.
							if (type == 6 && selectedEditItem.TemplateItemData.Type != 2) {
								ItemSizeChangeMode = true;

								selectedItemBaseWidth = selectedEditItem.Width;
								selectedItemBaseHeight = selectedEditItem.Height;
								selectedItemBaseX = selectedEditItem.X;
								selectedItemBaseY = selectedEditItem.Y;

							} else {
								IsItemMove = true;
							}

						} else {
							IsItemMove = false;
						}
					}
					break;
				case GestureStatus.Running:
					if (!IsItemMove && !ItemSizeChangeMode) {
						// Card pan: the drag total is added to the stored offset and then clamped
						// on each axis. For example, with displayWidth 400, scale 1 and scaled
						// content width 360, x is kept between -200 and 240.
						double x = e.TotalX * Scale + xOffset;
						double y = e.TotalY * Scale + yOffset;

						double scaledContentWidth = Content.Width * Content.Scale;
						double scaledContentHeight = Content.Height * Content.Scale;

						double leftSideLimit = (DisplaySizeManager.displayWidth * Content.Scale - DisplaySizeManager.displayWidth / 2) * -1;
						double rightSideLimit = DisplaySizeManager.displayWidth * Content.Scale + DisplaySizeManager.displayWidth / 2 - scaledContentWidth;

						if (x < leftSideLimit) x = leftSideLimit;
						if (x > rightSideLimit) x = rightSideLimit;

						double topSideLimit = (DisplaySizeManager.displayHeight * Content.Scale - DisplaySizeManager.displayHeight / 2) * -1;
						double bottomSideLimit = DisplaySizeManager.displayHeight * Content.Scale + DisplaySizeManager.displayHeight / 2 - scaledContentHeight;

						if (y < topSideLimit) y = topSideLimit;
						if (y > bottomSideLimit) y = bottomSideLimit;

						Content.TranslationX = x;
						Content.TranslationY = y;
					} else if (ItemSizeChangeMode) {

						// SizeEditImgScale turns the screen drag into layout units, e.g. a
						// 40-point drag at zoom 2 changes the size by 20.
						double tWidth = e.TotalX * Scale * SizeEditImgScale;
						double tHeight = e.TotalY * Scale * SizeEditImgScale;


						// Rotates the drag vector by minus the item's rotation so it is measured
						// along the item's own axes; at 90 degrees a drag of (10, 0) becomes (0,
						// -10), shrinking the height. Decimal is used for the multiply-and-add
						// step.
						decimal sin = (decimal)Math.Sin(selectedEditItem.ImageRotation * -1 * Math.PI / 180);
						decimal cos = (decimal)Math.Cos(selectedEditItem.ImageRotation * -1 * Math.PI / 180);

						Point sizeChengePoint = new Point((double)((decimal)tWidth * cos - (decimal)tHeight * sin),
							(double)((decimal)tWidth * sin + (decimal)tHeight * cos));

						tWidth = double.Parse(sizeChengePoint.X.ToString());
						tHeight = double.Parse(sizeChengePoint.Y.ToString());

						if (IsCheckedUseBleedLine) {
							// The X and Y terms cancel, so this only allows sizes where the new
							// width and height are at least zero.
							if (selectedEditItem.X <= selectedEditItem.X + selectedItemBaseWidth + tWidth &&
								selectedEditItem.Y <= selectedEditItem.Y + selectedItemBaseHeight + tHeight) {

								// Codes 1 and 3 (left or right edge crossed) clamp the width to
								// reach the right edge of BaseDesign; 2 and 4 (top or bottom)
								// clamp the height to its bottom edge. Corner codes 5 to 8 change
								// nothing this step.
								int checkType = CheckBleedLineOut(
								selectedEditItem.X
								, selectedEditItem.Y
								, selectedItemBaseWidth + tWidth
								, selectedItemBaseHeight + tHeight);

								if (checkType == 0) {
									AbsoluteLayout.SetLayoutBounds(
									selectedEditItem,
									new Rectangle(
									selectedEditItem.X
									, selectedEditItem.Y
									, selectedItemBaseWidth + tWidth
									, selectedItemBaseHeight + tHeight)
									);

								} else if (checkType == 1 || checkType == 3) {
									AbsoluteLayout.SetLayoutBounds(
									selectedEditItem,
									new Rectangle(
									selectedEditItem.X
									, selectedEditItem.Y
									, BaseDesign.Width - selectedEditItem.X
									, selectedItemBaseHeight + tHeight)
									);
								} else if (checkType == 2 || checkType == 4) {
									AbsoluteLayout.SetLayoutBounds(
									selectedEditItem,
									new Rectangle(
									selectedEditItem.X
									, selectedEditItem.Y
									, selectedItemBaseWidth + tWidth
									, BaseDesign.Height - selectedEditItem.Y)
									);
								}
							}
						} else {

							// A size below the minimum, in item units, sets that axis's change to
							// zero, which the branches below treat as keeping the view's current
							// size on that axis. E.g. DisplayScale 2, base width 10 and tWidth -6
							// give 2, below 3, so the width stays as it is.
							if (selectedEditItem.TemplateItemData.SnsFlag) {
								double chekMinimumSizeW = (selectedItemBaseWidth + tWidth) / selectedEditItem.TemplateItemData.DisplayScale;
								double chekMinimumSizeH = (selectedItemBaseHeight + tHeight) / selectedEditItem.TemplateItemData.DisplayScale;

								if (chekMinimumSizeW < snsIconMinimumSize) {
									tWidth = 0;
								}
								if (chekMinimumSizeH < snsIconMinimumSize) {
									tHeight = 0;
								}

							} else {
								double chekMinimumSizeW = (selectedItemBaseWidth + tWidth) / selectedEditItem.TemplateItemData.DisplayScale;
								double chekMinimumSizeH = (selectedItemBaseHeight + tHeight) / selectedEditItem.TemplateItemData.DisplayScale;

								if (chekMinimumSizeW < materialMinimumSize) {
									tWidth = 0;
								}
								if (chekMinimumSizeH < materialMinimumSize) {
									tHeight = 0;
								}

							}

							int checkType = 0;
							double xDistance = 0;
							double yDistance = 0;
							// Type 4 items whose StampID is in Constants.CanProtrudeStampIds skip
							// the design-line check; they keep checkType 0 and no origin shift.
							if (selectedEditItem.TemplateItemData.Type != 4 ||
							(selectedEditItem.TemplateItemData.Type == 4 && !(Constants.CanProtrudeStampIds.Contains(selectedEditItem.TemplateItemData.StampID)))) {
								var checkRotatePointBase = GestureManager.GetRotatedPoint(selectedEditItem.X
								, selectedEditItem.Y
								, selectedItemBaseWidth
								, selectedItemBaseHeight
								, selectedEditItem.ImageRotation);

								var checkRotatePoint = GestureManager.GetRotatedPoint(selectedEditItem.X
								, selectedEditItem.Y
								, selectedItemBaseWidth + tWidth
								, selectedItemBaseHeight + tHeight
								, selectedEditItem.ImageRotation);

								// Measures how far the first returned corner moves when only the
								// size changes under rotation; the origin is moved back by that
								// distance so the item does not drift as it grows.
								xDistance = checkRotatePoint[0].X - checkRotatePointBase[0].X;
								yDistance = checkRotatePoint[0].Y - checkRotatePointBase[0].Y;

								checkType = GestureManager.CheckDesignLineOut(selectedItemBaseX - xDistance
								, selectedItemBaseY - yDistance
								, selectedItemBaseWidth + tWidth
								, selectedItemBaseHeight + tHeight
								, selectedEditItem.ImageRotation
								, MeishiBoard.Margin
								, MeishiBoard.Width
								, MeishiBoard.Height);
							}

							// Code 0 applies every axis whose change survived the minimum check; a
							// zeroed axis keeps the view's current size.
							if (checkType == 0) {
								if (tWidth == 0 && tHeight == 0) {
									AbsoluteLayout.SetLayoutBounds(
									selectedEditItem,
									new Rectangle(
									selectedItemBaseX - xDistance
									, selectedItemBaseY - yDistance
									, selectedEditItem.Width
									, selectedEditItem.Height)
									);
								} else if (tWidth == 0) {
									AbsoluteLayout.SetLayoutBounds(
									selectedEditItem,
									new Rectangle(
									selectedItemBaseX - xDistance
									, selectedItemBaseY - yDistance
									, selectedEditItem.Width
									, selectedItemBaseHeight + tHeight)
									);
								} else if (tHeight == 0) {
									AbsoluteLayout.SetLayoutBounds(
									selectedEditItem,
									new Rectangle(
									selectedItemBaseX - xDistance
									, selectedItemBaseY - yDistance
									, selectedItemBaseWidth + tWidth
									, selectedEditItem.Height)
									);
								} else {
									AbsoluteLayout.SetLayoutBounds(
									selectedEditItem,
									new Rectangle(
									selectedItemBaseX - xDistance
									, selectedItemBaseY - yDistance
									, selectedItemBaseWidth + tWidth
									, selectedItemBaseHeight + tHeight)
									);
								}

							} else if (checkType == 10 || checkType == 2 || checkType == 4) {
								if (tWidth == 0 && tHeight == 0) {
									AbsoluteLayout.SetLayoutBounds(
									selectedEditItem,
									new Rectangle(
									selectedItemBaseX - xDistance
									, selectedItemBaseY - yDistance
									, selectedEditItem.Width
									, selectedEditItem.Height)
									);
								} else if (tWidth == 0) {
									AbsoluteLayout.SetLayoutBounds(
									selectedEditItem,
									new Rectangle(
									selectedItemBaseX - xDistance
									, selectedItemBaseY - yDistance
									, selectedEditItem.Width
									, selectedEditItem.Height)
									);
								} else if (tHeight == 0) {
									AbsoluteLayout.SetLayoutBounds(
									selectedEditItem,
									new Rectangle(
									selectedItemBaseX - xDistance
									, selectedItemBaseY - yDistance
									, selectedItemBaseWidth + tWidth
									, selectedEditItem.Height)
									);
								} else {
									AbsoluteLayout.SetLayoutBounds(
									selectedEditItem,
									new Rectangle(
									selectedItemBaseX - xDistance
									, selectedItemBaseY - yDistance
									, selectedItemBaseWidth + tWidth
									, selectedEditItem.Height)
									);
								}
							} else if (checkType == 9 || checkType == 1 || checkType == 3) {
								if (tWidth == 0 && tHeight == 0) {
									AbsoluteLayout.SetLayoutBounds(
									selectedEditItem,
									new Rectangle(
									selectedItemBaseX - xDistance
									, selectedItemBaseY - yDistance
									, selectedEditItem.Width
									, selectedEditItem.Height)
									);
								} else if (tWidth == 0) {
									AbsoluteLayout.SetLayoutBounds(
									selectedEditItem,
									new Rectangle(
									selectedItemBaseX - xDistance
									, selectedItemBaseY - yDistance
									, selectedEditItem.Width
									, selectedItemBaseHeight + tHeight)
									);
								} else if (tHeight == 0) {
									AbsoluteLayout.SetLayoutBounds(
									selectedEditItem,
									new Rectangle(
									selectedItemBaseX - xDistance
									, selectedItemBaseY - yDistance
									, selectedEditItem.Width
									, selectedEditItem.Height)
									);
								} else {
									AbsoluteLayout.SetLayoutBounds(
									selectedEditItem,
									new Rectangle(
									selectedItemBaseX - xDistance
									, selectedItemBaseY - yDistance
									, selectedEditItem.Width
									, selectedItemBaseHeight + tHeight)
									);
								}
							}
						}
					} else {
						// Item move: the drag is applied as a translation on the view, not to its
						// layout bounds, and is folded into the bounds only at completion.
						double x = e.TotalX * Scale * SizeEditImgScale;
						double y = e.TotalY * Scale * SizeEditImgScale;
						if (IsCheckedUseBleedLine) {
							int checkType = CheckBleedLineOut(
							selectedEditItem.X + x
							, selectedEditItem.Y + y
							, selectedEditItem.Width
							, selectedEditItem.Height);

							// Same code meaning as for resizing: a left or right overflow keeps
							// only the vertical movement, a top or bottom overflow only the
							// horizontal one, and corner codes leave the translation as it was.
							if (checkType == 0) {
								selectedEditItem.TranslationX = x;
								selectedEditItem.TranslationY = y;
							} else if (checkType == 1 || checkType == 3) {
								selectedEditItem.TranslationY = y;
							} else if (checkType == 2 || checkType == 4) {
								selectedEditItem.TranslationX = x;
							}
						} else {
							int checkType = 0;

							// Only Type 4 items whose StampID is in Constants.CanProtrudeStampIds
							// may leave the design line.
							if (selectedEditItem.TemplateItemData.Type != 4 ||
							(selectedEditItem.TemplateItemData.Type == 4 && !(Constants.CanProtrudeStampIds.Contains(selectedEditItem.TemplateItemData.StampID)))) {
								checkType = GestureManager.CheckDesignLineOut(selectedEditItem.X + x
								, selectedEditItem.Y + y
								, selectedEditItem.Width
								, selectedEditItem.Height
								, selectedEditItem.ImageRotation
								, MeishiBoard.Margin
								, MeishiBoard.Width
								, MeishiBoard.Height);
							}

							if (checkType == 0) {
								selectedEditItem.TranslationX = x;
								selectedEditItem.TranslationY = y;
							} else if (checkType == 1 || checkType == 3) {
								selectedEditItem.TranslationY = y;
							} else if (checkType == 2 || checkType == 4) {
								selectedEditItem.TranslationX = x;
							}
						}
					}
					break;
				case GestureStatus.Canceled:
				case GestureStatus.Completed:
					if (!IsItemMove && !ItemSizeChangeMode) {
						xOffset = Content.TranslationX;
						yOffset = Content.TranslationY;
					} else if (ItemSizeChangeMode) {
						// Positions and sizes are divided by DisplayScale, the inverse of the
						// multiplication done when ItemsSource is rebuilt, so the committed bounds
						// are in item units.
						double itemX = selectedEditItem.X / selectedEditItem.TemplateItemData.DisplayScale;
						double itemY = selectedEditItem.Y / selectedEditItem.TemplateItemData.DisplayScale;
						double itemWidth = selectedEditItem.Width / selectedEditItem.TemplateItemData.DisplayScale;
						double itemHeight = selectedEditItem.Height / selectedEditItem.TemplateItemData.DisplayScale;

						var sizeCheckPoint = GestureManager.GetRotatedPoint(itemX
						, itemY
						, itemWidth
						, itemHeight
						, selectedEditItem.Rotation);

						// A resize that would make an SNS icon overlap another item is undone to
						// the starting size with an alert.
						bool sizeResult = SnsIconCollisionCheck(sizeCheckPoint);

						if (sizeResult) {
							AbsoluteLayout.SetLayoutBounds(
							selectedEditItem,
							new Rectangle(
							itemX
							, itemY
							, selectedItemBaseWidth / selectedEditItem.TemplateItemData.DisplayScale
							, selectedItemBaseHeight / selectedEditItem.TemplateItemData.DisplayScale));
							UpdateItemsSource();
							Application.Current.MainPage.DisplayAlert("", "SNSアイコンは他のアイテムと重ねることができません", "閉じる");
							PanEndTask();

						} else if (selectedEditItem.TemplateItemData.Type == 1) {
							// Text items get a re-rendered image at the new size. Because the
							// request is awaited inside this lambda, the PanEndTask call at the
							// end of this case runs before the new image arrives. A non-zero
							// result reverts to the starting size; 0 keeps the new size with the
							// downloaded image.
							Device.BeginInvokeOnMainThread(async () => {

								DependencyService.Get<IDialogService>().ProgressDialogShow("データ取得中");
								int result = await GetNewSizeTextImage(itemWidth, itemHeight);

								if (result > 0) {
									AbsoluteLayout.SetLayoutBounds(
									selectedEditItem,
									new Rectangle(
									itemX
									, itemY
									, selectedItemBaseWidth / selectedEditItem.TemplateItemData.DisplayScale
									, selectedItemBaseHeight / selectedEditItem.TemplateItemData.DisplayScale));
									UpdateItemsSource();
									DependencyService.Get<IDialogService>().ProgressDialogClose();

									if (result == 1) {
										await Application.Current.MainPage.DisplayAlert("", "テキストを入力してください", "閉じる");
									} else if (result == 2) {
										await Application.Current.MainPage.DisplayAlert("エラー", "テキストの取得に失敗しました", "閉じる");
									}

									PanEndTask();

								} else {
									AbsoluteLayout.SetLayoutBounds(
									selectedEditItem,
									new Rectangle(
									itemX
									, itemY
									, itemWidth
									, itemHeight)
									);
									UpdateItemsSource();
									DependencyService.Get<IDialogService>().ProgressDialogClose();
								}

							});
						} else {
							AbsoluteLayout.SetLayoutBounds(
							selectedEditItem,
							new Rectangle(
							itemX
							, itemY
							, itemWidth
							, itemHeight)
							);
							UpdateItemsSource();
						}


					} else {
						// Commits the view's layout position plus its running translation, in item
						// units.
						double itemX = (selectedEditItem.X + selectedEditItem.TranslationX) / selectedEditItem.TemplateItemData.DisplayScale;
						double itemY = (selectedEditItem.Y + selectedEditItem.TranslationY) / selectedEditItem.TemplateItemData.DisplayScale;
						double itemWidth = selectedEditItem.Width / selectedEditItem.TemplateItemData.DisplayScale;
						double itemHeight = selectedEditItem.Height / selectedEditItem.TemplateItemData.DisplayScale;

						var sizeCheckPoint = GestureManager.GetRotatedPoint(itemX
						, itemY
						, itemWidth
						, itemHeight
						, selectedEditItem.Rotation);

						bool sizeResult = SnsIconCollisionCheck(sizeCheckPoint);

						// An overlap involving an SNS icon puts the item back at its pre-move
						// position; in both outcomes the translation is zeroed because the offset
						// is now either discarded or in the bounds.
						if (sizeResult) {
							AbsoluteLayout.SetLayoutBounds(
							selectedEditItem,
							new Rectangle(
							selectedEditItem.X / selectedEditItem.TemplateItemData.DisplayScale
							, selectedEditItem.Y / selectedEditItem.TemplateItemData.DisplayScale
							, itemWidth
							, itemHeight)
							);
							selectedEditItem.TranslationX = 0;
							selectedEditItem.TranslationY = 0;
							UpdateItemsSource();
							Application.Current.MainPage.DisplayAlert("", "SNSアイコンは他のアイテムと重ねることができません", "閉じる");
						} else {
							AbsoluteLayout.SetLayoutBounds(
							selectedEditItem,
							new Rectangle(
							(selectedEditItem.X + selectedEditItem.TranslationX) / selectedEditItem.TemplateItemData.DisplayScale
							, (selectedEditItem.Y + selectedEditItem.TranslationY) / selectedEditItem.TemplateItemData.DisplayScale
							, selectedEditItem.Width / selectedEditItem.TemplateItemData.DisplayScale
							, selectedEditItem.Height / selectedEditItem.TemplateItemData.DisplayScale)
							);
							selectedEditItem.TranslationX = 0;
							selectedEditItem.TranslationY = 0;
							UpdateItemsSource();
						}
					}
					// Clears both mode flags and the touch point for every ending pan, including
					// card pans.
					PanEndTask();
					break;
			}
		}
		/// <summary>
		/// Builds a new collection in child order; selected views get their data updated from the
		/// selected view's bounds, image and caution flag. Assigning the new collection to
		/// ItemsSource triggers the full rebuild in the PropertyChanged handler.
		/// </summary>
		private void UpdateItemsSource() {
			ObservableCollection<EditTemplateItem> editTemplateItems = new ObservableCollection<EditTemplateItem>();
			foreach (EditTemplateItemView editTemplateItemView in TemplateItemDrawView.Children) {
				if (editTemplateItemView.IsSelected) {
					editTemplateItemView.TemplateItemData.Width = selectedEditItem.Bounds.Width;
					editTemplateItemView.TemplateItemData.Height = selectedEditItem.Bounds.Height;
					editTemplateItemView.TemplateItemData.X = selectedEditItem.Bounds.X;
					editTemplateItemView.TemplateItemData.Y = selectedEditItem.Bounds.Y;
					editTemplateItemView.TemplateItemData.Image = selectedEditItem.ImageSource;
					editTemplateItemView.TemplateItemData.CautionVisible = selectedEditItem.CautionVisible;
				}
				editTemplateItems.Add(editTemplateItemView.TemplateItemData);
			}

			ItemsSource = editTemplateItems;
		}

		/// <summary>
		/// Corner overflows are tested before single edges, so an item out on both left and top
		/// gets 5, not 1. Example with a 300-wide card: x -5, y 10 and width 50 give 1; x 280 and
		/// width 50 give 3 because 330 exceeds 300.
		/// </summary>
		private int CheckBleedLineOut(double x, double y, double width, double height) {
			if (x < 0 && y < 0) { return 5; }//左端＆上端　交差からはみ出す
			if (y < 0 && (BaseDesign.Width < x + width)) { return 6; }//上端　＆右端交差からはみ出す
			if ((BaseDesign.Width < x + width) && BaseDesign.Height < y + height) { return 7; }//右端　＆下端交差からはみ出す
			if (BaseDesign.Height < y + height && x < 0) { return 8; }//下端　＆左端交差からはみ出す
			if (x < 0) { return 1; }//左端からはみ出す
			if (y < 0) {
				return 2;
			}//上端からはみ出す

			if (BaseDesign.Width < x + width) { return 3; }//右端からはみ出す
			if (BaseDesign.Height < y + height) { return 4; }//下端からはみ出す

			return 0;
		}
		/// <summary>
		/// Returns true if any other unselected, non-picture item overlaps the given corners while
		/// either it or the selected item is an SNS icon. Full containment of the selected item
		/// within the other's x and y extents is tested first, then
		/// MultipleFileCommonProcess.CollisionCheck.
		/// </summary>
		private bool SnsIconCollisionCheck(List<Point> checkRotatePoint) {
			foreach (EditTemplateItemView editTemplateItemView in TemplateItemDrawView.Children) {
				if (editTemplateItemView.TemplateItemData.Type != ItemType.Picture) {
					if (!editTemplateItemView.IsSelected) {
						if (selectedEditItem.TemplateItemData.SnsFlag || editTemplateItemView.TemplateItemData.SnsFlag) {
							double minX = checkRotatePoint.Min(w => w.X);
							double minY = checkRotatePoint.Min(w => w.Y);
							double maxX = checkRotatePoint.Max(w => w.X);
							double maxY = checkRotatePoint.Max(w => w.Y);

							// The other item is converted to item units the same way as the
							// checked corners, so both sets are compared in one coordinate space.
							var otherItemRotatePoint = GestureManager.GetRotatedPoint(editTemplateItemView.X / editTemplateItemView.TemplateItemData.DisplayScale
							, editTemplateItemView.Y / editTemplateItemView.TemplateItemData.DisplayScale
							, editTemplateItemView.Width / editTemplateItemView.TemplateItemData.DisplayScale
							, editTemplateItemView.Height / editTemplateItemView.TemplateItemData.DisplayScale
							, editTemplateItemView.Rotation);


							if (minX >= otherItemRotatePoint.Min(w => w.X)) {
								if (maxX <= otherItemRotatePoint.Max(w => w.X)) {
									if (minY >= otherItemRotatePoint.Min(w => w.Y)) {
										if (maxY <= otherItemRotatePoint.Max(w => w.Y)) {
											return true;
										}
									}
								}
							}

							if (MultipleFileCommonProcess.CollisionCheck(checkRotatePoint, otherItemRotatePoint)) {
								return true;
							}
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Returns 1 for empty text without any network call, 2 when the request, the reply parsing
		/// or the image download fails, and 0 after setting the new image path and caution flag on
		/// the selected view.
		/// </summary>
		private async Task<int> GetNewSizeTextImage(double newWidth, double newHeight) {
			//通信してサイズ調整
			ReqCreateObjectImage reqCreateObjectImage = new ReqCreateObjectImage();
			reqCreateObjectImage.width = newWidth;
			reqCreateObjectImage.height = newHeight;
			reqCreateObjectImage.textType = selectedEditItem.TemplateItemData.TextRowType;
			reqCreateObjectImage.fontSize = (int)selectedEditItem.TemplateItemData.FontSize;
			reqCreateObjectImage.fontId = selectedEditItem.TemplateItemData.FontId;
			reqCreateObjectImage.fillColorId = selectedEditItem.TemplateItemData.TextColorID;
			reqCreateObjectImage.positionId = selectedEditItem.TemplateItemData.TextPositionID;
			reqCreateObjectImage.text = selectedEditItem.TemplateItemData.Text;
			reqCreateObjectImage.relativeCharacterColorId = selectedEditItem.TemplateItemData.TextEdgeColorID;

			if (string.IsNullOrEmpty(reqCreateObjectImage.text)) {
				return 1;
			}

			// relativeCharacter is 1 unless TextDecorationType is 1, which sends 0.
			reqCreateObjectImage.relativeCharacter = 1;
			if (selectedEditItem.TemplateItemData.TextDecorationType == 1) {
				reqCreateObjectImage.relativeCharacter = 0;
			}

			// The card counts as vertical only when BaseDesign is taller than it is wide; equal
			// sides send horizontal.
			reqCreateObjectImage.cardDirection = (int)AppConst.DirectionCard.Horizontal;
			if (BaseDesign.Width < BaseDesign.Height) {
				reqCreateObjectImage.cardDirection = (int)AppConst.DirectionCard.Vertical;
			}

			string result = await APIManager.Post(APIManager.GetNorvivelAPI(APIManager.NorvivelAPIName.CreateObjectImage), reqCreateObjectImage);

			RespCreateObjectImage resp = null;
			try {
				// A reply that cannot be parsed leaves resp null, which the check below treats as
				// failure.
				resp = Newtonsoft.Json.JsonConvert.DeserializeObject<RespCreateObjectImage>(result);
			} catch (Exception) {
			}

			// An unreadable reply, or one without data, counts as a failed request.
			if (resp?.Status == APIManager.APIStatus.Succeeded && resp.Data != null) {
				//ファイル保存
				string filePath = ContentsManager.GetContentsPath(AppDataFolders.tempTextImage) + "/" + Guid.NewGuid().ToString() + ".png";
				if (!await HttpManager.DownloadWebImageFile(resp.Data.ImageUrl, filePath)) {
					return 2;
				}
				selectedEditItem.ImageSource = filePath;
				// The caution marker is shown when the service reports the text is not in range.
				selectedEditItem.CautionVisible = !resp.Data.InRange;
				return 0;
			}
			return 2;
		}
		/// <summary>
		/// Ends any pan mode; called at every pan completion, and a second time on the SNS-overlap
		/// resize path.
		/// </summary>
		private void PanEndTask() {
			ItemSizeChangeMode = false;
			IsItemMove = false;
			TouchPointReset();

		}
		private void UpdateSizeEditImgScale() {
			foreach (EditTemplateItemView editTemplateItemView in TemplateItemDrawView.Children) {
				editTemplateItemView.ViewScale = SizeEditImgScale;
			}

		}
		/// <summary>
		/// Inverse of the current zoom, e.g. Content.Scale 2 gives 0.5; used to turn screen
		/// distances into unscaled layout units.
		/// </summary>
		private double SizeEditImgScale {
			get {
				return 1 / this.Content.Scale;
			}
		}
		/// <summary>
		/// ItemsSource binds two-way so collections assigned by UseItemsSource flow back to the
		/// bound source; the other properties are one-way. UseTouchEvent and DotFrameVisible
		/// default to true, the rest to false or null.
		/// </summary>
		public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create("ItemsSource", typeof(IEnumerable<EditTemplateItem>), typeof(MeishiView), null, BindingMode.TwoWay, null, null, null, null);
		public static readonly BindableProperty UseTouchEventProperty = BindableProperty.Create("UseTouchEvent", typeof(bool), typeof(MeishiView), true, BindingMode.OneWay, null, null, null, null, null);
		public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create("SelectedItem", typeof(EditTemplateItem), typeof(MeishiView), null, BindingMode.OneWay, null, null, null, null);
		public static readonly BindableProperty DotFrameVisibleProperty = BindableProperty.Create("DotFrameVisible", typeof(bool), typeof(MeishiView), true, BindingMode.OneWay, null, null, null, null);
		public static readonly BindableProperty PictureRegionFlagProperty = BindableProperty.Create("PictureRegionFlag", typeof(bool), typeof(MeishiView), false, BindingMode.OneWay, null, null, null, null);
		public static readonly BindableProperty IsCheckedUseBleedLineProperty = BindableProperty.Create("IsCheckedUseBleedLine", typeof(bool), typeof(MeishiView), false, BindingMode.OneWay, null, null, null, null);
		public static readonly BindableProperty CardEditPageFlgProperty = BindableProperty.Create("CardEditPageFlg", typeof(bool), typeof(MeishiView), false, BindingMode.OneWay, null, null, null, null);
		public static readonly BindableProperty SelectedItemAngleChangeCommandProperty = BindableProperty.Create("SelectedItemAngleChangeCommand", typeof(global::Xamarin.Forms.Command), typeof(MeishiView), null, BindingMode.OneWay, null, null, null, null);

		/// <summary>
		/// Loads the XAML and then looks up each named element into its field.
		/// </summary>
		private void InitializeComponent() => __InitComponentRuntime();

		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private void __InitComponentRuntime() {
			global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(MeishiView));
			Board = this.FindByName<global::Xamarin.Forms.AbsoluteLayout>("Board");
			BaseDesign = this.FindByName<global::FFImageLoading.Forms.CachedImage>("BaseDesign");
			BackGroundPicture = this.FindByName<global::Xamarin.Forms.Image>("BackGroundPicture");
			FrameDesign = this.FindByName<global::FFImageLoading.Forms.CachedImage>("FrameDesign");
			CuttingPathFrame = this.FindByName<global::Xamarin.Forms.Frame>("CuttingPathFrame");
			CutLineMask1 = this.FindByName<global::Xamarin.Forms.BoxView>("CutLineMask1");
			CutLineMask2 = this.FindByName<global::Xamarin.Forms.BoxView>("CutLineMask2");
			CutLineMask3 = this.FindByName<global::Xamarin.Forms.BoxView>("CutLineMask3");
			CutLineMask4 = this.FindByName<global::Xamarin.Forms.BoxView>("CutLineMask4");
			MeishiBoard = this.FindByName<global::MinnanoMeishi.CustomFrame>("MeishiBoard");
			DesignLine = this.FindByName<global::MinnanoMeishi.DashedBorderFrame>("DesignLine");
			GestureView = this.FindByName<global::MinnanoMeishi.TapGestureView>("GestureView");
			TemplateItemDrawView = this.FindByName<global::Xamarin.Forms.AbsoluteLayout>("TemplateItemDrawView");
		}
	}
}
#pragma warning restore
