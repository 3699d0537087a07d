/*
 * Static helpers that wrap the event-based WebClient transfers in tasks. DownloadWebImageFile
 * resolves to true on success and false on error, cancellation or a 20-second timeout.
 * UploadImageFile resolves to the server's response text, or to a status-1 error string when the
 * upload fails. DownloadTemplateFile returns WebClient's own download task.
 */
using System;
using System.Collections.Specialized;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using Xamarin.Forms;

namespace MinnanoMeishi
{
    public class HttpManager
    {
        public static Task<bool> DownloadWebImageFile(string dlImagPath, string savePath)
        {
            TaskCompletionSource<bool> cmp = new TaskCompletionSource<bool>();

            // Shared between the completion handler and the timeout task. It is set after
            // completion, so the timer does not cancel a finished download.
            bool downloadWebImageFileCmp = false;
            try
            {
                WebClient client = new WebClient();
                client.DownloadFileCompleted += (sender, e) => {
                    try
                    {
                        // A failed or cancelled download reports false. A completion that comes
                        // after the timeout has already set the result throws here and goes to the
                        // catch block.
                        cmp.SetResult(e.Error == null && !e.Cancelled);
                    }
                    catch (Exception)
                    {
                        try
                        {
                            // This second SetResult also throws when the result is already set.
                            // That exception is logged.
                            cmp.SetResult(false);
                        }
                        catch (Exception ex)
                        {
                            LogManager.WriteMsg(ex);
                        }
                        ProcessManager.OnComplete();
                    }
                    downloadWebImageFileCmp = true;
                    client.Dispose();
                };
                client.DownloadFileAsync(new Uri(dlImagPath), savePath);
                // After 20000 ms an unfinished download is cancelled and the task resolves to
                // false. TrySetResult does not throw if completion won the race.
                Task.Run(async () =>
                {
                    await Task.Delay(20000);
                    if (downloadWebImageFileCmp)
                    {
                        return;
                    }
                    client.CancelAsync();
                    cmp.TrySetResult(false);
                });
            }
            catch (Exception)
            {
                // Exceptions raised while starting the download, for example from an invalid URI
                // in new Uri, resolve to false at once.
                cmp.SetResult(false);
            }
            return cmp.Task;
        }

        public static Task<string> UploadImageFile(string upImgPath, string api, bool templateFlag, CancellationTokenSource cancelToken = null)
        {
            TaskCompletionSource<string> cmp = new TaskCompletionSource<string>();
            bool uploadImageCmp = false;
            try
            {
                WebClient client = new WebClient();
                client.UploadFileCompleted += async (sender, e) =>
                {
                    try
                    {
                        // Reading e.Result throws when the upload failed or was cancelled. Those
                        // cases go to the catch block and resolve to the status-1 string.
                        string result = System.Text.UTF8Encoding.UTF8.GetString(e.Result);
                        cmp.SetResult(result);
                    }
                    catch (Exception)
                    {
                        string str = "{status:1,message: \"UploadImageFile UploadFileCompleted Exception\",data:{imageCode: \"\", expire: \"\"}}";
                        try
                        {
                            cmp.SetResult(str);
                        }
                        catch (Exception e1)
                        {
                            LogManager.WriteMsg(e1);
                        }
                    }
                    uploadImageCmp = true;
                    client.Dispose();
                };
                // Adds templateFlag=1 to the upload URL's query string.
                if (templateFlag)
                {
                    NameValueCollection nvc = new NameValueCollection();
                    nvc.Add("templateFlag", "1");
                    client.QueryString = nvc;
                }
                client.UploadFileAsync(new Uri(api), upImgPath);
                // Cancellation is checked only when a progress event fires. Unlike the download,
                // the upload has no timeout.
                client.UploadProgressChanged += async (sender, e) =>
                {
                    if (cancelToken != null)
                    {
                        if (cancelToken.IsCancellationRequested == true)
                        {
                            client.CancelAsync();
                        }
                    }
                };
            }
            catch (Exception)
            {
                string str = "{status:1,message: \"UploadImageFile Exception\",data:{imageCode: \"\", expire: \"\"}}";
                cmp.SetResult(str);
            }
            return cmp.Task;
        }


        /// <summary>
        /// ファイルのダウンロード処理
        /// </summary>
        public static Task DownloadTemplateFile(string address, string fileName)
        {
            using (System.Net.WebClient wc = new System.Net.WebClient())
            {
                wc.DownloadProgressChanged += (object sender,
                    System.Net.DownloadProgressChangedEventArgs e) =>
                {
                };

                wc.DownloadFileCompleted += (object sender,
                    System.ComponentModel.AsyncCompletedEventArgs e) =>
                {
                };
                // An exception raised while starting the download, such as a malformed address,
                // yields an already completed task. Failures during the transfer surface through
                // the returned task.
                try
                {
                    return wc.DownloadFileTaskAsync(new Uri(address), fileName);
                }
                catch
                {
                    //エラー時は見なかったことに
                    return Task.CompletedTask;
                }

            };
        }
    }
}
