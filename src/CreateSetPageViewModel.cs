/*
 * Backs the screen where a set of cards is put together. Each row holds one card and a picker of
 * counts from 0 to the set size. Each accepted count change re-sums all rows into OrderCount,
 * which in turn refreshes the completion message, its color and its icon. SetSelectPageViewModel
 * builds the rows, wires each row's UpdateOrderCmd and DeleteItemsSourceCmd to this model's
 * commands, and passes itself in, so a deletion here also unselects the card there. ToolbarCmd
 * saves the rows as SetBase records, but only when the total equals Constants.CardNumberInSet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using Xamarin.Forms;


namespace MinnanoMeishi
{
    public class CreateSetPageViewModel : ViewModelBase
    {
        #region ローカル変数定義
        /// <summary>
        /// The picker screen that opened this one. When it is null, DeleteItemsSourceCmd only
        /// removes the row here and has no selection to clear.
        /// </summary>
        private SetSelectPageViewModel setSelectPageViewModel;

        //名刺枚数のピッカーデータ
        public List<PickerData> pickerItem;
        /// <summary>
        /// リストに表示する情報
        /// </summary>
        private ObservableCollection<ListItem> itemsSource;

        /// <summary>
        /// ビューの高さ
        /// </summary>
        private double listHeight;

        /// <summary>
        /// 合計枚数
        /// </summary>
        private int orderCount;
        #endregion

        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CreateSetPageViewModel(bool isModal,int setId = 0,SetSelectPageViewModel _setSelectPageViewModel = null)
        {
            // A SetId below 1 marks a new set, and ToolbarCmd then allocates an ID on save.
            // Otherwise ToolbarCmd replaces the stored rows of this ID.
            SetId = setId;
            setSelectPageViewModel = _setSelectPageViewModel;
            //ヘッダー関連の値の初期化
            if (isModal)
            {
                // A modal screen gets a close icon and pops the modal stack; otherwise a back icon
                // pops the navigation stack.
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
            //リストMAX値を取得
            //全体の縦幅－トータル表示－名刺選択までの余白－ガイドライン表示
            MaxListHeight = DisplaySizeManager.displayContentsHeight - 104 - 60 - 50;

            // Built once per view model. Every row gets this same list, and SetSelectPageViewModel
            // picks entries from it by index.
            SetPickerData();
        }

        /// <summary>
        /// Fills entries 0 to Constants.CardNumberInSet so that each entry's index equals its
        /// Amount. With a set size of 40 there are 41 entries, and pickerItem[13] is the 13-count
        /// entry. Callers that write pickerItem[amount] depend on this.
        /// </summary>
        private void SetPickerData()
        {
            //ピッカーにいれる値
            pickerItem = new List<PickerData>();
            // The 0 entry is what lets a user pick zero, which ListItem turns into the
            // remove-from-set prompt.
            pickerItem.Add(new PickerData() { Amount = 0, PickerDisplayVal = 0.ToString() + "枚" });

            for (var i = 1; i <= Constants.CardNumberInSet; i++)
            {
                pickerItem.Add(new PickerData() { Amount = i, PickerDisplayVal = i.ToString() + "枚" });

            }
        }
        #endregion

        public int SetId { get; set; }

        /// <summary>
        /// Assigned by SetSelectPageViewModel after construction. It writes this model's rows back
        /// to the picker screen and pops this page.
        /// </summary>
        public Command EditCmd { get; set; }
        #region コマンド項目
        /// <summary>
        /// 枚数変更の際に総計値も更新させる
        /// </summary>
        public Command UpdateOrderCountCmd
        {
            get
            {
                // A new Command is made on each get. It sums Order over every row, so rows of 13,
                // 13 and 14 give 40. ItemsSource must already be assigned when it runs.
                return new Command(() =>
                {

                    var orCount = 0;
                    foreach (var item in this.ItemsSource)
                    {
                        orCount += item.Order;
                    }
                    // Assigning through the property also raises change notices for Message,
                    // MessageTextColor and BoxIcon.
                    OrderCount = orCount;

                });
            }
        }
        //枚数が1枚未満になった名刺をセットから削除する
        public Command DeleteItemsSourceCmd
        {
            get
            {
                // Expects the card ID as a boxed int, which is what ListItem passes from its
                // CardID.
                return new Command((delCardId) =>
                {
                    //削除（ItemsSourceから削除）
                    var id = (int)delCardId;
                    //SelectSetにも渡す
                    if (setSelectPageViewModel != null)
                    {
                        // If the picker still lists this card, its selection is cleared and
                        // SelectedCount is lowered. UpdateSelectNumber then closes the gap so the
                        // remaining selection numbers run 1 to n again.
                        var cardItem = setSelectPageViewModel.CardItemsSource
                            .Where(w => w.Card.ID == id)
                            .LastOrDefault();
                        if (cardItem != null)
                        {
                            setSelectPageViewModel.SelectedCount = setSelectPageViewModel.SelectedCount - 1;
                            cardItem.SelectNumber = 0;
                            cardItem.IsSelected = false;

                            setSelectPageViewModel.UpdateSelectNumber();
                        }
                    }

                    //セット画面表示から削除
                    var sourceItem = this.ItemsSource
                        .Where(w => w.CardID == id)
                        .LastOrDefault();


                    // OrderCount is not re-summed here. ListItem sets its Order to the picked
                    // value (0 from the picker) and runs UpdateOrderCmd before calling this
                    // command, so the removed row already counts for nothing.
                    this.ItemsSource.Remove(sourceItem);

                    // List height is the sum of row heights capped at MaxListHeight. With a cap of
                    // 400 and three rows of 150, the sum of 450 becomes 400; after one row is
                    // removed the height is 300.
                    double scrollViewHeights = 0;
                    foreach (var value in this.ItemsSource)
                    {
                        scrollViewHeights = scrollViewHeights + value.CellHeight;
                    }
                    if (scrollViewHeights >= this.MaxListHeight)
                    {
                        ListHeight = MaxListHeight;
                    }
                    else
                    {
                        ListHeight = scrollViewHeights;
                    }

                });
            }
        }
        #endregion

        #region バインド
        /// <summary>
        /// メッセージ（合計枚数に対するメッセージ）
        /// </summary>
        public string Message
        {
            get
            {
                // nokori is how many cards are still missing. With a set size of 40, a total of 35
                // gives the five-more message. A total of 43 gives -3, which is negated to ask for
                // three fewer. Exactly 40 reports the set complete.
                var nokori = Constants.CardNumberInSet - OrderCount;
                if (OrderCount < Constants.CardNumberInSet)
                {
                    return "あと" + nokori.ToString() + "枚でセットが完成します";
                }
                else if (OrderCount > Constants.CardNumberInSet)
                {
                    return (nokori * (-1)).ToString() + "枚減らすとセットが完成します";
                }
                else
                {
                    return "セットが完成しました";
                }


            }
        }
        /// <summary>
        /// メッセージのテキスト色
        /// </summary>
        public Color MessageTextColor
        {
            get
            {

                // Only an exact total gets the black text; totals that are short or over both show
                // in pink.
                if (OrderCount == Constants.CardNumberInSet)
                {
                    return ColorManager.BlackText;
                }
                else
                {
                    return ColorManager.LightPink;
                }
            }
        }
        /// <summary>
        /// メッセージの左Icon
        /// </summary>
        public string BoxIcon
        {
            get
            {
                // Uses the same exact-total test as MessageTextColor, so the icon and the text
                // color always switch together.
                if (OrderCount == Constants.CardNumberInSet)
                {
                    return "icon_box.png";
                }
                else
                {
                    return "icon_box_pink.png";
                }
            }
        }
        /// <summary>
        ///　リスト
        /// </summary>
        public ObservableCollection<ListItem> ItemsSource
        {
            // Only replacing the whole collection raises this notice. Adding or removing rows
            // relies on the ObservableCollection's own change events.
            set
            {
                itemsSource = value;
                OnPropertyChanged("ItemsSource");
            }
            get
            {
                return itemsSource;
            }
        }
        /// <summary>
        /// リストの最大値
        /// </summary>
        public double MaxListHeight { get; set; }
        /// <summary>
        /// リストの高さ 最大値になると止まる
        /// </summary>
        public double ListHeight
        {
            // Set from outside this property, by the delete command and by SetSelectPageViewModel,
            // to the capped sum of row heights.
            set
            {
                listHeight = value;
                OnPropertyChanged("ListHeight");
            }
            get
            {
                return listHeight;
            }
        }

        /// <summary>
        /// 総計枚数
        /// </summary>
        public int OrderCount
        {
            // Message, MessageTextColor and BoxIcon have no backing fields and are computed from
            // OrderCount, so each needs its own notice whenever the total changes.
            set
            {
                orderCount = value;
                OnPropertyChanged("OrderCount");
                OnPropertyChanged("Message");
                OnPropertyChanged("MessageTextColor");
                OnPropertyChanged("BoxIcon");
            }
            get
            {
                return orderCount;
            }
        }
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
                    // Nothing is saved unless the total equals the set size. The alert path calls
                    // ProcessManager.OnComplete before it returns.
                    ProcessManager.CanInvoke(async () =>
                    {
                        //合計枚数が40枚の場合のみ実行可能
                        if (OrderCount != Constants.CardNumberInSet)
                        {
                            await Application.Current.MainPage.DisplayAlert("セットが完成していません", null, "閉じる");
                            ProcessManager.OnComplete();
                            return;
                        }

                        var man = new SetBaseManager();
                        // For a new set, the ID is the last stored ID plus one, and a Set row is
                        // inserted with Order, Size and Luster set to 1. For an existing set, its
                        // SetBase rows are deleted first, so the loop below replaces the contents
                        // instead of adding to them.
                        if (this.SetId < 1)
                        {
                            var setMan = new SetManager();
                            SetId = setMan.GetLastID() + 1;
                            setMan.InsertItem(new Set() { ID = SetId, Order = 1, Size = 1,Luster = 1 });
                        }
                        else//リストをリセット
                        {
                            man.DeleteItemSetId(SetId);
                        }

                        // Writes one SetBase per row, carrying that row's card and count, in the
                        // order the rows appear in ItemsSource.
                        foreach (var m in ItemsSource)
                        {
                            var setBase = new SetBase() { 
                                SetID = SetId,
                                CardID = m.CardID,
                                Order = m.Order
                            };
                            new SetBaseManager().SaveItem(setBase);
                        }
                        
                        //セットの画面に戻す
                        await PageManager.PopModalAsync();
                    });
                });
            }
        }
        #endregion
        /// <summary>
        /// ナビのアイコン
        /// </summary>
        public string NavIcon { get; set; }

        /// <summary>
        /// ナビのイベント
        /// </summary>
        public Command NavCmd { get; set; }
        #endregion

        /// <summary>
        /// リスト用のデータ
        /// </summary>
        public class ListItem : TopPageViewModel.CartListItem.CartItem
        {
            /// <summary>
            /// 表示する名刺枚数が入ってくる
            /// </summary> 
            public List<PickerData> PickerItem { get; set; }

            /// <summary>
            /// 枚数が更新された場合 全体の枚数も反映させる
            /// </summary>
            public Command UpdateOrderCmd { get; set; }

            /// <summary>
            /// 1枚未満の際に選択セットからも削除する
            /// </summary>
            public Command DeleteItemsSourceCmd { get; set; }

            /// <summary>
            /// 選択された表示枚数
            /// </summary> 
            private PickerData selectedPickerData;
            /// <summary>
            /// A count of 1 or more is stored, Order is updated and the total is re-summed. Order
            /// must be set before UpdateOrderCmd runs, because that command sums Order. A count
            /// below 1 is not stored; instead the user is asked on the main thread whether to drop
            /// the card.
            /// </summary>
            public PickerData SelectedPickerData
            {
                set
                {
                    //数値を０にしたらセットから外すか選ばせる
                    if (value.Amount < 1)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {

                            var isDelete = await Application.Current.MainPage.DisplayAlert("", "この名刺をセットから削除しますか", "はい", "いいえ");


                            if (!isDelete)
                            {
                                // Declined: the stored selection is unchanged, and raising the
                                // notice makes the bound picker read the old value back.
                                OnPropertyChanged("SelectedPickerData");
                                return;
                            }
                            else
                            {
                                // Confirmed: Order becomes the picked value and the total is
                                // re-summed before the row is removed, so the card no longer
                                // counts. The delete command then also unselects the card on the
                                // picker screen.
                                this.Order = value.Amount;
                                this.UpdateOrderCmd?.Execute("");
                                this.DeleteItemsSourceCmd?.Execute(CardID);
                            }
                        });
                    }
                    else
                    {
                        selectedPickerData = value;
                        OnPropertyChanged("SelectedPickerData");
                        this.Order = this.selectedPickerData.Amount;
                        this.UpdateOrderCmd?.Execute("");
                    }
                }
                get
                {
                    return selectedPickerData;
                }
            }
        }
    }
}
