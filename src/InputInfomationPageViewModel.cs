/*
 * Loads the last saved input as the form's model when the page opens, and on 次へ turns the
 * template's item lists into filled copies before opening the card editor. NextCmd runs under the
 * ProcessManager guard: it passes each CacheInputData property value to ValidateText, stores the
 * input as JSON, then fills a copy of the front list and then of the back list on a worker thread
 * through SetItemsData. SetItemsData asks the server for each text or QR image, and Download
 * stores it under a fresh name. Every early exit calls OnComplete itself; on success
 * PageManager.PushAsync releases the guard.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace MinnanoMeishi
{
    /// <summary>
    /// 名刺に載せる情報の入力。入力はキャッシュして次回の初期値にする。
    /// 次へで、テンプレートの各テキスト項目に属性の項目の文字を入れて画像にし、QRコードを作り、
    /// スタンプ・図形の画像を設定して名刺編集へ進む。空の項目の要素は名刺に載せない
    /// </summary>
    public class InputInfomationPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Only the direction and background picture are read from the templates; backTemplate may
        /// be null, and then the back side takes the front's direction and gets no background
        /// image.
        /// </summary>
        FrontTemplate frontTemplate;
        BackTemplate backTemplate;
        /// <summary>
        /// These lists are never edited here; NextCmd fills and prunes JSON copies of them.
        /// </summary>
        ObservableCollection<EditTemplateItem> frontItems;
        ObservableCollection<EditTemplateItem> backItems;

        public InputInfomationPageViewModel(FrontTemplate _frontTemplate, BackTemplate _backTemplate, ObservableCollection<EditTemplateItem> _frontItems, ObservableCollection<EditTemplateItem> _backItems)
        {
            frontTemplate = _frontTemplate;
            backTemplate = _backTemplate;
            frontItems = _frontItems;
            backItems = _backItems;

            // An empty or missing cache gives a blank CacheInputData.
            string json = DeviceInfoManager.Instance.CacheInputDataJson;
            Input = string.IsNullOrEmpty(json) ? new CacheInputData() : JsonConvert.DeserializeObject<CacheInputData>(json);
        }

        public CacheInputData Input { get; }

        /// <summary>
        /// PopAsync releases the guard taken by CanInvoke once the pop ends.
        /// </summary>
        public Command NavCmd => new Command(() => ProcessManager.CanInvoke(() => PageManager.PopAsync()));

        public Command NextCmd
        {
            get
            {
                return new Command(() =>
                {
                    ProcessManager.CanInvoke(async () =>
                    {
                        // Stops at the first value ValidateText rejects; the guard is released
                        // here because no navigation follows.
                        foreach (var property in typeof(CacheInputData).GetProperties())
                        {
                            if (!MultipleFileCommonProcess.ValidateText(property.GetValue(Input) as string))
                            {
                                ProcessManager.OnComplete();
                                return;
                            }
                        }
                        // Saved only after every value has passed, so the cache never holds input
                        // that failed validation.
                        DeviceInfoManager.Instance.CacheInputDataJson = JsonConvert.SerializeObject(Input);

                        DependencyService.Get<IDialogService>().ProgressDialogShow("名刺を作成中");
                        int frontDirection = frontTemplate.CardDirection;
                        // Example: with no back template, a vertical front gives a vertical back
                        // as well.
                        int backDirection = backTemplate?.CardDirection ?? frontDirection;
                        // Each 次へ starts again from the template's items as handed over.
                        var front = Copy(frontItems);
                        var back = Copy(backItems);
                        // Because of &&, the back side is filled only if the front succeeded, and
                        // the progress dialog stays up until both finish or one fails.
                        bool success = await Task.Run(async () => await SetItemsData(front, frontDirection) && await SetItemsData(back, backDirection));
                        DependencyService.Get<IDialogService>().ProgressDialogClose();
                        // On failure the copies are dropped and the guard is released, so the next
                        // 次へ starts again from the untouched lists.
                        if (!success)
                        {
                            await Application.Current.MainPage.DisplayAlert("エラー", "名刺の作成に失敗しました。通信環境を見直してください", "閉じる");
                            ProcessManager.OnComplete();
                            return;
                        }

                        // 背景写真のあるテンプレートは一時背景画像を作る
                        if (!string.IsNullOrEmpty(frontTemplate.BackgroundOriginalPicture))
                        {
                            // The size follows the side's direction, so a vertical front gets the
                            // short side as width and the long side as height.
                            MultipleFileCommonProcess.SaveTempBgImage(frontTemplate, null, CardWidth(frontDirection), CardHeight(frontDirection), 1);
                        }
                        if (!string.IsNullOrEmpty(backTemplate?.BackgroundOriginalPicture))
                        {
                            MultipleFileCommonProcess.SaveTempBgImage(null, backTemplate, CardWidth(backDirection), CardHeight(backDirection), 1);
                        }

                        // The editor receives the filled copies, not the lists this page was
                        // given.
                        await PageManager.PushAsync<CardEditPage>(new CardEditPageViewModel(frontTemplate, backTemplate, front, back, 0, CardEditMode.Card, new List<string>()));
                    });
                });
            }
        }

        /// <summary>
        /// Deep copy by a JSON round trip, so removals and edits on the copy leave the caller's
        /// items untouched; only what Json.NET serializes is carried over.
        /// </summary>
        static ObservableCollection<EditTemplateItem> Copy(ObservableCollection<EditTemplateItem> items) => JsonConvert.DeserializeObject<ObservableCollection<EditTemplateItem>>(JsonConvert.SerializeObject(items));

        /// <summary>
        /// Horizontal gives the long side as width, and CardHeight then gives the short side; any
        /// other direction value swaps them.
        /// </summary>
        static double CardWidth(int direction) => direction == (int)AppConst.DirectionCard.Horizontal ? MeishiSizeManager.MeishiLongSideBaseSize : MeishiSizeManager.MeishiShortSideBaseSize;

        static double CardHeight(int direction) => direction == (int)AppConst.DirectionCard.Horizontal ? MeishiSizeManager.MeishiShortSideBaseSize : MeishiSizeManager.MeishiLongSideBaseSize;

        /// <summary>
        /// The input field that a text item's TextAttribute names.
        /// </summary>
        public static string GetAttributeText(CacheInputData input, int textAttribute)
        {
            // Reverse lookup: the first entry whose value equals the attribute gives its key,
            // which is used as a CacheInputData property name. An unknown attribute yields a
            // default entry with a null key, so null is returned; a key that names no property, or
            // a non-string property, also gives null.
            string name = Constants.TextAttributeList.FirstOrDefault(a => a.Value == textAttribute).Key;
            return name == null ? null : typeof(CacheInputData).GetProperty(name)?.GetValue(input) as string;
        }

        /// <summary>
        /// Fills the side's items from the input; false when an image could not be made.
        /// </summary>
        async Task<bool> SetItemsData(ObservableCollection<EditTemplateItem> items, int cardDirection)
        {
            // Fetched once per side and shared by every item.
            var stampList = TopPageViewModel.GetStampData();
            var shapeList = TopPageViewModel.GetShapeData();
            // Loops over a snapshot because items are removed from the collection inside the loop,
            // and enumerating the collection itself would throw.
            foreach (EditTemplateItem item in items.ToList())
            {
                // A text item with no input is dropped from the copy and never reaches
                // SetEditTemplateData.
                if (item.Type == 1)
                {
                    item.Text = GetAttributeText(Input, item.TextAttribute);
                    if (string.IsNullOrEmpty(item.Text))
                    {
                        items.Remove(item);
                        continue;
                    }
                    // A non-Succeeded status or a failed download ends the whole side with false;
                    // items already filled stay filled, but the copy is thrown away.
                    RespCreateObjectImage resp = await TopPageViewModel.GetTextImage(item, cardDirection);
                    if (resp.Status != APIManager.APIStatus.Succeeded || !await Download(resp.Data.ImageUrl, AppDataFolders.tempTextImage, item))
                    {
                        return false;
                    }
                    // The server's measured size replaces the template's, and CautionVisible is
                    // set when the text falls outside the print range.
                    item.Width = resp.Data.Width;
                    item.Height = resp.Data.Height;
                    item.CautionVisible = !resp.Data.InRange;
                }
                else if (item.Type == 2)
                {
                    // Every QR item takes the same Qr input; the server builds the image at the
                    // item's own QRCodeSize.
                    item.QRCodeUrl = Input.Qr;
                    if (string.IsNullOrEmpty(item.QRCodeUrl))
                    {
                        items.Remove(item);
                        continue;
                    }
                    // Unlike text items, the request is posted and the reply parsed here.
                    string encRes = await APIManager.Post(APIManager.GetNorvivelAPI(APIManager.NorvivelAPIName.CreateQrImage), new ReqCreateQrImage { url = item.QRCodeUrl, size = item.QRCodeSize });
                    RespCreateObjectImage resp = JsonConvert.DeserializeObject<RespCreateObjectImage>(encRes);
                    if (resp.Status != APIManager.APIStatus.Succeeded || !await Download(resp.Data.ImageUrl, AppDataFolders.tempQrCodeImage, item))
                    {
                        return false;
                    }
                }
                // Every item that is kept, of any type, goes through SetEditTemplateData.
                TopPageViewModel.SetEditTemplateData(item, stampList, shapeList);
            }
            // Reached only when every text and QR item got its image.
            return true;
        }

        /// <summary>
        /// Downloads the image into the temp folder under a new name, which the item keeps.
        /// </summary>
        static async Task<bool> Download(string url, AppDataFolders folder, EditTemplateItem item)
        {
            // Each call makes a new GUID name, so a repeated 次へ never overwrites an earlier image;
            // the name is set on the item even if the download then fails.
            item.ImageName = Guid.NewGuid().ToString() + ".png";
            return await HttpManager.DownloadWebImageFile(url, ContentsManager.GetContentsPath(folder) + "/" + item.ImageName);
        }
    }
}
