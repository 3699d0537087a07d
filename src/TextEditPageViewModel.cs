/*
 * Runs a text editing screen for a card design, holding the editable text, its style choices and
 * the server-rendered preview image. Each option group (line count, font, edge, orientation,
 * attribute and two color palettes) is a list whose chosen entry carries IsSelected = true, and
 * tap commands move that flag and then call GetTextData. GetTextData reads the flagged entries,
 * posts them to the CreateObjectImage API and scales the returned image into the preview area. The
 * constructor fills the lists first and then either sets defaults for new text or restores an
 * existing item. GetTextDataClickCompBtn renders once more for the finish button and may shrink
 * new text to fit the card.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Xamarin.Forms;

namespace MinnanoMeishi
{
    public class TextEditPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Starting slider value for new text; it goes through the FontSizeSliderValue setter, so
        /// it triggers the same delayed render as a user change.
        /// </summary>
        int standardFontSize = 15;

        #region 定数

        /// <summary>
        /// Bounds used only by MinusBtnCmd and PlusBtnCmd; the slider setter itself does not clamp
        /// to them.
        /// </summary>
        public int MaxFontSize { get { return 30; } }
        public int MinFontSize { get { return 5; } }
        public int MaxAngle { get { return 180; } }
        public int MinAngle { get { return -180; } }

        #endregion

        #region フィールド

        /// <summary>
        /// Raw card orientation value from the caller; it is sent in every render request and
        /// compared with AppConst.DirectionCard.Horizontal when fitting text at completion.
        /// </summary>
        int cardDirection;
        /// <summary>
        /// Set only in the constructor when no item is passed; it gates the fit-to-card resize in
        /// GetTextDataClickCompBtn.
        /// </summary>
        bool newTextFlag;

        /// <summary>
        /// Multiplier from the server's reported width and height to preview size, e.g. a 40 by 20
        /// result becomes 200 by 100 before any capping.
        /// </summary>
        public double textDisplayScale = 5;

        /// <summary>
        /// Every request built by GetTextData is appended here, and the list is replaced with an
        /// empty one at the end of each queued server call, so its last entry is the newest state
        /// requested since then.
        /// </summary>
        List<ReqCreateObjectImage> requestDataStack = new List<ReqCreateObjectImage>();

        //サーバー最新レスポンス
        ReqCreateObjectImage lastGetData;

        /// <summary>
        /// Rounding step for FontSizeValue; at 1, any integer passes through unchanged.
        /// </summary>
        double fontSizeStepValue = 1;

        #endregion

        #region プロパティ

        bool editorVisible;
        /// <summary>
        /// True while multi-line text is chosen; TextLineSelecteCmd and the constructor set it from
        /// the selected line entry.
        /// </summary>
        public bool EditorVisible
        {
            get { return editorVisible; }
            set
            {
                if (editorVisible != value)
                {
                    editorVisible = value;
                    OnPropertyChanged("EditorVisible");
                }
            }
        }

        ObservableCollection<ColorSelector> textColorItemsSource;
        /// <summary>
        /// Palette for the fill color; the selected entry is the one whose IsSelected flag is set,
        /// and TxtPreviewBgColor reads it.
        /// </summary>
        public ObservableCollection<ColorSelector> TextColorItemsSource
        {
            get { return textColorItemsSource; }
            set
            {
                if (textColorItemsSource != value)
                {
                    textColorItemsSource = value;
                    OnPropertyChanged("TextColorItemsSource");
                }
            }
        }

        /// <summary>
        /// Palette for the edge color, filled by its own GetColorList call; its selection counts
        /// for requests only when the edge entry other than ID 1 is chosen.
        /// </summary>
        ObservableCollection<ColorSelector> textEdgeColorItemsSource;
        public ObservableCollection<ColorSelector> TextEdgeColorItemsSource
        {
            get { return textEdgeColorItemsSource; }
            set
            {
                if (textEdgeColorItemsSource != value)
                {
                    textEdgeColorItemsSource = value;
                    OnPropertyChanged("TextEdgeColorItemsSource");
                }
            }
        }

        /// <summary>
        /// These option lists are rebuilt by the Set...Items methods; replacing a list drops all
        /// IsSelected flags, so a selection must be set again afterwards.
        /// </summary>
        ObservableCollection<TextSettingItem> textEdgeItemsSource;
        public ObservableCollection<TextSettingItem> TextEdgeItemsSource
        {
            get { return textEdgeItemsSource; }
            set
            {
                if (textEdgeItemsSource != value)
                {
                    textEdgeItemsSource = value;
                    OnPropertyChanged("TextEdgeItemsSource");
                }
            }
        }

        ObservableCollection<TextSettingItem> fontItemsSource;
        public ObservableCollection<TextSettingItem> FontItemsSource
        {
            get { return fontItemsSource; }
            set
            {
                if (fontItemsSource != value)
                {
                    fontItemsSource = value;
                    OnPropertyChanged("FontItemsSource");
                }
            }
        }

        ObservableCollection<TextSettingItem> textOrientationItemsSource;
        public ObservableCollection<TextSettingItem> TextOrientationItemsSource
        {
            get { return textOrientationItemsSource; }
            set
            {
                if (textOrientationItemsSource != value)
                {
                    textOrientationItemsSource = value;
                    OnPropertyChanged("TextOrientationItemsSource");
                }
            }
        }

        ObservableCollection<TextSettingItem> textLineItemsSource;
        public ObservableCollection<TextSettingItem> TextLineItemsSource
        {
            get { return textLineItemsSource; }
            set
            {
                if (textLineItemsSource != value)
                {
                    textLineItemsSource = value;
                    OnPropertyChanged("TextLineItemsSource");
                }
            }
        }

        ObservableCollection<TextSettingItem> textAttributeItemsSource;
        public ObservableCollection<TextSettingItem> TextAttributeItemsSource
        {
            get { return textAttributeItemsSource; }
            set
            {
                if (textAttributeItemsSource != value)
                {
                    textAttributeItemsSource = value;
                    OnPropertyChanged("TextAttributeItemsSource");
                }
            }
        }

        /// <summary>
        /// The Selected... properties receive the tapped entry; each tap command marks it and then
        /// sets the property back to null so a second tap on the same entry counts as a change.
        /// </summary>
        ColorSelector selectedTextColor;
        public ColorSelector SelectedTextColor
        {
            get { return selectedTextColor; }
            set
            {
                if (selectedTextColor != value)
                {
                    selectedTextColor = value;
                    OnPropertyChanged("SelectedTextColor");
                }
            }
        }

        ColorSelector selectedTextEdgeColor;
        public ColorSelector SelectedTextEdgeColor
        {
            get { return selectedTextEdgeColor; }
            set
            {
                if (selectedTextEdgeColor != value)
                {
                    selectedTextEdgeColor = value;
                    OnPropertyChanged("SelectedTextEdgeColor");
                }
            }
        }

        TextSettingItem selectedTextEdge;
        public TextSettingItem SelectedTextEdge
        {
            get { return selectedTextEdge; }
            set
            {
                if (selectedTextEdge != value)
                {
                    selectedTextEdge = value;
                    OnPropertyChanged("SelectedTextEdge");
                }
            }
        }

        TextSettingItem selectedFont;
        public TextSettingItem SelectedFont
        {
            get { return selectedFont; }
            set
            {
                if (selectedFont != value)
                {
                    selectedFont = value;
                    OnPropertyChanged("SelectedFont");
                }
            }
        }

        TextSettingItem selectedTextOrientation;
        public TextSettingItem SelectedTextOrientation
        {
            get { return selectedTextOrientation; }
            set
            {
                if (selectedTextOrientation != value)
                {
                    selectedTextOrientation = value;
                    OnPropertyChanged("SelectedTextOrientation");
                }
            }
        }

        TextSettingItem selectedTextLine;
        public TextSettingItem SelectedTextLine
        {
            get { return selectedTextLine; }
            set
            {
                if (selectedTextLine != value)
                {
                    selectedTextLine = value;
                    OnPropertyChanged("SelectedTextLine");
                }
            }
        }

        TextSettingItem selectedTextAttribute;
        public TextSettingItem SelectedTextAttribute
        {
            get { return selectedTextAttribute; }
            set
            {
                if (selectedTextAttribute != value)
                {
                    selectedTextAttribute = value;
                    OnPropertyChanged("SelectedTextAttribute");
                }
            }
        }

        /// <summary>
        /// Snaps values above 20 up to 23, 26 or 30, so the slider only settles on those three
        /// sizes in that range; values of 20 or below and above 30 are kept as given.
        /// </summary>
        int fontSizeSliderValue;
        public int FontSizeSliderValue
        {
            get { return fontSizeSliderValue; }
            set
            {
                if (fontSizeSliderValue != value)
                {
                    fontSizeSliderValue = value;

                    // Example: 21 or 22 become 23, 24 or 25 become 26, and 27 to 29 become 30.
                    if (fontSizeSliderValue > 20 && fontSizeSliderValue <= 23)
                    {
                        fontSizeSliderValue = 23;
                    }
                    else if (fontSizeSliderValue > 23 && fontSizeSliderValue <= 26)
                    {
                        fontSizeSliderValue = 26;
                    }
                    else if (fontSizeSliderValue > 26 && fontSizeSliderValue <= 30)
                    {
                        fontSizeSliderValue = 30;
                    }

                    OnPropertyChanged("FontSizeSliderValue");
                    // Forwarding the snapped value makes FontSizeValue schedule the delayed
                    // preview render.
                    FontSizeValue = fontSizeSliderValue;
                }
            }
        }

        /// <summary>
        /// Size and position of the text on the card; all four stay 0 for new text and in template
        /// mode, and width and height are sent with each render request.
        /// </summary>
        double widthValue;
        public double WidthValue
        {
            get { return widthValue; }
            set
            {
                if (!widthValue.Equals(value))
                {
                    widthValue = value;
                    OnPropertyChanged("WidthValue");
                }
            }
        }

        double heightValue;
        public double HeightValue
        {
            get { return heightValue; }
            set
            {
                if (!heightValue.Equals(value))
                {
                    heightValue = value;
                    OnPropertyChanged("HeightValue");
                }
            }
        }

        double xValue;
        public double XValue
        {
            get { return xValue; }
            set
            {
                if (!xValue.Equals(value))
                {
                    xValue = value;
                    OnPropertyChanged("XValue");
                }
            }
        }

        double yValue;
        public double YValue
        {
            get { return yValue; }
            set
            {
                if (!yValue.Equals(value))
                {
                    yValue = value;
                    OnPropertyChanged("YValue");
                }
            }
        }

        /// <summary>
        /// True only while the edge entry with ID 2 is chosen; TextEdgeColorSelecteCmd ignores taps
        /// while it is false.
        /// </summary>
        bool textEdgeColorEnable;
        public bool TextEdgeColorEnable
        {
            get { return textEdgeColorEnable; }
            set
            {
                if (textEdgeColorEnable != value)
                {
                    textEdgeColorEnable = value;
                    OnPropertyChanged("TextEdgeColorEnable");
                }
            }
        }

        string text;
        /// <summary>
        /// Change notification is still raised when validation fails, so the bound view reads the
        /// unchanged value back and drops the rejected input.
        /// </summary>
        public string Text
        {
            get { return text; }
            set
            {
                if (text != value)
                {
                    // The check is done by MultipleFileCommonProcess.ValidateText; a rejected
                    // value never reaches the field.
                    if (!MultipleFileCommonProcess.ValidateText(value))
                    {
                        OnPropertyChanged("Text");
                        return;
                    }

                    text = value;
                    OnPropertyChanged("Text");
                }
            }
        }

        string textImageSource;
        /// <summary>
        /// Set to the image URL from the server, or to an empty string when the text is empty or a
        /// render fails.
        /// </summary>
        public string TextImageSource
        {
            get { return textImageSource; }
            set
            {
                if (textImageSource != value)
                {
                    textImageSource = value;
                    OnPropertyChanged("TextImageSource");
                }
            }
        }

        /// <summary>
        /// Preview display size, already multiplied by textDisplayScale and possibly capped by
        /// GetTextData.
        /// </summary>
        double textImageWidth;
        public double TextImageWidth
        {
            get { return textImageWidth; }
            set
            {
                if (!textImageWidth.Equals(value))
                {
                    textImageWidth = value;
                    OnPropertyChanged("TextImageWidth");
                }
            }
        }

        double textImageHeight;
        public double TextImageHeight
        {
            get { return textImageHeight; }
            set
            {
                if (!textImageHeight.Equals(value))
                {
                    textImageHeight = value;
                    OnPropertyChanged("TextImageHeight");
                }
            }
        }

        int fontSizeValue;
        /// <summary>
        /// Rounds to a multiple of fontSizeStepValue, then starts a one-second delay and renders
        /// only if the size has not changed meanwhile, so a fast run of slider moves yields one
        /// request.
        /// </summary>
        public int FontSizeValue
        {
            get { return fontSizeValue; }
            set
            {
                if (fontSizeValue != value)
                {
                    // With a step of 1, 17 gives Math.Round(17 / 1) = 17 and then 17 * 1 = 17; a
                    // step of 2 would turn 17 into 16 because Math.Round rounds halves to even.
                    double temp = Math.Round(value / fontSizeStepValue);
                    int newValue = (int)(temp * fontSizeStepValue);
                    fontSizeValue = newValue;

                    int size = newValue;
                    OnPropertyChanged("FontSizeValue");
                    // The delay runs on a thread-pool task, and GetTextData is called from there
                    // rather than from the caller's thread.
                    _ = Task.Run(async () =>
                    {
                        await Task.Delay(1000);
                        // The captured size is compared with the current property, so a newer
                        // value set within the second cancels this render.
                        if (size.Equals(FontSizeValue))
                        {
                            GetTextData();
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Gray when the last selected fill color has ID 1 or 4, or the last selected edge color
        /// has ID 1; otherwise white. Only the two color commands raise change notification for it.
        /// </summary>
        public Color TxtPreviewBgColor
        {
            get
            {
                //WEB版で背景色が灰色の判定は下記
                //・全部のテキストでテキストカラーが黒
                //・縦打ちテキストで黒コンテナにグレー文字
                //結果、テキストカラーが黒ならグレー背景、白なら黒背景
                if ((TextColorItemsSource.Where(w => w.IsSelected).LastOrDefault()?.ID == 1) || (TextColorItemsSource.Where(w => w.IsSelected).LastOrDefault()?.ID == 4) || TextEdgeColorItemsSource.Where(w => w.IsSelected).LastOrDefault()?.ID == 1)
                {
                    return ColorManager.Gray;
                }
                return ColorManager.White;
            }
        }

        //テキストプレビュー画像の高さ
        public double TxtPreviewHeight
        {
            get
            {
                // Fixed preview height cap; GetTextData limits the displayed image height to this
                // value.
                return 214;
            }
        }

        bool cautionVisible;
        /// <summary>
        /// Set to the inverse of the server's InRange flag after each preview render.
        /// </summary>
        public bool CautionVisible
        {
            get { return cautionVisible; }
            set
            {
                if (cautionVisible != value)
                {
                    cautionVisible = value;
                    OnPropertyChanged("CautionVisible");
                }
            }
        }
        /// <summary>
        /// True when the constructor received CardEditMode.Template; in that mode the item's
        /// position and size are not copied.
        /// </summary>
        public bool ModeTemplate { get; set; }
        /// <summary>
        /// Holds the latest server InRange result; it raises no change notification.
        /// </summary>
        public bool InRange { get; set; }
        #endregion

        #region 画面遷移コマンド

        /// <summary>
        /// Steps the slider down one notch, jumping over the snapped band so each press lands on
        /// 30, 26, 23, 20 or a lower whole size, never below MinFontSize.
        /// </summary>
        public Command MinusBtnCmd
        {
            get => new Command(() =>
            {
                // Example: from 6, 6 - 1 = 5 is at most 5, so the size becomes 5.
                if (FontSizeSliderValue - 1 <= MinFontSize)
                {
                    FontSizeSliderValue = MinFontSize;
                    return;
                }
                else if (FontSizeSliderValue - 1 >= 20 && FontSizeSliderValue - 1 < 23)
                {
                    // Example: from 23, 22 falls in 20 to 22, so the size drops to 20 rather than
                    // 22, which the setter would snap back to 23.
                    FontSizeSliderValue = 20;
                    return;
                }
                else if (fontSizeSliderValue - 1 >= 23 && fontSizeSliderValue - 1 < 26)
                {
                    // Example: from 26, 25 falls in 23 to 25 and gives 23.
                    FontSizeSliderValue = 23;
                    return;
                }
                else if (fontSizeSliderValue - 1 >= 26 && fontSizeSliderValue - 1 <= 29)
                {
                    // Example: from 30, 29 falls in 26 to 29 and gives 26.
                    FontSizeSliderValue = 26;
                    return;
                }
                else if (fontSizeSliderValue - 1 >= 30)
                {
                    // Catches sizes above 30, e.g. 32 minus 1 is 31, which gives 30.
                    FontSizeSliderValue = 30;
                    return;
                }
                // Below 20 the size simply drops by one, e.g. 15 becomes 14.
                FontSizeSliderValue = FontSizeSliderValue - 1;
            });
        }

        public Command PlusBtnCmd
        {
            // Adds one and lets the setter snap, so from 20 the next size is 23, from 23 it is 26
            // and from 26 it is 30; a result of 30 or more becomes MaxFontSize.
            get => new Command(() =>
            {
                if (FontSizeSliderValue + 1 >= MaxFontSize)
                {
                    FontSizeSliderValue = MaxFontSize;

                }
                else
                {
                    FontSizeSliderValue = FontSizeSliderValue + 1;
                }
            });
        }

        /// <summary>
        /// 前の画面に戻る
        /// </summary>
        public Command NavCmd
        {
            // Closes the modal page through PageManager, with the call wrapped in
            // ProcessManager.CanInvoke.
            get => new Command(() =>
            {
                ProcessManager.CanInvoke(() =>
                {
                    _ = PageManager.PopModalAsync(true, true);
                });
            });
        }

        //テキストの色を変更する
        public Command TextColorSelecteCmd
        {
            // Moves the fill color selection to the tapped entry, renders a new preview and
            // refreshes the background color that depends on it.
            get => new Command(() =>
            {
                if (SelectedTextColor == null) return;

                // Clearing every flag first keeps one selected color, since readers take the last
                // flagged entry.
                ResetColorSelect(TextColorItemsSource);
                SelectedTextColor.IsSelected = true;
                SelectedTextColor = null;
                GetTextData();
                OnPropertyChanged("TxtPreviewBgColor");
            });
        }

        //テキストの縁取り色を変更する
        public Command TextEdgeColorSelecteCmd
        {
            get => new Command(() =>
            {
                // Taps on edge colors are ignored while edging is off, and in that case the tapped
                // entry stays in SelectedTextEdgeColor.
                if (SelectedTextEdgeColor == null) return;
                if (!TextEdgeColorEnable) return;

                if (!TextEdgeColorEnable)
                {
                    SelectedTextEdgeColor = null;
                    return;
                }

                // Same clear-then-mark order as the fill color, followed by a render and a
                // background refresh.
                ResetColorSelect(TextEdgeColorItemsSource);
                SelectedTextEdgeColor.IsSelected = true;
                SelectedTextEdgeColor = null;
                GetTextData();
                OnPropertyChanged("TxtPreviewBgColor");
            });
        }

        //テキストの縁取り形状を変更する
        public Command TextEdgeSelecteCmd
        {
            // Switching edge style enables edge colors only for ID 2 and makes sure some edge
            // color is flagged before rendering.
            get => new Command(() => 
            {
                if (SelectedTextEdge == null) return;

                ResetSelect(TextEdgeItemsSource);
                SelectedTextEdge.IsSelected = true;
                if (SelectedTextEdge.ID == 2)
                {
                    TextEdgeColorEnable = true;
                }
                else
                {
                    TextEdgeColorEnable = false;
                }
                SelectedTextEdge = null;

                // With no edge color flagged, the request would have no edge color to read, so the
                // first palette entry becomes the default.
                if (TextEdgeColorItemsSource.Where(w => w.IsSelected).LastOrDefault() == null)
                {
                    //縁取り色未選択だったら先頭の色をデフォルト
                    TextEdgeColorItemsSource[0].IsSelected = true;
                }

                GetTextData();
            });
        }

        //フォントを変更する
        public Command FontSelecteCmd
        {
            // The index is taken before SelectedFont is cleared, because IndexOf needs the entry;
            // the view can then scroll the font list to it.
            get => new Command(() => 
            {
                if (SelectedFont == null) return;

                int index = FontItemsSource.IndexOf(SelectedFont);
                ResetSelect(FontItemsSource);
                SelectedFont.IsSelected = true;
                SelectedFont = null;
                // FontListScrollToCmd is null until something assigns it, and the null-conditional
                // call then skips the scroll.
                FontListScrollToCmd?.Execute(index);

                GetTextData();
            });
        }

        /// <summary>
        /// Assigned from outside this class; it receives the font index to scroll to, from
        /// FontSelecteCmd and from the constructor's delayed task.
        /// </summary>
        public Command FontListScrollToCmd { get; set; }

        //テキストの向きを変更する
        public Command TextOrientationSelecteCmd
        {
            // Moves the orientation flag to the tapped entry and renders; the list holds six
            // entries for single-line text and three for multi-line text.
            get => new Command(() => 
            {
                if (SelectedTextOrientation == null) return;

                ResetSelect(TextOrientationItemsSource);
                SelectedTextOrientation.IsSelected = true;
                SelectedTextOrientation = null;
                GetTextData();
            });
        }

        //テキストの行数を変更する
        public Command TextLineSelecteCmd
        {
            // Changing the line count may rebuild the orientation list, so the current orientation
            // is read first and then selected again in the new list.
            get => new Command(async () =>
            {
                if (SelectedTextLine == null) return;
                // Orientation IDs 4 to 6 exist only in the single-line list, so a current ID of 4
                // or more with multi-line chosen (ID 2) needs the user's confirmation.
                var tmp = TextOrientationItemsSource.Where(w => w.IsSelected).LastOrDefault();
                if (tmp.ID >= 4 && SelectedTextLine.ID == 2)
                {
                    // Cancelling returns before any flag changes, leaving both line count and
                    // orientation as they were.
                    var answer = await Application.Current.MainPage.DisplayAlert("注意", "縦方向のテキストは複数行にできません。" + Environment.NewLine + "複数行にすると横方向のテキストに変更されますがよろしいですか？", "変更する", "キャンセル");
                    if (!answer) return;
                }
                
                ResetSelect(TextLineItemsSource);
                SelectedTextLine.IsSelected = true;
                
                // Single-line mode hides the editor, and any line breaks in the text are turned
                // into spaces.
                if(SelectedTextLine.ID == 1)
                {
                    EditorVisible = false;

                    if (!string.IsNullOrEmpty(Text))
                    {
                        // The result goes through the Text setter, so it is kept only if
                        // ValidateText accepts it.
                        Text = Text.Replace(Environment.NewLine, " ");
                    }
                }
                else
                {
                    EditorVisible = true;
                }

                // Default of 1 is used when no orientation is flagged, which makes index 0 the
                // fallback below.
                int beforeTextOrientation = 1;
                var temp = TextOrientationItemsSource.Where(w => w.IsSelected).LastOrDefault();
                if (temp != null)
                {
                    beforeTextOrientation = temp.ID;
                }
                // Rebuilding reads the line flag set just above, so the new list already matches
                // the chosen line count.
                SetTextOrientationItems();
                if (SelectedTextLine.ID == 1)
                {
                    // Orientation IDs run 1 upward in list order, so ID - 1 is the entry's index;
                    // the six-entry single-line list holds every ID.
                    TextOrientationItemsSource[beforeTextOrientation - 1].IsSelected = true;
                }
                else if (beforeTextOrientation <= 3)
                {
                    TextOrientationItemsSource[beforeTextOrientation - 1].IsSelected = true;
                }
                else
                {
                    // Example: vertical center (ID 5) switching to multi-line has no match among
                    // the three entries, so the first orientation, ID 1, is chosen.
                    TextOrientationItemsSource[0].IsSelected = true;
                }
                // Cleared after the rebuild because the code above still reads
                // SelectedTextLine.ID.
                SelectedTextLine = null;
                GetTextData();
            });
        }

        //テキストの属性を変更する
        public Command TextAttributeSelecteCmd
        {
            // Moves the attribute flag to the tapped entry and renders; the attribute is not part
            // of the render request built in GetTextData.
            get => new Command(() => 
            {
                if (SelectedTextAttribute == null) return;

                ResetSelect(TextAttributeItemsSource);
                SelectedTextAttribute.IsSelected = true;
                SelectedTextAttribute = null;
                GetTextData();
            });
        }

        /// <summary>
        /// Assigned from outside this class.
        /// </summary>
        public Command CompCmd { get; set; }
        /// <summary>
        /// Typing in the Text property does not render by itself; losing focus in the entry or
        /// editor is what requests a new preview.
        /// </summary>
        public Command EntryUnfocusCmd { get => new Command(()=> { GetTextData(); }); }
        public Command EditorUnforcusCmd { get => new Command(() => { GetTextData(); }); }
        #endregion

        #region メソッド

        /// <summary>
        /// Lists must exist before any selection is set; SetTextLineItems comes before
        /// SetTextOrientationItems because the latter reads the line flag, and with none set yet it
        /// builds all six orientations.
        /// </summary>
        public TextEditPageViewModel(EditTemplateItem item, CardEditMode mode, int _cardDirection)
        {
            if (mode == CardEditMode.Template)
            {
                ModeTemplate = true;
            }
            else
            {
                ModeTemplate = false;
            }

            TextColorItemsSource = ColorManager.GetColorList();
            TextEdgeColorItemsSource = ColorManager.GetColorList();
            cardDirection = _cardDirection;
            SetTextLineItems();
            SetFontItems();
            SetTextEdgeItems();
            SetTextOrientationItems();
            SetTextAttributeItems();

            #region 新規テキスト可不可

            // A null item means new text: first entries of each list are flagged, size is 15 and
            // position and size are 0. Setting the size starts the delayed render, which with no
            // text only clears the preview image.
            if (item == null)
            {
                //新規テキスト
                newTextFlag = true;

                //デフォルトのフォントサイズ
                FontSizeSliderValue = standardFontSize;

                //デフォルト選択表示の設定
                TextColorItemsSource[0].IsSelected = true;
                // Edge entry index 0 is the ID 1 entry built by SetTextEdgeItems, so edge colors
                // start disabled, matching the next lines.
                TextEdgeItemsSource[0].IsSelected = true;
                FontItemsSource[0].IsSelected = true;
                TextEdgeColorItemsSource[0].IsSelected = true;
                TextEdgeColorEnable = false;
                TextOrientationItemsSource[0].IsSelected = true;
                EditorVisible = false;
                TextAttributeItemsSource[0].IsSelected = true;

                TextLineItemsSource[0].IsSelected = true;
                WidthValue = 0;
                HeightValue = 0;
                XValue = 0;
                YValue = 0;
            }
            else
            {

            #endregion

            #region 既存テキストの場合

            // The stored image and size show a preview before any new server render; width and
            // height are scaled by textDisplayScale without the caps GetTextData applies.
            TextImageSource = item.Image;
            TextImageWidth = item.Width * textDisplayScale;
            TextImageHeight = item.Height * textDisplayScale;
            // The font, fill color and orientation lookups assume the item's IDs exist in the
            // lists; LastOrDefault returns null otherwise.
            FontItemsSource.Where(w => w.ID == item.FontId).LastOrDefault().IsSelected = true;
            // The stored size is cut to an int and then snapped by the slider setter, e.g. 22.7
            // becomes 22 and then 23.
            FontSizeSliderValue = (int)item.FontSize;

            EditorVisible = true;

            TextColorItemsSource.Where(w => w.ID == item.TextColorID).LastOrDefault().IsSelected = true;
            // An unknown decoration type leaves no edge entry flagged and edge colors disabled.
            var edgeItem = TextEdgeItemsSource.Where(w => w.ID == item.TextDecorationType).LastOrDefault();
            if (edgeItem != null)
                edgeItem.IsSelected = true;
            if (edgeItem == null || edgeItem.ID == 1)
            {
                TextEdgeColorEnable = false;
            }
            else
            {
                TextEdgeColorEnable = true;
                TextEdgeColorItemsSource.Where(w => w.ID == item.TextEdgeColorID).LastOrDefault().IsSelected = true;
            }
            // The orientation list still holds all six entries here because it was built before
            // any line entry was flagged.
            TextOrientationItemsSource.Where(w => w.ID == item.TextPositionID).LastOrDefault().IsSelected = true;
            var lineItem = TextLineItemsSource.Where(w => w.ID == item.TextRowType).LastOrDefault();
            lineItem.IsSelected = true;
            // Text is set after the line entry is flagged, so the editor state that follows
            // matches the stored line count.
            Text = item.Text;
            if (lineItem.ID == 1)
            {
                EditorVisible = false;
            }
            else
            {
                EditorVisible = true;
            }
            // The attribute is looked up twice and flagged only when a match exists, so an unknown
            // attribute leaves none selected.
            if (TextAttributeItemsSource.Where(w => w.ID == item.TextAttribute).LastOrDefault() != null)
            {
                TextAttributeItemsSource.Where(w => w.ID == item.TextAttribute).LastOrDefault().IsSelected = true;
            }
            // Only card mode copies the item's position and size; template mode keeps them at 0
            // for the requests.
            if (mode == CardEditMode.Card)
            {
                WidthValue = item.Width;
                HeightValue = item.Height;
                XValue = item.X;
                YValue = item.Y;
            }

            }

            #endregion

            // Runs after a one-second delay so the font list has entries on screen before the
            // scroll is requested.
            _ = Task.Run(async () =>
            {
                //フォントリストが表示されるまで待つ
                await Task.Delay(1000);
                // With nothing flagged, IndexOf(null) gives -1 and that index is passed to the
                // scroll command.
                var selectedFont = FontItemsSource.Where(w => w.IsSelected).LastOrDefault();
                int index = FontItemsSource.IndexOf(selectedFont);
                FontListScrollToCmd?.Execute(index);
            });
        }

        //テキストが入力されているかチェック
        public bool CheckEmptyText()
        {
            // Null and "" count as empty; text of only spaces does not.
            if (string.IsNullOrEmpty(Text))
            {
                return true;
            }
            return false;
        }

        //サーバーから編集したデータの返却
        //非同期処理のため、たまに順番が狂ってしまう
        //入力順に処理するためにスタックを追加してる。
        public async Task GetTextData()
        {
            //リクエストパラメータの設定
            var data = new ReqCreateObjectImage()
            {
                width = WidthValue,
                height = HeightValue,
                cardDirection = cardDirection,
                textType = TextLineItemsSource.Where(w => w.IsSelected).LastOrDefault().ID,
                fontSize = FontSizeValue,
                fontId = FontItemsSource.Where(w => w.IsSelected).LastOrDefault().ID,
                fillColorId = TextColorItemsSource.Where(w => w.IsSelected).LastOrDefault().ID,
                positionId = TextOrientationItemsSource.Where(w => w.IsSelected).LastOrDefault().ID,
                text = Text
            };

            //テキストが空なら何もしない
            if (string.IsNullOrEmpty(data.text))
            {
                // Empty text sends no request and clears the preview instead, and nothing is added
                // to requestDataStack.
                TextImageSource = "";
                //処理終了
                return;
            }

            //テキストの縁取りの取得
            if (TextEdgeItemsSource.Where(w => w.IsSelected).LastOrDefault().ID == 1)
            {
                // Edge style ID 1 sends relativeCharacter 0 with color 0; any other style sends 1
                // with the flagged edge color's ID.
                data.relativeCharacter = 0;
                data.relativeCharacterColorId = 0;
            }
            else
            {
                data.relativeCharacter = 1;
                data.relativeCharacterColorId = TextEdgeColorItemsSource.Where(w => w.IsSelected).LastOrDefault().ID;
            }
            // The request is queued before the server call so a later check can tell whether newer
            // settings arrived during the call.
            requestDataStack.Add(data);
            // The server work runs inside ProcessManager.SubCanInvoke, and SubOnComplete is called
            // at its end.
            ProcessManager.SubCanInvoke(async () =>
            {
                // A field-by-field copy of what is about to be sent, used below to spot newer
                // queued requests.
                lastGetData = new ReqCreateObjectImage
                {
                    width = data.width,
                    height = data.height,
                    cardDirection = data.cardDirection,
                    textType = data.textType,
                    fontSize = data.fontSize,
                    fontId = data.fontId,
                    fillColorId = data.fillColorId,
                    positionId = data.positionId,
                    text = data.text,
                    relativeCharacter = data.relativeCharacter,
                    relativeCharacterColorId = data.relativeCharacterColorId
                };

                // The JSON reply is deserialized as RespCreateObjectImage; only a Succeeded status
                // updates the preview and InRange.
                string json = await APIManager.Post(APIManager.GetNorvivelAPI(APIManager.NorvivelAPIName.CreateObjectImage), data, null, APIManager.DefaultTimeoutSecond, true);
                var resp = JsonConvert.DeserializeObject<RespCreateObjectImage>(json);

                if (resp.Status == APIManager.APIStatus.Succeeded)
                {
                    // The caution shows whenever the server reports the text outside the allowed
                    // area.
                    CautionVisible = !resp.Data.InRange;
                    TextImageSource = resp.Data.ImageUrl;

                    //プレビューの最大値を超えた場合、縦横比は維持したままプレビューの最大値に設定する
                    if (resp.Data.Width * textDisplayScale > DisplaySizeManager.displayWidth)
                    {
                        // Width and height are checked separately, e.g. a 40 by 60 result gives
                        // 200 by 300, and with a display width of at least 200 it shows as 200 by
                        // 214.
                        TextImageWidth = DisplaySizeManager.displayWidth;
                    }
                    else
                    {
                        // Below the cap the scaled size is used as is.
                        TextImageWidth = resp.Data.Width * textDisplayScale;
                    }

                    //プレビューの最大値を超えた場合、縦横比は維持したままプレビューの最大値に設定する
                    if (resp.Data.Height * textDisplayScale > TxtPreviewHeight)
                    {
                        // Height is capped at TxtPreviewHeight (214), e.g. 50 * 5 = 250 becomes
                        // 214.
                        TextImageHeight = TxtPreviewHeight;
                    }
                    else
                    {
                        TextImageHeight = resp.Data.Height * textDisplayScale;
                    }
                    // Kept for other code to read; no change notification goes with it.
                    InRange = resp.Data.InRange;
                }
                else
                {
                    // A failed render clears the image; the caution flag and sizes keep their
                    // earlier values.
                    TextImageSource = "";
                }

                // If taps queued newer settings during the call, the last one differs from the
                // sent copy and is posted once more, so the preview ends on the newest state.
                var lastData = requestDataStack.LastOrDefault();
                if (!CheckDataEquals(lastData, lastGetData))
                {
                    // Same size capping as the first reply; the newest request is posted once,
                    // whatever comes in after it.
                    json = await APIManager.Post(APIManager.GetNorvivelAPI(APIManager.NorvivelAPIName.CreateObjectImage), requestDataStack.LastOrDefault(), null, APIManager.DefaultTimeoutSecond, true);
                    resp = JsonConvert.DeserializeObject<RespCreateObjectImage>(json);

                    if (resp.Status == APIManager.APIStatus.Succeeded)
                    {
                        CautionVisible = !resp.Data.InRange;
                        TextImageSource = resp.Data.ImageUrl;

                        //プレビューの最大値を超えた場合、縦横比は維持したままプレビューの最大値に設定する
                        if (resp.Data.Width * textDisplayScale > DisplaySizeManager.displayWidth)
                        {
                            TextImageWidth = DisplaySizeManager.displayWidth;
                        }
                        else
                        {
                            TextImageWidth = resp.Data.Width * textDisplayScale;
                        }

                        //プレビューの最大値を超えた場合、縦横比は維持したままプレビューの最大値に設定する
                        if (resp.Data.Height * textDisplayScale > TxtPreviewHeight)
                        {
                            TextImageHeight = TxtPreviewHeight;
                        }
                        else
                        {
                            TextImageHeight = resp.Data.Height * textDisplayScale;
                        }
                        InRange = resp.Data.InRange;
                    }
                    else
                    {
                        TextImageSource = "";
                    }
                }
                // Replacing the list discards every queued request, including any that are equal
                // to the ones just sent.
                requestDataStack = new List<ReqCreateObjectImage>();
                // Called after both requests and on every path through this block.
                ProcessManager.SubOnComplete();
            });
        }

        /// <summary>
        /// Compares all eleven request fields; both arguments must be non-null, since neither is
        /// checked before members are read.
        /// </summary>
        bool CheckDataEquals(ReqCreateObjectImage data1, ReqCreateObjectImage data2)
        {
            if (data1.width != data2.width)
            {
                return false;
            }
            if (data1.height != data2.height)
            {
                return false;
            }
            if (data1.cardDirection != data2.cardDirection)
            {
                return false;
            }
            if (data1.textType != data2.textType)
            {
                return false;
            }
            if (data1.fontSize != data2.fontSize)
            {
                return false;
            }
            if (data1.fontId != data2.fontId)
            {
                return false;
            }
            if (data1.fillColorId != data2.fillColorId)
            {
                return false;
            }
            if (data1.positionId != data2.positionId)
            {
                return false;
            }
            // String == compares by value, and two null texts count as equal.
            if (data1.text != data2.text)
            {
                return false;
            }
            if (data1.relativeCharacter != data2.relativeCharacter)
            {
                return false;
            }
            if (data1.relativeCharacterColorId != data2.relativeCharacterColorId)
            {
                return false;
            }
            // Only reached when every field matches; one difference returns false at once.
            return true;
        }

        //編集完了ボタンを押す
        public async Task GetTextDataClickCompBtn()
        {
            //ローディング開始
            DependencyService.Get<IDialogService>().ProgressDialogShow("データ読み込み中");

            //リクエストパラメータの設定
            var data = new ReqCreateObjectImage()
            {
                width = WidthValue,
                height = HeightValue,
                cardDirection = cardDirection,
                textType = TextLineItemsSource.Where(w => w.IsSelected).LastOrDefault().ID,
                fontSize = FontSizeValue,
                fontId = FontItemsSource.Where(w => w.IsSelected).LastOrDefault().ID,
                fillColorId = TextColorItemsSource.Where(w => w.IsSelected).LastOrDefault().ID,
                positionId = TextOrientationItemsSource.Where(w => w.IsSelected).LastOrDefault().ID,
                text = Text
            };

            //テキストが空なら何もしない
            if (string.IsNullOrEmpty(data.text))
            {
                // This empty-text path returns without the ProgressDialogClose call at the end of
                // the method.
                TextImageSource = "";
                //処理終了
                return;
            }

            //テキストの縁取りの取得
            if (TextEdgeItemsSource.Where(w => w.IsSelected).LastOrDefault().ID == 1)
            {
                data.relativeCharacter = 0;
                data.relativeCharacterColorId = 0;
            }
            else
            {
                data.relativeCharacter = 1;
                data.relativeCharacterColorId = TextEdgeColorItemsSource.Where(w => w.IsSelected).LastOrDefault().ID;
            }

            //サーバーから編集したデータの返却
            string json = await APIManager.Post(APIManager.GetNorvivelAPI(APIManager.NorvivelAPIName.CreateObjectImage), data, null, APIManager.DefaultTimeoutSecond, true);
            // Unlike GetTextData, this render is not queued and its preview size is not capped.
            var resp = JsonConvert.DeserializeObject<RespCreateObjectImage>(json);

            if (resp.Status == APIManager.APIStatus.Succeeded)
            {
                TextImageSource = resp.Data.ImageUrl;
                // The size is scaled by textDisplayScale directly, so large text can exceed the
                // preview area here.
                TextImageWidth = resp.Data.Width * textDisplayScale;
                TextImageHeight = resp.Data.Height * textDisplayScale;
                InRange = resp.Data.InRange;
            }
            else
            {
                TextImageSource = "";
            }

            //返却されたテキストが印刷可能領域内か確認を行う
            //カードの向きを加味してデータを作成しているため、下記計算でOK
            if ((resp.Status == APIManager.APIStatus.Succeeded) && (!resp.Data.InRange) && (newTextFlag))
            {
                //横方向の位置から見てテキストを配置できる領域をはみ出すか
                if (cardDirection == (int)AppConst.DirectionCard.Horizontal)
                {
                    // For horizontal cards the long side limits X plus width, e.g. with X at 10
                    // and a limit of 80 a returned width of 75 gives 85, so width becomes 80 - 10
                    // = 70.
                    double tmpWidth = XValue + resp.Data.Width;
                    // The limit is MeishiLongSideBaseSize minus BetweenCutAndDesignLineBaseMargin;
                    // height uses the short side the same way.
                    if (tmpWidth > (MeishiSizeManager.MeishiLongSideBaseSize - MeishiSizeManager.BetweenCutAndDesignLineBaseMargin))
                    {
                        // Only an overflowing dimension is shrunk; the other keeps the server's
                        // returned size.
                        data.width = (MeishiSizeManager.MeishiLongSideBaseSize - MeishiSizeManager.BetweenCutAndDesignLineBaseMargin) - XValue;
                    }
                    else
                    {
                        data.width = resp.Data.Width;
                    }
                    //縦方向の位置から見てテキストを配置できる領域をはみ出すか
                    double tmpHeight = YValue + resp.Data.Height;
                    if (tmpHeight > (MeishiSizeManager.MeishiShortSideBaseSize - MeishiSizeManager.BetweenCutAndDesignLineBaseMargin))
                    {
                        data.height = (MeishiSizeManager.MeishiShortSideBaseSize - MeishiSizeManager.BetweenCutAndDesignLineBaseMargin) - YValue;
                    }
                    else
                    {
                        data.height = resp.Data.Height;
                    }
                }
                else
                {
                    //横方向の位置から見てテキストを配置できる領域をはみ出すか
                    double tmpWidth = XValue + resp.Data.Width;
                    // For vertical cards the sides swap: width is limited by the short side and
                    // height by the long side.
                    if (tmpWidth > (MeishiSizeManager.MeishiShortSideBaseSize - MeishiSizeManager.BetweenCutAndDesignLineBaseMargin))
                    {
                        data.width = (MeishiSizeManager.MeishiShortSideBaseSize - MeishiSizeManager.BetweenCutAndDesignLineBaseMargin) - XValue;
                    }
                    else
                    {
                        data.width = resp.Data.Width;
                    }
                    //縦方向の位置から見てテキストを配置できる領域をはみ出すか
                    double tmpHeight = YValue + resp.Data.Height;
                    if (tmpHeight > (MeishiSizeManager.MeishiLongSideBaseSize - MeishiSizeManager.BetweenCutAndDesignLineBaseMargin))
                    {
                        data.height = (MeishiSizeManager.MeishiLongSideBaseSize - MeishiSizeManager.BetweenCutAndDesignLineBaseMargin) - YValue;
                    }
                    else
                    {
                        data.height = resp.Data.Height;
                    }
                }

                // The adjusted size is sent as a second render, and its result replaces the
                // preview and InRange.
                json = await APIManager.Post(APIManager.GetNorvivelAPI(APIManager.NorvivelAPIName.CreateObjectImage), data, null, APIManager.DefaultTimeoutSecond, true);
                resp = JsonConvert.DeserializeObject<RespCreateObjectImage>(json);
                if (resp.Status == APIManager.APIStatus.Succeeded)
                {
                    TextImageSource = resp.Data.ImageUrl;
                    TextImageWidth = resp.Data.Width * textDisplayScale;
                    TextImageHeight = resp.Data.Height * textDisplayScale;
                    InRange = resp.Data.InRange;
                }
                else
                {
                    TextImageSource = "";
                }
            }

            //ローディング終了
            DependencyService.Get<IDialogService>().ProgressDialogClose();
        }


        //テキストの色を一旦すべて選択解除する
        void ResetColorSelect(ObservableCollection<ColorSelector> colorItemsSource)
        {
            // Clears every color flag so the one set next is the only selected entry.
            foreach (var i in colorItemsSource)
            {
                i.IsSelected = false;
            }
        }

        void ResetSelect(ObservableCollection<TextSettingItem> itemsSource)
        {
            // Same reset for the non-color option lists.
            foreach (var i in itemsSource)
            {
                i.IsSelected = false;
            }
        }

        // テキストの縁取り形状の設定
        void SetTextEdgeItems()
        {
            // The edge list has two entries: ID 1 with no edge, and ID 2 with edging, the only one
            // that enables edge colors.
            ObservableCollection<TextSettingItem> tmp = new ObservableCollection<TextSettingItem>();
            // First entry gets the left background image and left padding, as in every list built
            // here.
            tmp.Add(new TextSettingItem()
            {
                ID = 1,	
                Image = "normal_txt_img.png", //通常
                BgImage = "horizontallist_left_bgimg_long.png",
                Padding = new Thickness(16,0,0,0)
            });
            // Last entry gets the right background image and right padding.
            tmp.Add(new TextSettingItem()
            {
                ID = 2,
                Image = "deco_text_img.png",　//縁取り
                BgImage = "horizontallist_right_bgimg_long.png",
                Padding = new Thickness(0, 0, 16, 0)
            });
            // Replacing the collection raises change notification through the property setter.
            TextEdgeItemsSource = tmp;
        }

        //テキストの向きの設定
        //テキストの行数が1行だったら向きの選択肢多く、2行なら少ない
        void SetTextOrientationItems()
        {
            // IDs are given in list order from 1, which TextLineSelecteCmd relies on when it uses
            // ID - 1 as an index.
            ObservableCollection<TextSettingItem> tmp = new ObservableCollection<TextSettingItem>();
            tmp.Add(new TextSettingItem()
            {
                ID = 1,
                Image = "txt_position_horizontal_left.png",  //横打ち左
                BgImage = "horizontallist_left_bgimg_long.png",
                Padding = new Thickness(16, 0, 0, 0)
            });
            tmp.Add(new TextSettingItem()
            {
                ID = 2,
                Image = "txt_position_horizontal_center.png",　//横打ち中央
                BgImage = "horizontallist_bgimg_long.png",
                Padding = new Thickness(0, 0, 0, 0)
            });
            // With no line entry flagged, as during construction, the full single-line list is
            // built.
            var textLine = TextLineItemsSource.Where(w => w.IsSelected).LastOrDefault();

            // Single-line text gets six entries, three horizontal and three vertical, with ID 6 as
            // the last one styled on the right.
            if(textLine == null || textLine.ID == 1)
            {

                tmp.Add(new TextSettingItem()
                {
                    ID = 3,
                    Image = "txt_position_horizontal_right.png", //横打ち右
                    BgImage = "horizontallist_bgimg_long.png",
                    Padding = new Thickness(0, 0, 0, 0)
                });
                tmp.Add(new TextSettingItem()
                {
                    ID = 4,
                    Image = "txt_position_vertical_top.png", //縦打ち上
                    BgImage = "horizontallist_bgimg_long.png",
                    Padding = new Thickness(0, 0, 0, 0)
                });
                tmp.Add(new TextSettingItem()
                {
                    ID = 5,
                    Image = "txt_position_vertical_center.png", //縦打ち中央
                    BgImage = "horizontallist_bgimg_long.png",
                    Padding = new Thickness(0, 0, 0, 0)
                });
                tmp.Add(new TextSettingItem()
                {
                    ID = 6,
                    Image = "txt_position_vertical_bottom.png", //縦打ち下
                    BgImage = "horizontallist_right_bgimg_long.png",
                    Padding = new Thickness(0, 0, 16, 0)
                });
            }
            else
            {
                // Multi-line text gets three entries; here ID 3 is the last, so it takes the right
                // image and padding.
                tmp.Add(new TextSettingItem()
                {
                    ID = 3,
                    Image = "txt_position_horizontal_right.png", //横打ち右
                    BgImage = "horizontallist_right_bgimg_long.png",
                    Padding = new Thickness(0, 0, 16, 0)
                });
            }
            // Setting the property replaces the list and drops every earlier orientation flag.
            TextOrientationItemsSource = tmp;
        }

        //テキストの行数の設定
        void SetTextLineItems()
        {
            // ID 1 is single line and ID 2 multi-line; other code branches on those two values.
            ObservableCollection<TextSettingItem> tmp = new ObservableCollection<TextSettingItem>();
            tmp.Add(new TextSettingItem()
            {
                ID = 1,
                Image = "single_line_txt.png", //シングル
                BgImage = "horizontallist_left_bgimg_long.png",
                Padding = new Thickness(16, 0, 0, 0)
            });
            tmp.Add(new TextSettingItem()
            {
                ID = 2,
                Image = "multi_line_text.png", //マルチ
                BgImage = "horizontallist_right_bgimg_long.png",
                Padding = new Thickness(0, 0, 16, 0)
            });

            // Built first in the constructor so the orientation list can read its flag.
            TextLineItemsSource = tmp;
        }

        // テキストの属性の設定
        void SetTextAttributeItems()
        {
            //ID はenamによって固定されている
            TextAttributeItemsSource = new ObservableCollection<TextSettingItem>();
            // The counter marks first and last positions for the edge styling; a one-entry list
            // takes the first-entry style because that test comes first.
            int i = 1;
            // Each entry's Key becomes the shown text and its Value the ID.
            foreach (var item in Constants.TextAttributeList)
            {
                TextSettingItem temp;
                // Building the collection directly on the property means item adds are seen
                // through the collection, not through the property setter.
                if (i == 1)
                {
                    temp = new TextSettingItem()
                    {
                        ID = item.Value,
                        Text = item.Key,
                        BgImage = "horizontallist_left_bgimg_long.png",
                        Padding = new Thickness(16, 0, 0, 0)
                    };
                }
                else if (Constants.TextAttributeList.Count == i)
                {
                    // Count equal to the counter identifies the last entry.
                    temp = new TextSettingItem()
                    {
                        ID = item.Value,
                        Text = item.Key,
                        BgImage = "horizontallist_right_bgimg_long.png",
                        Padding = new Thickness(0, 0, 16, 0)
                    };
                }
                else
                {
                    temp = new TextSettingItem()
                    {
                        ID = item.Value,
                        Text = item.Key,
                        BgImage = "horizontallist_bgimg_long.png",
                        Padding = new Thickness(0, 0, 0, 0)
                    };
                }
                TextAttributeItemsSource.Add(temp);
                i++;
            }
        }

        // フォントの設定
        void SetFontItems()
        {
            // Same first, middle and last styling as the attribute list, used for the font list.
            FontItemsSource = new ObservableCollection<TextSettingItem>();
            int i = 1;
            // Here Key becomes the ID and Value the image, the reverse of the attribute list.
            foreach (var item in Constants.FontList)
            {
                TextSettingItem temp;
                if (i == 1)
                {
                    // Font IDs come from Constants.FontList and are matched against item.FontId in
                    // the constructor.
                    temp = new TextSettingItem()
                    {
                        ID = item.Key,
                        Image = item.Value,
                        BgImage = "horizontallist_left_bgimg_long.png",
                        Padding = new Thickness(16, 0, 0, 0)
                    };
                }
                else if (Constants.FontList.Count == i)
                {
                    temp = new TextSettingItem()
                    {
                        ID = item.Key,
                        Image = item.Value,
                        BgImage = "horizontallist_right_bgimg_long.png",
                        Padding = new Thickness(0, 0, 16, 0)
                    };
                }
                else
                {
                    temp = new TextSettingItem()
                    {
                        ID = item.Key,
                        Image = item.Value,
                        BgImage = "horizontallist_bgimg_long.png",
                        Padding = new Thickness(0, 0, 0, 0)
                    };
                }
                FontItemsSource.Add(temp);
                i++;
            }
        }

        #endregion
    }
}
