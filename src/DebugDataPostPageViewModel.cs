/*
 * Uploads the device's SQLite files and the images referenced by cards to the ErrorFileUpload API,
 * tagging each post with the device Udid, and reports progress to the page. The send command hides
 * the button and calls SendData, which works on a background task. The database files come first
 * and take 30% of the progress; then, per card, the background images and the template item images
 * or barcodes share the other 70%. Any failed upload ends the run, restores the button and shows
 * an alert. The cancel command sets the shared token source, which is checked before each image
 * post.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MinnanoMeishi
{
    public class DebugDataPostPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Null until the first send, hence the null-conditional cancel. It is checked after the
        /// database files are gathered and inside SendImage, so a cancel takes effect at the next
        /// image rather than during a post in progress.
        /// </summary>
        private CancellationTokenSource tokenSource;

        public DebugDataPostPageViewModel()
        {
            // Through the coupled setters, showing the button also keeps the progress layout
            // hidden at start.
            DataSendBtnVisible = true;
            Progress = 0;
            DataSendBtnTxt = "データを送信";
            DataSendBtnCmd = new Command(() => {
                // Does nothing while the button text reads the already-uploaded label.
                if (DataSendBtnTxt.Equals("アップロード済み"))
                {
                    return;
                }
                // The reset is queued to the main thread while SendData starts at once. Hiding the
                // button also shows the progress layout through the coupled setter.
                Device.BeginInvokeOnMainThread(() => {
                    Progress = 0;
                    DataSendBtnVisible = false;
                });
                
                SendData();
            });
            CancelBtnCmd = new Command(() => {
                Progress = 0;
                // Hiding the button keeps the progress layout shown. The running task restores the
                // button when it next notices the cancel.
                DataSendBtnVisible = false;
                tokenSource?.Cancel();
            });

        }

        /// <summary>
        /// データ送信処理
        /// </summary>
        private void SendData()
        {
            // A fresh source per run, so a cancel from an earlier run does not stop this one.
            tokenSource = new CancellationTokenSource();

           
            // Sent as form data with every post, both database files and images.
            var postData = new Dictionary<string, string>
            {
                { "Udid", DeviceInfoManager.Instance.Udid }
            };

            Task.Run(async () => {

                // The returned name is not used. Each entry from GetSqliteFiles gives the upload
                // name as Key and the file data as Value.
                SQLiteManager.Instance.GetSqliteFileName();
                var dbFiles = SQLiteManager.Instance.GetSqliteFiles();
                // A cancel requested while the database files were gathered ends the run here,
                // with the button restored and no alert.
                if (tokenSource.IsCancellationRequested)
                {
                    DataSendBtnVisible = true;
                    return;
                }

                bool isError = false;
                // Every database file is posted even after one fails; isError only decides after
                // the loop whether the run stops.
                foreach (var item in dbFiles)
                {
                    var resposeText = await APIManager.PostFile(APIManager.GetNorvivelAPI(APIManager.NorvivelAPIName.ErrorFileUpload), item.Value, item.Key, postData, "file");
                    var resJson = JsonConvert.DeserializeObject<ResponseBase>(resposeText);
                    if (resJson.Status != APIManager.APIStatus.Succeeded)
                    {
                        isError = true;
                    }
                }
                if (isError)
                {
                    DataSendBtnVisible = true;
                    Device.BeginInvokeOnMainThread(async () => {
                        await Application.Current.MainPage.DisplayAlert("", "データの送信に失敗しました", "閉じる");
                    });
                    return;
                }
                // The database files account for the first 30% of the bar.
                Progress = 0.3;

                var cardManager = new CardManager();
                var cardList = cardManager.GetItems(true).ToList();

                // The remaining 70% is split evenly by card: with 4 cards, each adds 0.175. With
                // no cards the double division gives infinity, but the loop never runs, so it is
                // never added.
                double progressPerCard = 0.7 / cardList.Count();
                var cardBaseManager = new CardBaseManager();
                var templateItemManager = new EditTemplateItemManager();
                foreach (var card in cardList)
                {
                    var cardBaseList = cardBaseManager.GetItemsCardId(card.ID).ToList();
                    foreach (var cardBase in cardBaseList)
                    {
                        // A card base with no background path skips this upload instead of
                        // failing.
                        if (!string.IsNullOrEmpty(cardBase.BackgroundPicturePath))
                        {
                            var res = await SendImage(postData, cardBase.BackgroundPicturePath, cardBase.BackgroundPictureName);
                            // SendImage also returns false after a cancel, so a cancelled run
                            // takes this branch but ends without the failure alert.
                            if (!res)
                            {
                                DataSendBtnVisible = true;
                                if (tokenSource.IsCancellationRequested) return;
                                Device.BeginInvokeOnMainThread(async () => {
                                    await Application.Current.MainPage.DisplayAlert("", "データの送信に失敗しました", "閉じる");
                                });
                                return;
                            }
                        }

                        if (!string.IsNullOrEmpty(cardBase.BackgroundPictureOrgImgPath))
                        {
                            var res = await SendImage(postData, cardBase.BackgroundPictureOrgImgPath, cardBase.BackgroundPictureOrgImgName);
                            if (!res)
                            {
                                DataSendBtnVisible = true;
                                if (tokenSource.IsCancellationRequested) return;
                                Device.BeginInvokeOnMainThread(async () => {
                                    await Application.Current.MainPage.DisplayAlert("", "データの送信に失敗しました", "閉じる");
                                });
                                return;
                            }
                        }

                        // Template items are read per card base in ascending ID order.
                        var templateItemList = templateItemManager.GetItemsCardBaseId(cardBase.ID).ToList();
                        // Only type 5 and type 2 items upload anything; other types pass without a
                        // post. Type 2 posts one file, named ImageName, from the QrCodeImage
                        // folder.
                        foreach (var templateItem in templateItemList)
                        {
                            // Type 5 items post two files: ImageName from the ImageMaterial
                            // folder, then the original at ImageMaterialOrgImg. Unlike the
                            // background checks, an empty path or name for either counts as a
                            // failure and stops the run.
                            if (templateItem.Type == 5) //画像
                            {
                                //アセットに移行したので全部ファイルから送信
                                var res = await SendImage(postData, ContentsManager.GetContentsPath(AppDataFolders.ImageMaterial) + "/" + templateItem.ImageName, templateItem.ImageName);

                                if (!res)
                                {
                                    DataSendBtnVisible = true;
                                    if (tokenSource.IsCancellationRequested) return;
                                    Device.BeginInvokeOnMainThread(async () => {
                                        await Application.Current.MainPage.DisplayAlert("", "データの送信に失敗しました", "閉じる");
                                    });
                                    return;
                                }

                                res = await SendImage(postData, templateItem.ImageMaterialOrgImg, templateItem.ImageMaterialOrgImgName);
                                if (!res)
                                {
                                    DataSendBtnVisible = true;
                                    if (tokenSource.IsCancellationRequested) return;
                                    Device.BeginInvokeOnMainThread(async () => {
                                        await Application.Current.MainPage.DisplayAlert("", "データの送信に失敗しました", "閉じる");
                                    });
                                    return;
                                }

                            }
                            else if (templateItem.Type == 2) //バーコード
                            {
                                //アセットに移行したので全部ファイルから送信
                                var res = await SendImage(postData, ContentsManager.GetContentsPath(AppDataFolders.QrCodeImage) + "/" + templateItem.ImageName, templateItem.ImageName);

                                if (!res)
                                {
                                    DataSendBtnVisible = true;
                                    if (tokenSource.IsCancellationRequested) return;
                                    Device.BeginInvokeOnMainThread(async () => {
                                        await Application.Current.MainPage.DisplayAlert("", "データの送信に失敗しました", "閉じる");
                                    });
                                    return;
                                }
                            }
                        }
                    }
                    // Progress moves only after all of a card's bases and items have been sent.
                    Progress += progressPerCard;
                }

                // Reached when no check ended the run. The bar is set to exactly 1, which the
                // summed shares may miss by rounding, and the page is popped after the alert is
                // closed.
                Device.BeginInvokeOnMainThread(async () => {
                    Progress = 1;
                    await Application.Current.MainPage.DisplayAlert("完了", "データを送信しました", "OK");
                    await PageManager.PopAsync();
                });
            }).ContinueWith(t => {
                // A failed post or an unreadable reply ends the send like any other failure.
                DataSendBtnVisible = true;
                Device.BeginInvokeOnMainThread(async () => {
                    await Application.Current.MainPage.DisplayAlert("", "データの送信に失敗しました", "閉じる");
                });
            }, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// 画像送信処理
        /// </summary>
        /// <param name="postData">送信データ</param>
        /// <param name="filePath">ImageIOのパス</param>
        /// <param name="fileName">送信時のファイル名</param>
        /// <returns>送信結果</returns>
        private async Task<bool> SendImage(Dictionary<string, string> postData, string filePath, string fileName)
        {
            // Returns false, without posting anything, for a missing path or name and for a
            // requested cancel. Callers treat a false as an upload failure unless a cancel was
            // requested.
            if (string.IsNullOrEmpty(filePath) || string.IsNullOrEmpty(fileName))
            {
                return false;
            }
            if (tokenSource.IsCancellationRequested)
            {
                return false;
            }


            // Bytes come from the platform IImageService; a null result gets one retry before the
            // image counts as failed.
            var imgData = DependencyService.Get<IImageService>().ImageToByte(filePath);

            if (imgData == null)
            {
                imgData = DependencyService.Get<IImageService>().ImageToByte(filePath);
            }
            if(imgData == null)
            {
                return false;
            }

            // Uses the same ErrorFileUpload endpoint and "file" form field as the database files.
            // Only a Succeeded status returns true.
            var resposeText = await APIManager.PostFile(APIManager.GetNorvivelAPI(APIManager.NorvivelAPIName.ErrorFileUpload), imgData, fileName, postData, "file");
            var resJson = JsonConvert.DeserializeObject<ResponseBase>(resposeText);
            if (resJson.Status != APIManager.APIStatus.Succeeded)
            {
                return false;
            }
            return true;
        }

        private string dataSendBtnTxt;

        /// <summary>
        /// Bound button label; the send command reads it before starting a run.
        /// </summary>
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
        private double progress;

        /// <summary>
        /// Runs from 0 to 1. The setter also raises ProgressText so the percentage label refreshes
        /// with the bar.
        /// </summary>
        public double Progress
        {
            get => progress;
            set
            {
                if (progress != value)
                {
                    progress = value;
                    OnPropertyChanged(nameof(Progress));
                    OnPropertyChanged(nameof(ProgressText));

                }
            }
        }


        /// <summary>
        /// The fraction shown as a percentage: 0.5 gives "50" and 1 gives "100".
        /// </summary>
        public string ProgressText => (Progress * 100).ToString();

        public Command DataSendBtnCmd { get; set; }
        public Command CancelBtnCmd { get; set; }
        private bool prgStackLayoutVisible;
        private bool dataSendBtnVisible;

        /// <summary>
        /// This setter and DataSendBtnVisible each set the other to the opposite value. The
        /// exchange ends because the second assignment finds its value already in place. For
        /// example, setting DataSendBtnVisible to false sets this to true, whose setter assigns
        /// false to DataSendBtnVisible; that value is unchanged, so nothing further happens.
        /// </summary>
        public bool PrgStackLayoutVisible
        {
            get { return prgStackLayoutVisible; }
            set
            {
                if (prgStackLayoutVisible != value)
                {
                    prgStackLayoutVisible = value;
                    OnPropertyChanged(nameof(PrgStackLayoutVisible));
                    if (prgStackLayoutVisible)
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
        /// <summary>
        /// Set from the background task in SendData as well as from both commands. Each change
        /// flips the progress layout to the opposite state.
        /// </summary>
        public bool DataSendBtnVisible
        {
            get { return dataSendBtnVisible; }
            set
            {
                if (dataSendBtnVisible != value)
                {
                    dataSendBtnVisible = value;
                    OnPropertyChanged(nameof(DataSendBtnVisible));
                    if (dataSendBtnVisible)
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
    }
}
