/*
 * Sends the app's HTTP requests to its server and hands every reply back as a JSON string carrying
 * a status code. Request objects are flattened to string dictionaries by ToDictionary. GET sends
 * them as a query string, and Post and PostFile send them as form or multipart bodies. Both POST
 * paths go through PostAsync, which retries, shows alerts on the main page for several error
 * statuses, and builds its own status JSON when the network or the server fails. Endpoint URLs are
 * the host, the api/ path, the API version and a name from NorvivelAPIName.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace MinnanoMeishi
{
    public class APIManager
    {
        /// <summary>
        /// Status codes read from a reply's status field. PostAsync writes 9, 10 and 11 into the
        /// replies it builds itself for an HTTP failure, spent retries and a thrown exception. No
        /// code here uses 7.
        /// </summary>
        public class APIStatus
        {
            public const int Succeeded = 0;
            public const int FatalError = 1;
            public const int Retry = 2;
            public const int ValidationError = 3;
            public const int UnderMaintenance = 4;
            public const int AppVersionError = 5;
            public const int DataVersionError = 6;
            public const int SessionTimeOut = 8;
            public const int HttpConnectError = 9;
            public const int RetryFalse = 10;

            public const int Exception = 11;
        }

        /// <summary>
        /// These page URLs are fixed once, when the class is first used. A later change to
        /// CARDAPP_HOST reaches endpoint URLs from GetNorvivelAPI, which reads the host on every
        /// call, but not these.
        /// </summary>
        public static string HisotryUrl = WebBaseURL() + "history/index.php";
        public static string NewsUrl = WebBaseURL() + "news/index.php";
        public static string OrderUrl = WebBaseURL() + "order/";

        public static string AboutUrl = WebBaseURL() + "read/about.html";
        public static string UserpolicyUrl = WebBaseURL() + "read/terms_of_service.html";
        public static string PrivacypolicyUrl = WebBaseURL() + "read/privacy_policy.html";
        public static string LicenseUrl = WebBaseURL() + "read/license.html";
        public static string SpecialCommercialLawUrl = WebBaseURL() + "read/sp_com_trans.html";

        private const int MinimunAPIVersion = 1;
        private static string _APIVersion;

        /// <summary>
        /// Version segment of every endpoint path. While unset, or after being set to null, it
        /// reads as "1" from MinimunAPIVersion.
        /// </summary>
        public static string APIVersion
        {
            get
            {
                if (_APIVersion == null)
                {
                    return MinimunAPIVersion.ToString();
                }
                return _APIVersion;
            }

            set
            {
                _APIVersion = value;
            }
        }

        /// <summary>
        /// Every URL starts here: the CARDAPP_HOST environment variable when it is set, else a
        /// built-in host. The value must end with a slash, because BaseURL and WebBaseURL append
        /// their paths straight after it.
        /// </summary>
        public static string HostName()
        {
            return System.Environment.GetEnvironmentVariable("CARDAPP_HOST") ?? "https://app.cardorder.example/";
        }

        public static string BaseURL()
        {
            return HostName() + "api/";
        }

        public static string WebBaseURL()
        {
            return HostName() + "app/";
        }

        public static class NorvivelAPIName
        {
            public const string AppVersion = "app_version.php";
            public const string AddDevice = "add_device.php";
            public const string GetBaseDesign = "get_base_design.php";
            public const string GetFrameDesign = "get_frame_design.php";
            public const string GetStampData = "get_stamp_data.php";
            public const string GetShapeData = "get_shape_data.php";
            public const string CreateObjectImage = "create_object_image.php";
            public const string CreateQrImage = "create_qr_image.php";
            public const string File = "file.php";
            public const string CreateTemplateData = "create_template_data.php";
            public const string ErrorFileUpload = "error_file_upload.php";
            public const string Information = "information.php";
            public const string InformationRead = "information_read.php";
            public const string GetPrice = "get_price.php";
            public const string GetCategoryData = "get_category_data.php";
            public const string GetTemplateData = "get_template_data.php";
            public const string CanProtrudeStamps = "can_protrude_stamps.php";
            public const string CreateOrderThumbnailData = "create_order_thumbnail_data.php";
            public const string CheckOrderMaxNum = "check_order_max_num.php";
        }

        /// <summary>
        /// Example: with APIVersion unset and AddDevice as the name, the result is the host
        /// followed by api/1/add_device.php.
        /// </summary>
        public static string GetNorvivelAPI(string apiName)
        {
            return BaseURL() + APIVersion + "/" + apiName;
        }

        /// <summary>
        /// Flattens an object to name/value strings by round-tripping it through JSON, so the
        /// serialized property names become the keys. A nested object or array in the properties
        /// cannot be read back as a string value. A null object gives null.
        /// </summary>
        public static Dictionary<string, string> ToDictionary(object data)
        {
            string json = JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.None);
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
        }

        /// <summary>
        /// Defaults for the HTTP calls: timeout in seconds, maximum POST attempts, and the wait in
        /// milliseconds before another attempt after a Retry status.
        /// </summary>
        public const int DefaultTimeoutSecond = 30;
        public const int RetryCount = 3;
        public const int RetryInterval = 3000;

        /// <summary>
        ///  GetApi通信処理
        /// </summary>
        public static async Task<string> GET(string apiUrl, object obj)
        {
            // A null object sends the URL with no query string.
            Dictionary<string, string> postData = null;
            if (obj != null)
            {
                postData = ToDictionary(obj);
            }

            // Values are URL-encoded, so '&', '=' or spaces in a value stay part of it.
            MakeGetParam(ref apiUrl, postData);

            using HttpClient client = new HttpClient();
            try
            {
                // Any thrown failure, including a timeout after this many seconds, lands in the
                // catch and gives null. A non-success HTTP status is not caught, and its body is
                // returned like any other.
                client.Timeout = TimeSpan.FromSeconds(DefaultTimeoutSecond);
                HttpResponseMessage response = await client.GetAsync(apiUrl);
                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static void MakeGetParam(ref string apiUrl, Dictionary<string, string> dictionary)
        {
            if (dictionary != null)
            {
                string str = "?";
                int c = 1;
                foreach (KeyValuePair<string, string> pair in dictionary)
                {
                    // Only values are encoded; keys go in as they are. Example: {a: "x y", b: "1"}
                    // gives ?a=x+y&b=1, and the counter c leaves the & off the last pair. An empty
                    // dictionary still appends a lone ?.
                    string param = pair.Key + "=" + System.Net.WebUtility.UrlEncode(pair.Value);
                    str += param;
                    if (c < dictionary.Count)
                    {
                        str += "&";
                    }

                    c++;
                }

                apiUrl = apiUrl + str;
            }
        }

        public static async Task<string> Post(string apiUrl, object obj, Action errorCallback = null, int timeoutSecond = DefaultTimeoutSecond, bool showError = true)
        {
            // Failures while flattening obj or building the form body happen here, before
            // PostAsync, so they are not turned into a status reply.
            Dictionary<string, string> postData = ToDictionary(obj);
            FormUrlEncodedContent content = new FormUrlEncodedContent(postData);

            string responseStr = await PostAsync(apiUrl, content, timeoutSecond, showError);
            // The caller's errorCallback runs when the reply's status is not Succeeded.
            if (errorCallback != null && JsonConvert.DeserializeObject<ResponseBase>(responseStr)?.Status != APIStatus.Succeeded)
            {
                errorCallback();
            }
            return responseStr;
        }

        /// <summary>
        /// Tries at most RetryCount (3) times. Only the Retry status, or the user choosing retry
        /// after FatalError, goes round again; every other outcome returns at once. Each attempt
        /// sends a fresh copy of the content's bytes and headers.
        /// </summary>
        private static async Task<string> PostAsync(string url, HttpContent content, int timeoutSeconds, bool showError = true)
        {
            using HttpClient client = new HttpClient();
            client.Timeout = TimeSpan.FromSeconds(timeoutSeconds);

            try
            {
                byte[] body = await content.ReadAsByteArrayAsync();
                for (int i = 0; i < RetryCount; i++)
                {
                    VersionUpdate vup = null;
                    HttpResponseMessage response = null;
                    string responseStr = null;
                    ResponseBase responseBase = null;

                    var attempt = new ByteArrayContent(body);
                    // Only the Content-Type header is carried over. For a multipart body it holds
                    // the boundary that the copied bytes were written with.
                    attempt.Headers.ContentType = content.Headers.ContentType;
                    response = await client.PostAsync(url, attempt);

                    // A non-2xx reply ends all attempts at once. After the alert, the caller gets
                    // a built reply with status 9 and the HTTP status name as its message, such as
                    // NotFound.
                    if (!response.IsSuccessStatusCode)
                    {
                        await Application.Current.MainPage.DisplayAlert("通信エラー", "通信に失敗しました", "閉じる");
                        return "{\"status\":" + APIStatus.HttpConnectError + ", \"message\":\"" + response.StatusCode + "\", \"data\":{ }}";
                    }

                    responseStr = await response.Content.ReadAsStringAsync();
                    responseBase = JsonConvert.DeserializeObject<ResponseBase>(responseStr);

                    // With showError false, any parsed reply is returned after the first attempt.
                    // Retry and FatalError then get no alert and no further attempt.
                    if (!showError)
                    {
                        return responseStr;
                    }

                    // A status with no case here, such as 7 or an unknown code, falls out of the
                    // switch and starts the next attempt at once, with no delay. An empty body
                    // parses to null, so reading Status throws and the catch returns status 11.
                    switch (responseBase.Status)
                    {
                        case APIStatus.Succeeded:
                            return responseStr;
                        case APIStatus.FatalError:
                            // DisplayAlert returns true for its first button. Choosing the retry
                            // button leaves the switch for another attempt, and cancel returns the
                            // reply.
                            if (!await Application.Current.MainPage.DisplayAlert("エラー", responseBase.Message, "再試行", "キャンセル"))
                            {
                                return responseStr;
                            }

                            break;
                        case APIStatus.Retry:
                            await System.Threading.Tasks.Task.Delay(RetryInterval);
                            break;
                        case APIStatus.ValidationError:
                            await Application.Current.MainPage.DisplayAlert("エラー", responseBase.Message, "確認");
                            return responseStr;
                        case APIStatus.UnderMaintenance:
                            await Application.Current.MainPage.DisplayAlert("メンテナンス中", responseBase.Message, "確認");
                            return responseStr;
                        case APIStatus.AppVersionError:
                        {
                            vup = JsonConvert.DeserializeObject<VersionUpdate>(responseStr);

                            // When Data.Force is nonzero, this loop has no exit: after each
                            // dismissal the alert and the store link come back, so the flow cannot
                            // go on past a forced update.
                            do
                            {
                                await Application.Current.MainPage.DisplayAlert("新しいアプリがあります。", responseBase.Message, "アップデート");

                                if (!string.IsNullOrEmpty(vup.Data.Stores))
                                {
                                    Device.OpenUri(new Uri(vup.Data.Stores));
                                }
                            }
                            while (vup.Data.Force != 0);
                            return responseStr;
                        }
                        case APIStatus.DataVersionError:
                        {
                            await Application.Current.MainPage.DisplayAlert("新しいデータがあります。", responseBase.Message, "ダウンロード");
                            vup = JsonConvert.DeserializeObject<VersionUpdate>(responseStr);
                            return responseStr;
                        }
                        case APIStatus.SessionTimeOut:
                            return responseStr;
                    }
                }

                // Reached only when all three passes ended with a Retry status, a retry choice
                // after FatalError, or an unlisted status.
                await Application.Current.MainPage.DisplayAlert("エラー", "通信に失敗しました", "閉じる");
                return "{\"status\":" + APIStatus.RetryFalse + ", \"message\":\"リトライ失敗\", \"data\":{ }}";
            }
            catch (Exception e)
            {
                // Double quotes and colons in the exception message become spaces before the
                // message goes between the quotes of this hand-built JSON. Timeouts also end here.
                return "{\"status\":" + APIStatus.Exception + ", \"message\":\"" + e.Message.Replace("\"", " ").Replace(":", " ") + "\", \"data\":{ }}";
            }
        }

        public static async Task<string> PostFile(string url, byte[] fileData, string fileName, Dictionary<string, string> DictionaryData, string fileType = "file", Action errorCallback = null, int timeoutSecond = APIManager.DefaultTimeoutSecond)
        {
            MultipartFormDataContent multipartContent = new MultipartFormDataContent();

            // Each dictionary entry becomes a text part named by its key. The file goes last, as a
            // part named fileType (default "file") with the given file name. DictionaryData must
            // not be null.
            foreach (KeyValuePair<string, string> pair in DictionaryData)
            {
                multipartContent.Add(new StringContent(pair.Value), pair.Key);
            }

            multipartContent.Add(new StreamContent(new System.IO.MemoryStream(fileData)), fileType, fileName);

            // Unlike Post, this offers no showError switch, so PostAsync's alerts are always on
            // here.
            string responseStr = await PostAsync(url, multipartContent, timeoutSecond);
            // The caller's errorCallback runs when the reply's status is not Succeeded.
            if (errorCallback != null && JsonConvert.DeserializeObject<ResponseBase>(responseStr)?.Status != APIStatus.Succeeded)
            {
                errorCallback();
            }
            return responseStr;
        }
    }
}
