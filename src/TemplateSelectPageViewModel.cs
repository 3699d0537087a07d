/*
 * Runs a card template picker for either the front or the back of a card, in one of four modes
 * held in templateType: Front, Back, FrontEdit and BackEdit. Each constructor records the mode and
 * context, then SetData loads categories and public templates on a background task and publishes a
 * flat TemplateItemsSource plus a CtgItemsSource category bar. Tapping a category scrolls the
 * template list through TemplateListScrollToCmd, and GetCenterItemCtgIndex maps the scroll
 * position back to a highlighted category. TmpSelecteCmd opens a preview that carries DecisionCmd
 * and remembers the previewed item. DecisionCmd reads that remembered item, builds front and back
 * templates with their item collections, and pushes the next page for the mode.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace MinnanoMeishi
{
	public class TemplateSelectPageViewModel : ViewModelBase
	{
		/// <summary>
		/// Context of the card being edited, supplied only by the edit constructor; in Front and
		/// Back modes these stay null.
		/// </summary>
		FrontTemplate editFrontTemplate;
		BackTemplate editBackTemplate;
		ObservableCollection<EditTemplateItem> editFrontItemsSource = null;
		ObservableCollection<EditTemplateItem> editBackItemsSource = null;
		int editCardId = 0;
		List<string> deleteFileList = null;

		/// <summary>
		/// A TemplateType value cast to int; it picks the branch taken in SetData, CtgViewUpdate,
		/// GetCenterItemCtgIndex and DecisionCmd.
		/// </summary>
		int templateType = 0;
		/// <summary>
		/// In Back mode this is the Template chosen on the previous page; FrontEdit fills it in
		/// DecisionCmd; in Front mode it is null.
		/// </summary>
		Template selectedFrontTemplate = null;
		/// <summary>
		/// Holds only public templates once SetData's background task has loaded them, and stays
		/// null until then.
		/// </summary>
		public List<Template> templateList = null;

		/// <summary>
		/// Set by TmpSelecteCmd in the front modes and read by DecisionCmd to look the Template up
		/// again.
		/// </summary>
		int selectedFrontTemplateId;
		/// <summary>
		/// The previewed back item in the back modes; it may be the "no back" placeholder built in
		/// SetData.
		/// </summary>
		TemplateBase selectedBackTmpItem;

		/// <summary>
		/// Constructor for the new-card flow: Front mode with no template, or Back mode with the
		/// Template picked for the front.
		/// </summary>
		public TemplateSelectPageViewModel(int _templateType, Template _selectedFrontTemplate = null)
		{
			templateType = _templateType;
			selectedFrontTemplate = _selectedFrontTemplate;
			// 表面または裏面が選択されている文言
			if (templateType == (int)TemplateType.Front)
			{
				LabelTxt = "おもて";
			}
			else
			{
				LabelTxt = "うら";
			}

			// Returns before the lists are filled, because SetData finishes its work on a
			// background task.
			SetData();
		}

		/// <summary>
		/// Constructor for editing an existing card; only FrontEdit and BackEdit set LabelTxt here.
		/// </summary>
		public TemplateSelectPageViewModel(int _templateType, FrontTemplate _frontTemplate, BackTemplate _backTemplate, ObservableCollection<EditTemplateItem> _frontItemsSource, ObservableCollection<EditTemplateItem> _backItemsSource, int _editCardId, List<string> _deleteFileList = null)
		{
			templateType = _templateType;
			if (templateType == (int)TemplateType.FrontEdit)
			{
				LabelTxt = "おもて";
			}
			else if (templateType == (int)TemplateType.BackEdit)
			{
				LabelTxt = "うら";
			}

			editFrontTemplate = _frontTemplate;
			editBackTemplate = _backTemplate;
			editFrontItemsSource = _frontItemsSource;
			editBackItemsSource = _backItemsSource;
			editCardId = _editCardId;
			deleteFileList = _deleteFileList;
			SetData();
		}

		/// <summary>
		/// Returns the server's template list on a successful status and an empty list on any other
		/// status.
		/// </summary>
		async Task<List<Template>> GetTemplateData()
		{
			string resStr = await APIManager.Post(APIManager.GetNorvivelAPI(APIManager.NorvivelAPIName.GetTemplateData), new ReqUdid());

			var resModel = JsonConvert.DeserializeObject<RespGetTemplateData>(resStr);
			if (resModel.Status == APIManager.APIStatus.Succeeded)
			{
				return resModel.Data.TemplateList;
			}
			return new List<Template>();
		}

		/// <summary>
		/// Sets both lists to empty at once so the bindings have sources, then fetches categories
		/// and templates and builds the lists on a background task. If the category call does not
		/// succeed, both lists stay empty and templateList stays null.
		/// </summary>
		void SetData()
		{
			TemplateItemsSource = new List<TemplateBase>();
			CtgItemsSource = new List<Category>();
			var list = new List<TemplateBase>();

			Task.Run(async () =>
			{
				string resStr = await APIManager.Post(APIManager.GetNorvivelAPI(APIManager.NorvivelAPIName.GetCategoryData), new ReqUdid());

				var resModel = JsonConvert.DeserializeObject<RespGetCategoryData>(resStr);
				// カテゴリデータ取得成功
				if (resModel.Status == (int)ApiResultCode.Success)
				{
					templateList = await GetTemplateData();

					// 公開されていないテンプレートは除外
					templateList = templateList.Where(w => w.IsPublic == true).ToList();

					// Front, FrontEdit and BackEdit show every category in Priority order; only
					// Back mode builds its own reordered, filtered category list.
					if (templateType == (int)TemplateType.Front || templateType == (int)TemplateType.FrontEdit || templateType == (int)TemplateType.BackEdit)
					{
						// 裏面なしテンプレート
						if (templateType == (int)TemplateType.BackEdit)
						{
							var tmp = new TemplateBase();
							if (editFrontTemplate.CardDirection == (int)AppConst.DirectionCard.Horizontal)
							{
								tmp.ThumbnailImage = "no_back_horizontal_tmp.png";
								tmp.CardDirection = (int)AppConst.DirectionCard.Horizontal;
							}
							else
							{
								tmp.ThumbnailImage = "no_back_vertical_tmp.png";
								tmp.CardDirection = (int)AppConst.DirectionCard.Vertical;
							}
							list.Add(tmp);
						}

						// A category with no matching template still appears in the bar in these
						// modes.
						CtgItemsSource = resModel.Data.CategoryList.OrderBy(o => o.Priority).ToList();

						foreach (var category in CtgItemsSource)
						{
							// The list is grouped by category and then by template Priority. For
							// example, categories with priorities 2 and 1 put the priority-1 group
							// first, which is the order CtgViewUpdate relies on when it scrolls to
							// a category's first item.
							var tmpTemplateList = templateList.Where(w => w.CategoryId == category.ID).OrderBy(o => o.Priority).ToList();
							foreach (var template in tmpTemplateList)
							{
								// FrontEdit offers only fronts whose paired back has the direction
								// of the card's current back, and BackEdit offers only backs whose
								// direction matches the current front.
								if (templateType == (int)TemplateType.FrontEdit)
								{
									if (template.BackTemplate.CardDirection == editBackTemplate.CardDirection)
									{
										list.Add(template.FrontTemplate);
									}
								}
								else if (templateType == (int)TemplateType.BackEdit)
								{
									if (template.BackTemplate.CardDirection == editFrontTemplate.CardDirection)
									{
										list.Add(template.BackTemplate);
									}
								}
								else
								{
									list.Add(template.FrontTemplate);
								}
							}
						}
					}
					// 裏面選択
					else
					{
						// 選択された表面テンプレから対象カテゴリの裏面リストをピックアップ
						// 先頭に選択されたテンプレートを表示
						var selectedTemplateBack = templateList.Where(w => w.Id == selectedFrontTemplate.Id).FirstOrDefault();
						// Back mode order: the selected template's own back, then the placeholder,
						// then the rest of its category, then the other categories.
						list.Add(selectedTemplateBack.BackTemplate);

						var tmp = new TemplateBase();
						if (selectedFrontTemplate.FrontTemplate.CardDirection == (int)AppConst.DirectionCard.Horizontal)
						{
							tmp.ThumbnailImage = "no_back_horizontal_tmp.png";
							tmp.CardDirection = (int)AppConst.DirectionCard.Horizontal;
						}
						else
						{
							tmp.ThumbnailImage = "no_back_vertical_tmp.png";
							tmp.CardDirection = (int)AppConst.DirectionCard.Vertical;
						}
						// 無地概念
						list.Add(tmp);

						// 選択カテゴリのテンプレ
						var tmpTemplateList = templateList.Where(w => w.CategoryId == selectedTemplateBack.CategoryId).OrderBy(o => o.Priority).ToList();
						foreach (var template in tmpTemplateList)
						{
							// 選択された項目は除外する
							if (template.Equals(selectedTemplateBack)) continue;

							// カード方向で場合わけ
							if (template.BackTemplate.CardDirection == selectedFrontTemplate.FrontTemplate.CardDirection)
							{
								list.Add(template.BackTemplate);
							}
						}

						// 他のカテゴリの色一式もリストに入れる
						var ctgList = new List<Category>();
						// The selected template's category goes first in the bar whatever its
						// Priority. The others follow in Priority order, and any with no
						// direction-matching back is dropped. For example, with selected C2, C1
						// having 2 matches and C3 having 0, the bar is [C2, C1].
						var ctgListContent = resModel.Data.CategoryList.Where(w => w.ID == selectedTemplateBack.CategoryId).FirstOrDefault();
						ctgList.Add(ctgListContent);
						foreach (Category category in resModel.Data.CategoryList.OrderBy(o => o.Priority))
						{
							if (category.ID == selectedTemplateBack.CategoryId)
							{
								continue;
							}

							// 選択カテゴリ以外のテンプレ
							var tmpTemplateList2 = templateList.Where(w => w.CategoryId == category.ID).OrderBy(o => o.Priority).ToList();
							var cardCnt = 0;
							foreach (var template in tmpTemplateList2)
							{
								if (template.BackTemplate.CardDirection == selectedFrontTemplate.FrontTemplate.CardDirection)
								{
									list.Add(template.BackTemplate);
									cardCnt++;
								}
							}

							// カード方向に合うテンプレが１件以上あるのであればカテゴリ追加
							if (cardCnt > 0)
							{
								ctgList.Add(category);
							}
						}

						// カテゴリリストを差換え
						CtgItemsSource = ctgList;
					}
				}

				// Highlights the first category and hides its badge; after a failed load the count
				// is 0 and this is skipped.
				if (CtgItemsSource.Count > 0)
				{
					CtgItemsSource[0].IsSelectedColor = ColorManager.MainColor;
					CtgIsNewUpdate(CtgItemsSource[0]);
				}

				// Assigned once, at the end, so the view receives the finished list in a single
				// change notification.
				TemplateItemsSource = list;
			});
		}

		/// <summary>
		/// Hides the category's badge; SetData calls it only for the first category.
		/// </summary>
		void CtgIsNewUpdate(Category item)
		{
			item.BadgeVisible = false;
		}

		/// <summary>
		/// Clears the highlight on every category before one is set.
		/// </summary>
		void ListSelectedReset()
		{
			foreach (Category item in CtgItemsSource)
			{
				item.IsSelectedColor = Color.Transparent;
			}
		}

		/// <summary>
		/// Highlights the tapped category and scrolls to that category's lowest-Priority template.
		/// Outside Front mode the lookup also requires the template's back to have the card
		/// direction of TemplateItemsSource[0].
		/// </summary>
		void CtgViewUpdate(Category item)
		{
			ListSelectedReset();

			item.IsSelectedColor = ColorManager.MainColor;

			int ctgId = item.ID;

			Template template;
			if (templateType == (int)TemplateType.Front)
			{
				template = templateList.OrderBy(o => o.Priority).Where(w => w.CategoryId == ctgId).FirstOrDefault();
			}
			else
			{
				template = templateList.OrderBy(o => o.Priority).Where(w => w.CategoryId == ctgId && w.BackTemplate.CardDirection == TemplateItemsSource[0].CardDirection).FirstOrDefault();
			}

			// テンプレートスライド制御
			if (template != null)
			{
				if (templateType == (int)TemplateType.Front || templateType == (int)TemplateType.FrontEdit)
				{
					// IndexOf finds the entry because the list holds the very objects taken from
					// templateList; after a successful scroll the method returns and the back
					// block is skipped.
					int scrollIndex = TemplateItemsSource.IndexOf(template.FrontTemplate);
					if (scrollIndex >= 0)
					{
						TemplateListScrollToCmd?.Execute(scrollIndex);
						return;
					}
				}
			}

			if (template != null)
			{
				if (templateType == (int)TemplateType.Back || templateType == (int)TemplateType.BackEdit)
				{
					int scrollIndex = TemplateItemsSource.IndexOf(template.BackTemplate);
					if (scrollIndex >= 0)
					{
						TemplateListScrollToCmd?.Execute(scrollIndex);
					}
				}
			}
		}

		/// <summary>
		/// Takes the index of the item at the list's centre and returns its category's index in
		/// CtgItemsSource, highlighting it. It returns -1 for an empty list, an index past the end,
		/// or an item that no template matches by ID, such as the placeholder.
		/// </summary>
		public int GetCenterItemCtgIndex(int centerItemIndex)
		{
			if (TemplateItemsSource.Count < 1)
			{
				return -1;
			}

			// 最後のアイテムがモーダル表示中に消えた時に落ちないように制御
			if ((TemplateItemsSource.Count - 1) < centerItemIndex)
			{
				return -1;
			}

			var centerItem = TemplateItemsSource[centerItemIndex];

			Template template;
			if (templateType == (int)TemplateType.Front || templateType == (int)TemplateType.FrontEdit)
			{
				// Matches by ID rather than by reference, since centerItem comes from the bound
				// list.
				template = templateList.Where(w => w.FrontTemplate.ID.Equals(centerItem.ID)).FirstOrDefault();
			}
			else
			{
				template = templateList.Where(w => w.BackTemplate.ID.Equals(centerItem.ID)).FirstOrDefault();
			}

			if (template == null)
			{
				return -1;
			}

			var ctgId = template.CategoryId;
			var ctgItem = CtgItemsSource.Where(w => w.ID == ctgId).LastOrDefault();

			if (ctgItem != null)
			{
				var index = CtgItemsSource.IndexOf(ctgItem);

				// インジケーター変更
				if (!CtgItemsSource[index].IsSelectedColor.Equals(ColorManager.MainColor))
				{
					ListSelectedReset();
					CtgItemsSource[index].IsSelectedColor = ColorManager.MainColor;
				}

				return CtgItemsSource.IndexOf(ctgItem);
			}

			return -1;
		}

		/// <summary>
		/// Copies a template's design fields into a new FrontTemplate so the new card does not
		/// share the object in templateList. TemplateId and TemplateItems are not copied; callers
		/// set TemplateId and build items separately.
		/// </summary>
		FrontTemplate CreateFrontTemplate(TemplateBase templateBase)
		{
			return new FrontTemplate
			{
				ID = templateBase.ID,
				ThumbnailImage = templateBase.ThumbnailImage,
				Priority = templateBase.Priority,
				CardDirection = templateBase.CardDirection,
				BaseDesignId = templateBase.BaseDesignId,
				BaseDesignImage = templateBase.BaseDesignImage,
				FrameDesignId = templateBase.FrameDesignId,
				FrameDesignImage = templateBase.FrameDesignImage,
				BackgroundOriginalPicture = templateBase.BackgroundOriginalPicture,
				BackgroundOriginalPictureX = templateBase.BackgroundOriginalPictureX,
				BackgroundOriginalPictureY = templateBase.BackgroundOriginalPictureY,
				BackgroundOriginalPictureScale = templateBase.BackgroundOriginalPictureScale,
				BackgroundPicture = templateBase.BackgroundPicture,
				BackgroundPictureX = templateBase.BackgroundPictureX,
				BackgroundPictureY = templateBase.BackgroundPictureY,
				BackgroundPictureWidth = templateBase.BackgroundPictureWidth,
				BackgroundPictureHeight = templateBase.BackgroundPictureHeight,
				Update = templateBase.Update
			};
		}

		/// <summary>
		/// Back-side counterpart of CreateFrontTemplate, with the same copied fields and the same
		/// omissions.
		/// </summary>
		BackTemplate CreateBackTemplate(TemplateBase templateBase)
		{
			return new BackTemplate
			{
				ID = templateBase.ID,
				ThumbnailImage = templateBase.ThumbnailImage,
				Priority = templateBase.Priority,
				CardDirection = templateBase.CardDirection,
				BaseDesignId = templateBase.BaseDesignId,
				BaseDesignImage = templateBase.BaseDesignImage,
				FrameDesignId = templateBase.FrameDesignId,
				FrameDesignImage = templateBase.FrameDesignImage,
				BackgroundOriginalPicture = templateBase.BackgroundOriginalPicture,
				BackgroundOriginalPictureX = templateBase.BackgroundOriginalPictureX,
				BackgroundOriginalPictureY = templateBase.BackgroundOriginalPictureY,
				BackgroundOriginalPictureScale = templateBase.BackgroundOriginalPictureScale,
				BackgroundPicture = templateBase.BackgroundPicture,
				BackgroundPictureX = templateBase.BackgroundPictureX,
				BackgroundPictureY = templateBase.BackgroundPictureY,
				BackgroundPictureWidth = templateBase.BackgroundPictureWidth,
				BackgroundPictureHeight = templateBase.BackgroundPictureHeight,
				Update = templateBase.Update
			};
		}

		/// <summary>
		/// Returns an empty collection for null input; otherwise each item is copied field by field
		/// into a new EditTemplateItem.
		/// </summary>
		ObservableCollection<EditTemplateItem> CreateEditTemplateItemCollection(List<TemplateItemBase> templateItemBaseList)
		{
			var ret = new ObservableCollection<EditTemplateItem>();
			if (templateItemBaseList == null)
			{
				return ret;
			}

			foreach (var templateItem in templateItemBaseList)
			{
				ret.Add(new EditTemplateItem
				{
					Type = templateItem.Type,
					TextColorID = templateItem.TextColorID,
					TextDecorationType = templateItem.TextDecorationType,
					TextEdgeColorID = templateItem.TextEdgeColorID,
					FontId = templateItem.FontId,
					FontSize = templateItem.FontSize,
					TextPositionID = templateItem.TextPositionID,
					TextRowType = templateItem.TextRowType,
					TextAttribute = templateItem.TextAttribute,
					QRCodeSize = templateItem.QRCodeSize,
					StampID = templateItem.StampID,
					ShapeID = templateItem.ShapeID,
					ShapeColorID = templateItem.ShapeColorID,
					Angle = templateItem.Angle,
					X = templateItem.X,
					Y = templateItem.Y,
					Width = templateItem.Width,
					Height = templateItem.Height,
					Scale = templateItem.Scale,
					IsLock = templateItem.IsLock,
					SnsFlag = templateItem.SnsFlag
				});
			}

			return ret;
		}

		/// <summary>
		/// Set by the view and executed with an int index to scroll the template list; the
		/// null-conditional calls skip scrolling while it is unset.
		/// </summary>
		public Command TemplateListScrollToCmd { get; set; }

		/// <summary>
		/// テンプレート決定
		/// </summary>
		public Command DecisionCmd
		{
			get
			{
				// Each read of the getter creates a new Command.
				return new Command((obj) =>
				{
					ProcessManager.CanInvoke( async () =>
					{
						// Closes the preview modal before building anything or navigating.
						await DependencyService.Get<IModalViewService>().Done();

						// In Front mode, confirming a front only pushes this page again in Back
						// mode with the chosen Template; nothing is pushed if the ID is not found.
						if (selectedFrontTemplate == null && templateType == (int)TemplateType.Front)
						{
							var template = templateList.Where(w => w.FrontTemplate.ID.Equals(selectedFrontTemplateId)).FirstOrDefault();
							if (template != null)
							{
								await PageManager.PushAsync<TemplateSelectPage>(new TemplateSelectPageViewModel((int)TemplateType.Back, template));
							}
						}
						else
						{
							FrontTemplate frontTemplate;
							if (templateType == (int)TemplateType.FrontEdit)
							{
								// FrontEdit takes the design of the newly chosen template but
								// keeps the card's own front ID, with TemplateId pointing at the
								// chosen Template.
								selectedFrontTemplate = templateList.Where(w => w.FrontTemplate.ID.Equals(selectedFrontTemplateId)).FirstOrDefault();
								frontTemplate = CreateFrontTemplate(selectedFrontTemplate.FrontTemplate);
								frontTemplate.TemplateId = selectedFrontTemplate.Id;
								frontTemplate.ID = editFrontTemplate.ID;
							}
							else if (templateType == (int)TemplateType.BackEdit)
							{
								// BackEdit keeps the current front unchanged, as a new object.
								frontTemplate = new FrontTemplate
								{
									ID = editFrontTemplate.ID,
									CardDirection = editFrontTemplate.CardDirection,
									TemplateId = editFrontTemplate.TemplateId,
									BaseDesignId = editFrontTemplate.BaseDesignId,
									BaseDesignImage = editFrontTemplate.BaseDesignImage,
									FrameDesignId = editFrontTemplate.FrameDesignId,
									FrameDesignImage = editFrontTemplate.FrameDesignImage,
									BackgroundOriginalPicture = editFrontTemplate.BackgroundOriginalPicture,
									BackgroundOriginalPictureX = editFrontTemplate.BackgroundOriginalPictureX,
									BackgroundOriginalPictureY = editFrontTemplate.BackgroundOriginalPictureY,
									BackgroundOriginalPictureScale = editFrontTemplate.BackgroundOriginalPictureScale,
									BackgroundPicture = editFrontTemplate.BackgroundPicture,
									BackgroundPictureX = editFrontTemplate.BackgroundPictureX,
									BackgroundPictureY = editFrontTemplate.BackgroundPictureY,
									BackgroundPictureWidth = editFrontTemplate.BackgroundPictureWidth,
									BackgroundPictureHeight = editFrontTemplate.BackgroundPictureHeight,
									ThumbnailImage = editFrontTemplate.ThumbnailImage,
									Update = editFrontTemplate.Update
								};
							}
							else
							{
								// Back mode builds the front from the Template chosen on the
								// previous page.
								frontTemplate = CreateFrontTemplate(selectedFrontTemplate.FrontTemplate);
								frontTemplate.TemplateId = selectedFrontTemplate.Id;
							}

							BackTemplate backTemplate;
							if (templateType == (int)TemplateType.FrontEdit)
							{
								// FrontEdit keeps the card's current back, as a new object.
								backTemplate = new BackTemplate
								{
									ID = editBackTemplate.ID,
									CardDirection = editBackTemplate.CardDirection,
									TemplateId = editBackTemplate.TemplateId,
									BaseDesignId = editBackTemplate.BaseDesignId,
									BaseDesignImage = editBackTemplate.BaseDesignImage,
									FrameDesignId = editBackTemplate.FrameDesignId,
									FrameDesignImage = editBackTemplate.FrameDesignImage,
									BackgroundOriginalPicture = editBackTemplate.BackgroundOriginalPicture,
									BackgroundOriginalPictureX = editBackTemplate.BackgroundOriginalPictureX,
									BackgroundOriginalPictureY = editBackTemplate.BackgroundOriginalPictureY,
									BackgroundOriginalPictureScale = editBackTemplate.BackgroundOriginalPictureScale,
									BackgroundPicture = editBackTemplate.BackgroundPicture,
									BackgroundPictureX = editBackTemplate.BackgroundPictureX,
									BackgroundPictureY = editBackTemplate.BackgroundPictureY,
									BackgroundPictureWidth = editBackTemplate.BackgroundPictureWidth,
									BackgroundPictureHeight = editBackTemplate.BackgroundPictureHeight,
									ThumbnailImage = editBackTemplate.ThumbnailImage,
									Update = editBackTemplate.Update
								};
							}
							else
							{
								// The back modes build the back from the previewed item. The
								// placeholder's ID is not above 0, so its TemplateId is left at
								// default.
								backTemplate = CreateBackTemplate(selectedBackTmpItem);
								if (backTemplate.ID > 0)
								{
									var template = templateList.Where(w => w.BackTemplate.ID.Equals(selectedBackTmpItem.ID)).FirstOrDefault();
									backTemplate.TemplateId = template.Id;
								}

								if (templateType == (int)TemplateType.BackEdit)
								{
									// BackEdit keeps the card's own back ID.
									backTemplate.ID = editBackTemplate.ID;
								}
							}

							ObservableCollection<EditTemplateItem> frontItemsSource;
							// FrontEdit starts the front with no items, BackEdit keeps the current
							// front items, and Back mode builds them from the chosen front
							// template.
							if (templateType == (int)TemplateType.FrontEdit)
							{
								frontItemsSource = new ObservableCollection<EditTemplateItem>();
							}
							else if (templateType == (int)TemplateType.BackEdit)
							{
								frontItemsSource = editFrontItemsSource;
							}
							else
							{
								frontItemsSource = CreateEditTemplateItemCollection(selectedFrontTemplate.FrontTemplate.TemplateItems);
							}

							try
							{
								ObservableCollection<EditTemplateItem> backItemsSource;
								if (templateType == (int)TemplateType.FrontEdit)
								{
									backItemsSource = editBackItemsSource;
								}
								else if (templateType == (int)TemplateType.BackEdit)
								{
									backItemsSource = new ObservableCollection<EditTemplateItem>();
								}
								else
								{
									// In Back mode the command parameter is cast to int; 1 takes
									// the back template's items, and any other value gives an
									// empty back.
									var isBackTemplateExistItems = (int)obj;
									if (isBackTemplateExistItems == 1)
									{
										backItemsSource = CreateEditTemplateItemCollection(selectedBackTmpItem.TemplateItems);
									}
									else
									{
										backItemsSource = new ObservableCollection<EditTemplateItem>();
									}
								}

								// 編集で対処された場合
								if (templateType == (int)TemplateType.FrontEdit || templateType == (int)TemplateType.BackEdit)
								{
									// The edit modes go to CardEditPage with the card ID,
									// CardEditMode.Card and deleteFileList.
									await PageManager.PushAsync<CardEditPage>(new CardEditPageViewModel(frontTemplate, backTemplate, frontItemsSource, backItemsSource, editCardId, CardEditMode.Card, deleteFileList));
								}
								else
								{
									await PageManager.PushAsync<InputInfomationPage>(new InputInfomationPageViewModel(frontTemplate, backTemplate, frontItemsSource, backItemsSource));
								}
							}
							catch (Exception)
							{

							}
						}

						// Runs after either branch so that CanInvoke can accept the next action.
						ProcessManager.OnComplete();
					});
				});
			}
		}

		public string LabelTxt { get; set; }

		#region CtgListView 

		/// <summary>
		/// カテゴリリストのマージン（IOS）
		/// </summary>
		public double CtgListBottomMargin
		{
			get
			{
				// Uses the bottom safe-area inset on iOS and 0 on other platforms.
				return Device.RuntimePlatform == Device.iOS ? DisplaySizeManager.safeArea.Bottom : 0;
			}
		}

		/// <summary>
		/// テンプレート選択
		/// </summary>
		public Command TmpSelecteCmd
		{
			get
			{
				// Captures SelectedTmpItem before CanInvoke, because the property is cleared at
				// the end. A null selection completes at once.
				return new Command(() =>
				{
					TemplateBase selectedItem = SelectedTmpItem;

					ProcessManager.CanInvoke(async () =>
					{
						if (SelectedTmpItem == null)
						{
							ProcessManager.OnComplete();
							return;
						}
						// The preview receives DecisionCmd, which later reads the ID or item
						// stored just below.
						await DependencyService.Get<IModalViewService>().Show(new TemplatePreviewView(DecisionCmd, selectedItem, templateType));

						// 選択された値を保持
						if (templateType == (int)TemplateType.Front || templateType == (int)TemplateType.FrontEdit)
						{
							selectedFrontTemplateId = selectedItem.ID;
						}
						else
						{
							selectedBackTmpItem = selectedItem;
						}

						// Clearing the selection lets the same template be tapped again and raise
						// a change.
						SelectedTmpItem = null;
						ProcessManager.OnComplete();
					});
				});
			}
		}

		TemplateBase selectedTmpItem;
		public TemplateBase SelectedTmpItem
		{
			set
			{
				// Raises PropertyChanged only when the reference changes.
				if (selectedTmpItem != value)
				{
					selectedTmpItem = value;
					OnPropertyChanged(nameof(SelectedTmpItem));
				}
			}
			get
			{
				return selectedTmpItem;
			}
		}

		List<TemplateBase> templateItemsSource;
		/// <summary>
		/// The list is replaced rather than changed in place, so each assignment is the only
		/// notification the view gets.
		/// </summary>
		public List<TemplateBase> TemplateItemsSource
		{
			set
			{
				if (templateItemsSource != value)
				{
					templateItemsSource = value;
					OnPropertyChanged(nameof(TemplateItemsSource));
				}
			}
			get
			{
				return templateItemsSource;
			}
		}
		#endregion

		#region CategoryListView

		Category ctgSelectedItem;
		public Category CtgSelectedItem
		{
			set
			{
				if (ctgSelectedItem != value)
				{
					ctgSelectedItem = value;
					OnPropertyChanged(nameof(CtgSelectedItem));
				}
			}
			get
			{
				return ctgSelectedItem;
			}
		}

		/// <summary>
		/// テンプレートカテゴリ選択
		/// </summary>
		public Command CtgSelectedItemCmd
		{
			get
			{
				// Scrolls to the tapped category, then clears the selection so the same category
				// can be tapped again.
				return new Command(() =>
				{
					if (CtgSelectedItem == null)
					{
						return;
					}

					CtgViewUpdate(CtgSelectedItem);
					CtgSelectedItem = null;
				});
			}
		}

		List<Category> ctgItemsSource = null;
		/// <summary>
		/// SetData replaces this list whole; GetCenterItemCtgIndex and CtgViewUpdate change only
		/// its items' highlight.
		/// </summary>
		public List<Category> CtgItemsSource
		{
			set
			{
				if (ctgItemsSource != value)
				{
					ctgItemsSource = value;
					OnPropertyChanged(nameof(CtgItemsSource));
				}
			}
			get
			{
				return ctgItemsSource;
			}
		}
		#endregion
	}
}
