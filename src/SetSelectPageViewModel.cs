/*
 * Backs the card picker. It loads the user's cards with their front and back CardBase. When mixFlg
 * is false, a tap adds the card to the cart and closes the picker; when it is true, a tap toggles
 * the card in a numbered selection. SelectedCount is shared with CreateSetPageViewModel, which
 * lowers it on deletion. ToolbarCmd turns the selection into rows of a new CreateSetPageViewModel,
 * reusing earlier counts and spreading the rest of the set size over new rows. That page's EditCmd
 * writes its rows back through CreateSetPageList, which in non-modal mode rebuilds the list with
 * those cards preselected.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace MinnanoMeishi
{
    public class SetSelectPageViewModel : ViewModelBase
    {

        #region ローカル変数定義
        /// <summary>
        /// Chooses close or back navigation and gates the description alert in OnEntry. When false,
        /// it also lets CreateSetPageList preselect cards.
        /// </summary>
        private bool isModal;
        /// <summary>
        /// Passed on to CreateSetPageViewModel, where 0 means the set is new.
        /// </summary>
        private int setId;
        /// <summary>
        /// Limits the description alert to one showing per view model instance.
        /// </summary>
        private bool isAlertDisplayed;
        /// <summary>
        /// True for set building, where taps toggle the selection and the toolbar is active. False
        /// for picking a single card into the cart.
        /// </summary>
        private bool mixFlg;
        private bool labelVisible;
        private ObservableCollection<CardListItem> cardItemsSource;
        /// <summary>
        /// Rows handed back from the set screen. GetMyCardData reads them for preselection, and
        /// ToolbarCmd reads them for earlier counts.
        /// </summary>
        private ObservableCollection<CreateSetPageViewModel.ListItem> createSetPageList;
        /// <summary>
        /// The number of selected cards. After it is incremented, it is also the SelectNumber the
        /// next selected card gets. CreateSetPageViewModel lowers it when it deletes a row, and
        /// UpdateSelectNumber never changes it.
        /// </summary>
        public int SelectedCount = 0;
        #endregion


        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SetSelectPageViewModel(bool _mixFlg,bool _isModal = true,int _setId = 0)
        {
            //値を初期化
            isModal = _isModal;
            setId = _setId;
            //ヘッダー関連の値の初期化
            if (isModal)
            {
                // Makes the same close-or-back choice as CreateSetPageViewModel, keyed on isModal.
                NavIcon = "icon_close.png";
                NavCmd = new Command(() =>
                {
                    ProcessManager.CanInvoke(() =>
                {
                    PageManager.PopModalAsync();
                    });
                });
            }
            else
            {
                NavIcon = "nav_back_img.png";
                NavCmd = new Command(() =>
                {
                    ProcessManager.CanInvoke(() =>
                {
                    PageManager.PopAsync();
                    });
                });
            }

            mixFlg = _mixFlg;

            // Runs after isModal is assigned, because the preselection in GetMyCardData depends on it.
            GetMyCardData();
        }

        /// <summary>
        /// The alert appears only on modal screens, only until the user ticks its checkbox (stored
        /// in DeviceInfoManager, so it holds across instances), and only once per instance through
        /// isAlertDisplayed.
        /// </summary>
        public override void OnEntry()
        {
            base.OnEntry();
            //モーダル表示の場合のみ名刺選択画面での説明表示
            if (isModal && !DeviceInfoManager.Instance.SetDescriptionAlertChecked && !isAlertDisplayed)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var view = new SetDescriptionAlertView();
                    var service = DependencyService.Get<IModalViewService>();
                    await service.Show(view);
                    // Ticking the box before OK stores the choice, so later entries skip the
                    // alert. OK then closes the modal view through the service.
                    view.ButtonOK.Clicked += async (_sender, _arg) =>
                    {
                        if (view.IsChecked)
                        {
                            DeviceInfoManager.Instance.SetDescriptionAlertChecked = true;
                        }
                        await service.Done();
                    };
                    isAlertDisplayed = true;
                });

            }
        }
        #endregion

        #region 名刺選択画面
        /// <summary>
        /// 自分の名刺
        /// </summary>
        private void GetMyCardData()
        {
            // Builds a fresh collection on each call and replaces CardItemsSource, so selections
            // made by taps are not carried over. Only cards found in CreateSetPageList come back
            // selected, and only when the screen is not modal.
            var itemsSource = new ObservableCollection<CardListItem>();
            var man = new CardBaseManager();
            var cards = new CardManager().GetItems(true);
            var i = 1;
            foreach (var card in cards)
            {
                var modelCart = new CardListItem();
                modelCart.Card = card;
                //Frontの名刺（CardBase）
                var cardbase = man.GetItemsCardId(card.ID);
                // When a card has several CardBase entries of one type, the last one is used. Type
                // 1 becomes the front and type 2 the back, and either may be null.
                var cardBaseFront = cardbase.Where(w => w.Type == 1).LastOrDefault();
                var cardBaseBack = cardbase.Where(w => w.Type == 2).LastOrDefault();
                modelCart.FrontCardBase = cardBaseFront;
                modelCart.BackCardBase = cardBaseBack;
                //セットにすでに入っていたらそのまま
                var listItem = CreateSetPageList?.FirstOrDefault(w => w.CardID == card.ID);
                if(!isModal && listItem != null)
                {
                    modelCart.IsSelected = true;
                    modelCart.SelectNumber = CreateSetPageList.IndexOf(listItem) + 1;
                    SelectedCount = i;
                    i++;
                }
                
                itemsSource.Add(modelCart);
            }
            // The empty-state label shows only when the user has no cards.
            CardItemsSource = itemsSource;
            //ない場合の表示
            if(CardItemsSource.Count < 1)
            {
                LabelVisible = true;
            }
            else
            {
                LabelVisible = false;
            }
            
        }

        /// <summary>
        /// Renumbers every card with a nonzero SelectNumber to 1..n, keeping their current order
        /// and closing gaps. Numbers 1, 3, 4 left after number 2 is removed become 1, 2, 3. Callers
        /// adjust SelectedCount themselves.
        /// </summary>
        public void UpdateSelectNumber()
        {
            var _cards = CardItemsSource.Where(w => w.SelectNumber != 0).OrderBy(o => o.SelectNumber).ToList();
            var num = 1;
            foreach (var crd in _cards)
            {
                crd.SelectNumber = num;
                num++;
            }


        }


        #region コマンド項目
        /// <summary>
        /// Cellタップ時の処理
        /// </summary>
        public Command ItemTappedCmd
        {
            // Ignores a tap whose argument is not an ItemTappedEventArgs carrying a CardListItem.
            get { return new Command((obj) =>
            {
                var itemTappedEventArgs = obj as ItemTappedEventArgs;
                if (itemTappedEventArgs == null)
                {
                    return;
                }

                var model = itemTappedEventArgs.Item as CardListItem;
                if (model == null)
                {
                    return;
                }
                ProcessManager.CanInvoke(() =>
                {
                    if (mixFlg)//セットに入れる場合
                    {
                        // Deselecting clears the card's number and renumbers the rest; selecting
                        // appends the card at the end. With cards numbered 1, 2, 3, tapping number
                        // 2 leaves 1, 2 and SelectedCount 2, and the next tapped card becomes 3.
                        if (model.IsSelected)
                        {
                            //選択済みならセットしなおす
                            SelectedCount = SelectedCount - 1;
                            model.SelectNumber = 0;
                            model.IsSelected = false;
                            UpdateSelectNumber();
                        }
                        else
                        {
                            //選択されたかどうか
                            SelectedCount = SelectedCount + 1;
                            model.SelectNumber = SelectedCount;
                            model.IsSelected = true;
                        }

                        ProcessManager.OnComplete();
                    }
                    else
                    {
                        //通常モードだったらそのまま遷移
                        MultipleFileCommonProcess.CardAddCart(model.Card.ID);
                        // Outside set mode, a tap adds the card to the cart and closes the picker.
                        PageManager.PopModalAsync();
                    }

                });
            }); }
        }
        #endregion
        #endregion
        /// <summary>
        /// 表示する名刺がない場合の表示
        /// </summary>
        public bool LabelVisible
        {
            // Raises the notice only when the value actually changes.
            set
            {
                if (this.labelVisible != value)
                {
                    this.labelVisible = value;
                    OnPropertyChanged("LabelVisible");
                }
            }

            get
            {
                return this.labelVisible;
            }
        }

        /// <summary>
        /// 名刺ValuesourceのObservableCollection
        /// </summary>
        public ObservableCollection<CardListItem> CardItemsSource
        {
            set
            {
                cardItemsSource = value;

                OnPropertyChanged("CardItemsSource");
            }
            get
            {
                return this.cardItemsSource;
            }
        }

        /// <summary>
        /// セット詳細画面から編集に来た場合の受け渡し用
        /// </summary>
        public ObservableCollection<CreateSetPageViewModel.ListItem> CreateSetPageList
        {
            set
            {
                // Stored before the rebuild because GetMyCardData reads this property. A modal
                // screen keeps its current list and selection.
                createSetPageList = value;
                // The set's edit screen hands its rows in: the picker starts with exactly those cards.
                if (!isModal)
                {
                    GetMyCardData();
                }

                OnPropertyChanged("CreateSetPageList");
            }
            get
            {
                return this.createSetPageList;
            }
        }
        #region ヘッダーのボタン表示制御
        /// <summary>
        /// ヘッダーのコマンド
        /// </summary>
        public Command NavCmd { get; set; }
        public string NavIcon { get; set; }
        #endregion

        #region ツールバー
        #region コマンド項目
        /// <summary>
        /// Fullボタンタップ時の処理
        /// </summary>
        public Command ToolbarCmd
        {
            get
            {
                return new Command(() =>
                {
                    // Does nothing unless mixFlg is set.
                    if (mixFlg)
                    {
                        ProcessManager.CanInvoke(() =>
                        {
                            // Passing this lets the set screen's delete command unselect cards
                            // here.
                            var vm = new CreateSetPageViewModel(false,setId,this);
                            //選択したリストをこれに当てはめればOK
                            vm.ItemsSource = new ObservableCollection<CreateSetPageViewModel.ListItem>();
                            //合計枚数でPickerDataを作成する
                            var sumCount = Constants.CardNumberInSet;

                            // Rows follow CardItemsSource order, not SelectNumber order. Each row
                            // is wired to vm's own update and delete commands. Its thumbnails and
                            // orientation are read from FrontCardBase and BackCardBase.
                            foreach (var value in this.CardItemsSource)
                            {
                                if (value.IsSelected)
                                {
                                    var reValue = new CreateSetPageViewModel.ListItem()
                                    {
                                        CardID = value.Card.ID,
                                        FrontThumbnail = value.FrontCardBase.ThumbnailImagePath,
                                        BackThumbnail = value.BackCardBase.ThumbnailImagePath,
                                        Orientation = value.FrontCardBase.CardDirection,
                                        UpdateOrderCmd = vm.UpdateOrderCountCmd,
                                        DeleteItemsSourceCmd = vm.DeleteItemsSourceCmd

                                    };
                                  
                                    //もし、SelectedがNULLでなければ通過してきている時なのでそちらを
                                    if (this.CreateSetPageList != null && this.CreateSetPageList.Count > 0)
                                    {
                                        // A card that already had a row keeps its earlier count,
                                        // looked up by Amount because pickerItem's index equals
                                        // Amount. That count is taken off the budget left for new
                                        // cards: 40 minus earlier counts of 15 and 10 leaves 15.
                                        var listItem = this.CreateSetPageList
                                            .Where(w => w.CardID == value.Card.ID)
                                            .LastOrDefault();
                                        if (listItem != null)
                                        {
                                            reValue.PickerItem = vm.pickerItem;
                                            reValue.SelectedPickerData = vm.pickerItem[listItem.SelectedPickerData.Amount];
                                            //すでに選択済みの値がある場合はこちらを反映する
                                            sumCount = sumCount - listItem.SelectedPickerData.Amount;
                                        }
                                    }
                                    
                                    vm.ItemsSource.Add(reValue);
                                }
                   
                            }
                            //最低限１枚以上にならない場合は入れない数字をセットする
                            var noExtItems = vm.ItemsSource.Where(w => w.PickerItem == null).ToList();
                            if(noExtItems != null && noExtItems.Count > 0)
                            {
                                // Even share of the remaining budget.
                                var evenShare = sumCount / noExtItems.Count;
                                // i is the 1-based position among the new rows and is used to spot
                                // the last one.
                                var i = 1;
                                foreach (var val in noExtItems)
                                {

                                    if (val.PickerItem != null)
                                    {
                                        i++;
                                        continue;
                                    }
                                    val.PickerItem = vm.pickerItem;
                                    // The last new item takes whatever budget is left, so the
                                    // total reaches the set size. For example, with a budget of 40
                                    // and 3 new cards, evenShare is 13; the first two get 13 each and
                                    // the last gets 14. If the budget is already used up, the last
                                    // item still gets 1.
                                    if (i >=noExtItems.Count)
                                    {
                                        
                                        if (sumCount <= 0)
                                        {
                                            val.SelectedPickerData = vm.pickerItem[1];
                                        }
                                        else
                                        {
                                            // sumCount starts at the set size and only decreases,
                                            // so it never exceeds the set size and this index
                                            // stays inside pickerItem.
                                            val.SelectedPickerData = vm.pickerItem[sumCount];
                                        }
                                        sumCount = sumCount - sumCount;
                                    }
                                    else
                                    {
                                        // evenShare is 0 when the budget is smaller than the
                                        // number of new rows, and each of those rows then gets 1.
                                        // With a budget of 2 and 3 new cards, the first two get 1
                                        // each and the budget reaches 0. The last row also gets 1,
                                        // so the total is one over and the set screen asks for one
                                        // fewer.
                                        if (evenShare > 0)
                                        {
                                            val.SelectedPickerData = vm.pickerItem[evenShare];
                                        }
                                        else
                                        {
                                            val.SelectedPickerData = vm.pickerItem[1];
                                        }
                                        // Each non-last row takes its amount off the budget, so
                                        // the last row sees only what is left.
                                        sumCount = sumCount - val.SelectedPickerData.Amount;
                                    }
                                    i++;
                                }
 
                            }
                            

                            // A row's setter counts only the rows added before it, so the total is taken again.
                            vm.UpdateOrderCountCmd.Execute(null);
                            //セットの編集画面に必要な情報をいれる
                            double scrollViewHeights = 0;
                            // Computes the same capped sum of row heights as
                            // CreateSetPageViewModel's delete command.
                            foreach(var value in vm.ItemsSource)
                            {
                                scrollViewHeights = scrollViewHeights + value.CellHeight;
                            }
                            if (scrollViewHeights >= vm.MaxListHeight)
                            {
                                vm.ListHeight = vm.MaxListHeight;
                            }
                            else
                            {
                                vm.ListHeight = scrollViewHeights;
                            }
                            
                            // Hands vm's rows back through CreateSetPageList, which rebuilds this
                            // list with preselection when this screen is not modal. It then pops
                            // the set page.
                            vm.EditCmd = new Command(() =>
                            {
                                ProcessManager.CanInvoke(() =>
                                {
                                    this.CreateSetPageList = vm.ItemsSource;
                                    PageManager.PopAsync();
                                });
                            });

                            // vm was created non-modal, so the set page's navigation button pops
                            // the stack rather than closing a modal.
                            PageManager.PushAsync<CreateSetPage>(vm);

                        });
                    }
                });
            }
        }
        /// <summary>
        /// Fullテキスト（セット作成時のみ表示）
        /// </summary>
        public string ToolberText
        {
            // The confirm label appears only in set mode, matching ToolbarCmd, which acts only
            // then.
            get
            {
                if (mixFlg)
                {
                    return "決定";
                }
                else
                {
                    return "";
                }
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// カード一覧のItemSourceで使うCell用Model ビューモデルにもいれておく
        /// </summary>
        public class CardListItem : ViewModelBase
        {
            #region プロパティ
            public Card Card { get; set; }
            /// <summary>
            /// 名刺viewにっ表示する情報を入れる
            /// </summary>
            public CardBase FrontCardBase { get; set; }

            public CardBase BackCardBase { get; set; }

            /// <summary>
            /// 0 means unselected; UpdateSelectNumber and ItemTappedCmd rely on that.
            /// </summary>
            private int selectNumber = 0;
            /// <summary>
            /// セットに入れた時の順番
            /// </summary> 
            public int SelectNumber
            {
                set
                {
                    selectNumber = value;
                    this.OnPropertyChanged("SelectNumber");
                }
                get
                {
                    return selectNumber;
                }
            }

            private bool isSelected = false;
            /// <summary>
            /// セットに入っているかどうか
            /// </summary> 
            public bool IsSelected
            {
                // Also notifies SelectedMaskVisible, so bindings under that name refresh together
                // with the selection.
                set
                {
                    isSelected = value;
                    this.OnPropertyChanged("IsSelected");
                    this.OnPropertyChanged("SelectedMaskVisible");
                }
                get
                {
                    return isSelected;
                }
            }
            /// <summary>
            /// 名刺の幅 初期値は長辺 2は短辺
            /// </summary> 
            public double CardWidth
            {
                // A vertical card uses the short side for its width, and any other direction uses
                // the long side. Both are scaled by DisplaySizeManager.WidthScale, and
                // FrontCardBase must be set.
                get
                {
                    if (FrontCardBase.CardDirection == (int)AppConst.DirectionCard.Vertical)
                    {
                        return MeishiSizeManager.TopPageThumbnailShortSideSize * DisplaySizeManager.WidthScale;
                    }
                    else //長辺
                    {
                        return MeishiSizeManager.TopPageThumbnailLongSideSize * DisplaySizeManager.WidthScale;
                    }

                }
            }
            /// <summary>
            /// 名刺の高さ 初期値は長辺 1は短辺
            /// </summary>
            public double CardHeight
            {
                get
                {
                    // Mirrors CardWidth: a horizontal card uses the short side for its height, and
                    // any other direction uses the long side.
                    if (FrontCardBase.CardDirection == (int)AppConst.DirectionCard.Horizontal)
                    {
                        return MeishiSizeManager.TopPageThumbnailShortSideSize * DisplaySizeManager.WidthScale;
                    }
                    else //長辺
                    {
                        return MeishiSizeManager.TopPageThumbnailLongSideSize * DisplaySizeManager.WidthScale;
                    }

                }
            }
            #endregion
        }
    }

}
