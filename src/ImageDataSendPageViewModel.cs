/*
 * Builds an order from the cart stored in local managers, uploads the images it references, and
 * hands the serialized order to an order web page. The constructor counts the cart's sets, set
 * bases, card bases and edit items to size one progress step. The send command then calls
 * CreateAndPostCartData, which fetches templates and walks sets, set bases, card bases and edit
 * items to fill orderData, uploading background and material images on the way and adding steps to
 * ProgressValue. A CancellationTokenSource is replaced on each send and cancelled by the cancel
 * command, and it is checked at every loop level. On success orderData is serialized with a
 * resolver that writes null strings as empty strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;
using System.Threading;
using Newtonsoft.Json;

namespace MinnanoMeishi
{
    /// <summary>
    /// View model for the send page; two visibility flags, a progress value and the button text are
    /// exposed as properties that raise change notifications through ViewModelBase.
    /// </summary>
    public class ImageDataSendPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Filled by CreateAndPostCartData and read by the send command; a new instance replaces it
        /// on every send, so after a failed send it holds a partial order, which the command
        /// ignores because it also checks the returned flag.
        /// </summary>
        private OrderData orderData;
        /// <summary>
        /// Created anew at the start of each CreateAndPostCartData call; the cancel command cancels
        /// it, the build loops poll it and the uploads receive it. It stays null until the first
        /// send.
        /// </summary>
        private CancellationTokenSource tokenSource;
        private EditTemplateItemManager editTemplateItemManager;
        private SetManager setManager;
        private SetBaseManager setBaseManager;
        private CardBaseManager cardBaseManager;
        /// <summary>
        /// Fraction of the bar added per counted record; set once in the constructor from
        /// GetAllFileCount, so records added to the cart later do not change it.
        /// </summary>
        private double oneFileProgressValue;

        private string dataSendBtnTxt;
        public string DataSendBtnTxt
        {
            get => dataSendBtnTxt;
            set
            {
                if (dataSendBtnTxt != value)
                {
                    dataSendBtnTxt = value;
                    OnPropertyChanged(nameof(DataSendBtnTxt));
                }
            }
        }

        private double progressValue;
        /// <summary>
        /// No equality guard, so every assignment, even of the same value, raises notifications for
        /// both this property and ProgressText.
        /// </summary>
        public double ProgressValue 
        {
            get => progressValue;
            set
            {
                progressValue = value;
                OnPropertyChanged(nameof(ProgressValue));
                OnPropertyChanged(nameof(ProgressText));
            }
        }

        public string ProgressText
        {
            // Converts the 0 to 1 fraction to a percentage rounded to one decimal, e.g. 0.1234
            // becomes 12.34 and then "12.3"; ToString uses the current culture, so the decimal
            // separator may differ.
            get => (Math.Round(ProgressValue * 100, 1)).ToString();
        }

        private bool prgStackLayoutVisible;
        /// <summary>
        /// This flag and DataSendBtnVisible always end up opposite: each setter sets the other, and
        /// the inequality guard stops the recursion after one bounce, e.g. setting this to true
        /// sets DataSendBtnVisible to false, whose setter tries to set this to true again and finds
        /// it unchanged.
        /// </summary>
        public bool PrgStackLayoutVisible
        {
            get => prgStackLayoutVisible;
            set
            {
                if (prgStackLayoutVisible != value)
                {
                    prgStackLayoutVisible = value;
                    OnPropertyChanged(nameof(PrgStackLayoutVisible));
                    if (prgStackLayoutVisible == true)
                    {
                        DataSendBtnVisible = false;
                    }
                    else
                    {
                        DataSendBtnVisible = true;
                    }
                }
            }
        }

        private bool dataSendBtnVisible;
        /// <summary>
        /// Mirror of PrgStackLayoutVisible; hiding the send button is how the code shows the
        /// progress area, and showing it hides the progress area.
        /// </summary>
        public bool DataSendBtnVisible
        {
            get => dataSendBtnVisible;
            set
            {
                if (dataSendBtnVisible != value)
                {
                    dataSendBtnVisible = value;
                    OnPropertyChanged(nameof(DataSendBtnVisible));
                    if (dataSendBtnVisible == true)
                    {
                        PrgStackLayoutVisible = false;
                    }
                    else
                    {
                        PrgStackLayoutVisible = true;
                    }
                }
            }
        }

        /// <summary>
        /// Both flags start false, so setting the button visible here leaves the progress area
        /// hidden without a further change.
        /// </summary>
        public ImageDataSendPageViewModel()
        {
            DataSendBtnVisible = true;
            ProgressValue = 0;
            DataSendBtnTxt = "データを送信";

            editTemplateItemManager = new EditTemplateItemManager();
            setManager = new SetManager();
            setBaseManager = new SetBaseManager();
            cardBaseManager = new CardBaseManager();

            // Example: one set with one set base whose two card bases hold three edit items in
            // total gives 3 + 2 + 1 + 1 = 7, so each step is 1/7. An empty cart yields 0 and,
            // since this is double division, a step of positive infinity.
            int allFileCount = GetAllFileCount();
            oneFileProgressValue = (double)1 / allFileCount;
        }

        /// <summary>
        /// A new Command is built on every read of the property; the send runs inside
        /// ProcessManager.CanInvoke and ends with ProcessManager.OnComplete.
        /// </summary>
        public Command DataSendBtnCmd
        {
            get
            {
                return new Command(() =>
                {
                    ProcessManager.CanInvoke(async () =>
                    {
                        // A button text equal to this label ends the send at once, before anything
                        // is reset.
                        if (DataSendBtnTxt == "アップロード済み")
                        {
                            return;
                        }

                        //送信ボタンを非活動化する＆プログレスバーを初期化する
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ProgressValue = 0;
                            DataSendBtnVisible = false;
                        });

                        //POSTするデータを作成する(画像のアップロードは内部で行う)
                        bool comp = await CreateAndPostCartData();

                        // Success needs both the true result and a non-null orderData; the order
                        // is serialized with NullToEmptyStringResolver and passed, with the order
                        // URL, to a new WebViewPageViewModel pushed as a page.
                        if (comp == true && orderData != null)
                        {
                            //プログレスバーを100%にする
                            ProgressValue = 1;

                            //データ作成成功 (正常フロー)
                            //注文ページへ
                            JsonSerializerSettings setting = new JsonSerializerSettings();
                            setting.ContractResolver = new NullToEmptyStringResolver();
                            string serializedData = Newtonsoft.Json.JsonConvert.SerializeObject(orderData, setting);
                            await PageManager.PushAsync<WebViewPage>(new WebViewPageViewModel("ご注文", APIManager.OrderUrl, serializedData), true, true, null);
                        }
                        else
                        {
                            // A cancelled token means the user stopped the send, so the false
                            // result passes without an alert; the token is never null once
                            // CreateAndPostCartData has run, since it creates it first.
                            if (tokenSource == null || tokenSource.IsCancellationRequested == false)
                            {
                                //キャンセルボタンが押されていなければエラー
                                //エラー (エラーフロー)
                                await Application.Current.MainPage.DisplayAlert("エラー", "データの送信に失敗しました", "閉じる");
                            }
                        }

                        // Reached after success, failure and cancellation alike, so the button and
                        // progress reset once the awaited page push or alert returns.
                        DataSendBtnVisible = true;

                        ProgressValue = 0;
                        DataSendBtnTxt = "データを送信";

                        ProcessManager.OnComplete();
                    });
                });
            }
        }

        /// <summary>
        /// Cancelling only signals the token; the running CreateAndPostCartData notices it at its
        /// next check or inside an upload and returns false, after which the send command restores
        /// the button. Hiding the button here keeps the progress area showing until then.
        /// </summary>
        public Command CancelBtnCmd
        {
            get
            {
                return new Command(() =>
                {
                    ProgressValue = 0;
                    DataSendBtnVisible = false;

                    // The null-conditional makes a cancel before any send do nothing beyond the
                    // two assignments above.
                    tokenSource?.Cancel();
                });
            }
        }

        /// <summary>
        /// Posts a request built from ReqUdid to the template endpoint on a worker thread and
        /// blocks the caller until the list is set; a non-success status also gives an empty list,
        /// so any front card then finds no template and the order fails.
        /// </summary>
        private List<Template> GetTemplateData()
        {
            System.Threading.Tasks.TaskCompletionSource<List<Template>> comp = new System.Threading.Tasks.TaskCompletionSource<List<Template>>();

            System.Threading.Tasks.Task.Run(async () =>
            {
                string resultContent = await APIManager.Post(APIManager.GetNorvivelAPI(APIManager.NorvivelAPIName.GetTemplateData), new ReqUdid(), null, APIManager.DefaultTimeoutSecond, true);
                RespGetTemplateData result = Newtonsoft.Json.JsonConvert.DeserializeObject<RespGetTemplateData>(resultContent);

                if (result.Status == APIManager.APIStatus.Succeeded)
                {
                    comp.SetResult(result.Data.TemplateList);
                }
                else
                {
                    comp.SetResult(new List<Template>());
                }
            }).ContinueWith(t => comp.TrySetResult(new List<Template>()), System.Threading.Tasks.TaskContinuationOptions.OnlyOnFaulted);

            // Blocking on Result waits for the background task; if the post or deserialization
            // throws, the list is empty too, and the send then fails on the missing template.
            return comp.Task.Result;
        }
        /// <summary>
        /// Counts the same records CreateAndPostCartData visits: the cart sets, their set bases,
        /// the card bases of each set base and the edit items of each card base.
        /// </summary>
        private int GetAllFileCount()
        {
            System.Threading.Tasks.TaskCompletionSource<int> comp = new System.Threading.Tasks.TaskCompletionSource<int>();
            int count = 0;

            System.Threading.Tasks.Task.Run(async () =>
            {
                var sets = setManager.GetCartItems();
                foreach (var set in sets)
                {
                    var setBases = setBaseManager.GetItemsSetId(set.ID);
                    foreach(var setBase in setBases)
                    {
                        var cardBases = cardBaseManager.GetItemsCardId(setBase.CardID);
                        // A set base with no card bases adds only itself to the count, whereas
                        // CreateAndPostCartData returns false for it.
                        if (cardBases != null)
                        {
                            foreach (var cardBase in cardBases)
                            {
                                var editItems = editTemplateItemManager.GetItemsCardBaseId(cardBase.ID);
                                count = count + editItems.Count();
                            }

                            count = count + cardBases.Count();
                        }
                    }

                    count = count + setBases.Count();
                }

                count = count + sets.Count();

                comp.SetResult(count);
            }).ContinueWith(t => comp.TrySetResult(count), System.Threading.Tasks.TaskContinuationOptions.OnlyOnFaulted);

            // Blocking here makes the constructor wait for all manager queries before the view
            // model is ready; if one throws, the count made so far is used.
            return comp.Task.Result;
        }

        /// <summary>
        /// Passes 360 minus the item angle to GestureManager.GetRotatedPoint, e.g. 30 degrees
        /// becomes 330, and stores the first returned point as rotationX and rotationY; x, y,
        /// width, height and angle must already be set on the item.
        /// </summary>
        private void SetRotatePoint(OrderData.Item item)
        {
            var rotatedPoint = GestureManager.GetRotatedPoint(item.x, item.y, item.width, item.height, 360 - item.angle);
            item.rotationX = rotatedPoint[0].X;
            item.rotationY = rotatedPoint[0].Y;
        }

        /// <summary>
        /// Returns true only after every set has been converted; any cancellation, malformed set
        /// base, missing template or failed upload returns false at once, leaving orderData partly
        /// built. Uploads run one at a time, since each is awaited before the next record.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> CreateAndPostCartData()
        {
            tokenSource = new CancellationTokenSource();
            //テンプレートデータの取得
            List<Template> templateList = GetTemplateData();

            //注文データの作成
            orderData = new OrderData();
            orderData.setData = new List<OrderData.SetData>();

            var sets = setManager.GetCartItems();
            foreach (var set in sets)
            {
                if (tokenSource.IsCancellationRequested == true)
                {
                    return false;
                }

                var setData = new OrderData.SetData();
                setData.order = set.Order;
                setData.size = set.Size;
                setData.luster = set.Luster;
                setData.setContents = new List<OrderData.SetContent>();

                var setBases = setBaseManager.GetItemsSetId(set.ID);
                foreach (var setBase in setBases)
                {
                    if (tokenSource.IsCancellationRequested == true)
                    {
                        return false;
                    }

                    var setContent = new OrderData.SetContent();
                    setContent.order = setBase.Order;

                    var cardBases = cardBaseManager.GetItemsCardId(setBase.CardID);
                    // Exactly two card bases are required per set base; null or any other count
                    // fails the whole order.
                    if (cardBases == null || cardBases.Count() != 2)
                    {
                        return false;
                    }

                    foreach (var cardBase in cardBases)
                    {
                        if (tokenSource.IsCancellationRequested == true)
                        {
                            return false;
                        }

                        var cardData = new OrderData.CardData();
                        cardData.cardDirection = cardBase.CardDirection;
                        cardData.items = new List<OrderData.Item>();

                        // Type 1 selects the front of the matching template; any other type uses
                        // the back when TemplateID is positive, and otherwise an empty
                        // TemplateBase so a templateless back still proceeds.
                        TemplateBase template;
                        //表面
                        if (cardBase.Type == 1)
                        {
                            // FirstOrDefault returns null when no template has this ID, and the
                            // order then fails below.
                            template = templateList.Where(w => w.Id == cardBase.TemplateID).FirstOrDefault()?.FrontTemplate;
                        }
                        //裏面
                        else if (cardBase.TemplateID > 0)
                        {
                            template = templateList.Where(w => w.Id == cardBase.TemplateID).FirstOrDefault()?.BackTemplate;
                        }
                        //テンプレ無し
                        else
                        {
                            template = new TemplateBase();
                        }
                        // A template ID absent from templateList, or a matching template lacking
                        // that side, gives null here and ends the build.
                        if (template == null)
                        {
                            return false;
                        }
                        cardData.designImageID = template.BaseDesignId;
                        cardData.frameImageID = template.FrameDesignId;

                        //背景画像
                        if (String.IsNullOrEmpty(cardBase.BackgroundPicturePath) == false)
                        {
                            //API経由で画像ファイルのアップロード
                            string fileContent = await HttpManager.UploadImageFile(cardBase.BackgroundPicturePath, APIManager.GetNorvivelAPI(APIManager.NorvivelAPIName.File),false,tokenSource);
                         
                            //アップロードに失敗した場合
                            var result = Newtonsoft.Json.JsonConvert.DeserializeObject<RespFile>(fileContent);
                            // The upload returns JSON text; a non-success status fails the order,
                            // and on success only the returned image code, not the local path,
                            // goes into the order.
                            if (result.Status != APIManager.APIStatus.Succeeded)
                            {
                                return false;
                            }

                            cardData.backgroundPictureCode = result.Data.ImageCode;
                        }

                        //編集項目
                        var editItems = editTemplateItemManager.GetItemsCardBaseId(cardBase.ID);
                        // Each edit item becomes one OrderData.Item and adds one progress step
                        // after it is appended.
                        foreach (var editItem in editItems)
                        {
                            if (tokenSource.IsCancellationRequested == true)
                            {
                                return false;
                            }

                            var item = new OrderData.Item();
                            item.type = editItem.Type;
                            item.text = editItem.Text;
                            item.textColorId = editItem.TextColorID;
                            item.textDecorationType = editItem.TextDecorationType;
                            item.textEdgeColorId = editItem.TextEdgeColorID;
                            item.fontId = editItem.FontId;
                            item.textPositionId = editItem.TextPositionID;
                            // The cast to int drops any fractional part of the stored size, e.g.
                            // 12.9 becomes 12.
                            item.fontSize = (int)editItem.FontSize;
                            item.textRowType = editItem.TextRowType;
                            item.QRCodeUrl = editItem.QRCodeUrl;
                            item.QRCodeSize = editItem.QRCodeSize;
                            item.stampId = editItem.StampID;
                            item.shapeId = editItem.ShapeID;
                            item.shapeColorId = editItem.ShapeColorID;
                            item.angle = editItem.Angle;
                            item.x = editItem.X;
                            item.y = editItem.Y;
                            item.width = editItem.Width;
                            item.height = editItem.Height;
                            SetRotatePoint(item);

                            //画像素材
                            if (item.type == 5)
                            {
                                //画像ファイル名からのパス生成
                                string pictureMaterialPath = ContentsManager.GetContentsPath(AppDataFolders.ImageMaterial) + "/" + editItem.ImageName;

                                //API経由で画像ファイルのアップロード
                                string fileContent = await HttpManager.UploadImageFile(pictureMaterialPath, APIManager.GetNorvivelAPI(APIManager.NorvivelAPIName.File),false,tokenSource);

                                //アップロードに失敗した場合
                                var result = Newtonsoft.Json.JsonConvert.DeserializeObject<RespFile>(fileContent);
                                if (result.Status != APIManager.APIStatus.Succeeded)
                                {
                                    return false;
                                }

                                item.imageCode = result.Data.ImageCode;
                            }

                            cardData.items.Add(item);

                            //プログレスバー更新
                            ProgressValue = ProgressValue + oneFileProgressValue;
                        }

                        //表面
                        if (cardBase.Type == 1)
                        {
                            // Type 1 fills the front slot and every other type the back slot, so
                            // two card bases of the same kind overwrite each other and leave the
                            // other side null.
                            setContent.front = cardData;
                        }
                        //裏面
                        else
                        {
                            setContent.back = cardData;
                        }
                        
                    }

                    // The set content is added and a step counted only after both card bases
                    // finished without failure.
                    setData.setContents.Add(setContent);

                    //プログレスバー更新
                    ProgressValue = ProgressValue + oneFileProgressValue;
                }

                // Likewise a set enters orderData only when all its set bases succeeded.
                orderData.setData.Add(setData);

                //プログレスバー更新
                ProgressValue = ProgressValue + oneFileProgressValue;
            }

            return true;
        }

        /// <summary>
        /// Replaces the default member list with one JsonProperty per public property returned by
        /// Type.GetProperties, each given a NullToEmptyStringValueProvider; fields are therefore
        /// left out of the JSON.
        /// </summary>
        public class NullToEmptyStringResolver : Newtonsoft.Json.Serialization.DefaultContractResolver
        {
            protected override IList<Newtonsoft.Json.Serialization.JsonProperty> CreateProperties(Type type, Newtonsoft.Json.MemberSerialization memberSerialization)
            {
                return type.GetProperties().Select(p =>
                {
                    var jp = CreateProperty(p, memberSerialization);
                    jp.ValueProvider = new NullToEmptyStringValueProvider(p);
                    return jp;
                }).ToList();
            }
        }

        public class NullToEmptyStringValueProvider : Newtonsoft.Json.Serialization.IValueProvider
        {
            /// <summary>
            /// Property read and written on behalf of the serializer for one member.
            /// </summary>
            PropertyInfo _MemberInfo;
            public NullToEmptyStringValueProvider(PropertyInfo memberInfo)
            {
                _MemberInfo = memberInfo;
            }


            /// <summary>
            /// Only string-typed properties get the substitution: a null string is written as "",
            /// while null values of other types, such as a null list or object, stay null.
            /// </summary>
            public object GetValue(object target)
            {
                var result = _MemberInfo.GetValue(target);
                if (_MemberInfo.PropertyType == typeof(string) && result == null) result = "";

                return result;
            }

            /// <summary>
            /// Used when deserializing; the value is assigned unchanged, so no empty-string mapping
            /// happens in this direction.
            /// </summary>
            public void SetValue(object target, object value)
            {
                _MemberInfo.SetValue(target, value);

            }
        }
    }
}
