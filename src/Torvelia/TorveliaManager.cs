/*
 * Builds addresses on a chat host, serializes objects to compact camelCase JSON, and exchanges
 * data with the chat page and the server API. GetURL joins the host, a category subdirectory and
 * the API version. Url uses it to address the page, and GetStartScript turns user and device info
 * into a javascript: call for that page. PostUserBasicInfo sends the user id and device token
 * through PostJson and records a confirmed send in the shared DeviceInfoManager instance.
 */
using Xamarin.Forms;
using System;
using MinnanoMeishi;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using System.Threading.Tasks;

namespace Torvelia
{
    public class TorveliaManager
    {
        /// <summary>
        /// Becomes the version segment of each URL that GetURL builds, e.g.
        /// ".../api/1/user/basicinfo.php".
        /// </summary>
        public const string API_VERSION = "1";
        /// <summary>
        /// Default value of BasicInfo.Version.
        /// </summary>
        public const string NATIVE_VERSION = "1";
        
        /// <summary>
        /// Read once when the class is first initialized, so a later change to CARDAPP_CHAT_HOST
        /// has no effect. The value is used as given, so a trailing slash would produce a double
        /// slash in every URL.
        /// </summary>
        private static readonly string HOST_URL = Environment.GetEnvironmentVariable("CARDAPP_CHAT_HOST") ?? "https://support-chat.example";

        public const string TORVELIA_FLAG = "torveliaFlag";

        /// <summary>
        /// Chooses the subdirectory in GetURL: SPA maps to "spa", used for the chat page, and API
        /// maps to "api", used for server endpoints.
        /// </summary>
        public enum ServerCategory
        {
            SPA = 0,
            API = 1,
        }

        public class Scheme
        {
            public const string LoadJS = "native://loadJavaScript";
            public const string StartChat = "native://startChat";
            public const string ConnectionError = "native://connectionError";
            public const string ApiError = "native://apierror";
            public const string FileUpload = "fileupload://";
        }
        /// <summary>
        /// PNG images embedded as data: URLs, so they can be used wherever a URL is accepted
        /// without fetching anything.
        /// </summary>
        public class DataURL
        {
            public const string SendIcon = "data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAAEsAAAA8CAYAAAFZbncFAAAAAXNSR0IArs4c6QAAB6hJREFUeAHtnH/MVmMYxyultMjbKhVWflRSaVI0M96EFCEjPya2zEyWjVXUps36w2hhtBFry6jJZPiDMcIYIWtYocyvVUt+VYiiXp/r6dxn1znnPufc93nOed/nNdf27dz39fu6nnPOc5/7OW8dOjhQS0vL0o5peghblKxPRDEmDPU6Qp0QLhYFISMRgW1c46G3SQYcvxIjQ6GBGQRKXTjuMzztuZNhBse9WjEmS04lbJJblIOzZlNIxDOTNVpgxrVAZqKOQ9S4ll/YSJOaKJixaUekFVrBKEaORkGOQloY8SQCE0IrFR4TrAkckKiGcp2huMAoZx3FUdgtFH9m3ivXu0XBlKx7kXAkSkLYj7X4ENbGQJ4iVuysspDNUarpQ3EiUg7zZGyhY2zWYc+0UIxlbkowc83T+qWOCTatLoc4eEQyVjTGyyGG65VxZCiOOmd5Q7sr8p2gW5YeskNErs+zmj4ORpmQMP4CeY7kgzpQM5Z/MJ5pHPgeQyeBozz7bYHeOovi7oizQPEJi+IzRtEiq7GM3HpE43JwjRamOYK/SutljlG+OMNR5M6Z6UiEWY6QTbA5SFyb4gTFrnzc+4Jxws5cs3FB4jwLFOSLM7zQY0ZyIlspzVmtzMDiJG0pGet55lhKgz7TSszXClPzGm5MfrIkugPsApoebpVkiTgYvKQjZ4x/LT0pgl0PtmYEzROtL5wUnvuB5XkRCsifdEoKx5PBFwUCFDGZlUgKL51B7eZQxGPMZi/z8RIkxs+anpVIKnDQESvrajjLWyD7kOMRxjFjucp8iuxnbJ2OOJ8LbHSPzQGKi2zKObzMZUTi3m8LbOMR9HD4yS9fm3KMl/bdodVSb/1aSY9JqLaegVdZUjpe5phkuoGwCMbDgS/9kRmkiFBnoO3hf6RlGePN2q60sSVgWD0yuaqz6MXSEok7ikXdFZfLHJ3ZMT2ZLrDplsYjwO9gpYtD9HYDoXNd9Bteh0KOAhtA3zZNlgRGgtdBhFo9KaJPAhsjWUQn8oxXPRHzZvBjNHbq7IRKMiJcD3Af+Ds1tF3wXakJEWMgWGWP5cw9rO6kCHUGeM85ZLbia4UTwu8V4Jts//5Sr4RwLyvYOcDcGP0j5lvcm5sUPnqBJfm+ytGIJxSuDnE/FOEDYHJcqeL5lQn/JBPfW6un/Ocw7grGOzqx7yE4Guep3W+qRXFYnrKSRzY6jA9ZekxVSr7DGaEjBhjf7eGgtimn7RNjnI0BOx2c7kHn7LgDeJ842GqVHnEfqXOs+oNN2joYf8txUNwQnpxDvvRW3I/TnCgS7GUgS4vuNiP4zcCbbL5K4ZHJUu9sDho8mJdAoQdVfG/B8dF5zm1yl4fU8OZpc2DjkdB++OFzoU0ng3ddhqy4iKRWHvwUvP/9p3hUiyXhj9Ns5j94p9TScor2UdeY4PODBCL7+Z5J7fBJwuXcMDe5aSQSfp0QpMkj0GAPXacTVu/iy7pqpgTgKpKfqKY4BFuLrvXp2sHWrkIS4WsD6iMLn4DhPaX4tqH3bcfl47NlO8Aw6cJ0xtvNPHZcirz8Xyco/aFY+clFGZnEdGrTWILOU5ebpz6nRlD5hhTvPeHrc+emFL362ZQ8JehCuFOc5hW9iYHub2k6//M9OkAzjwczwGqwHWiStWJv7yvWI37DqVKw7AycCi4EE8EooC8bpqn0RqqkPQtoygBwNXgafA/qpWXtuR9y1+4CRoO7wNtAdo6roIXtplFU3wdcAuShZTNoTbpFN6oh7llUL3kMA+eBi8Dp4EjQljSVr/0XdAKt2iyaImsLacRkII05GRRd5WFaCcmGVTONej/uvZJm0RTZtR8P5Cw5E7TtjzAk4EiySBxLo6w/YhZuFg3pjuPRYBKQr+GR4FDQXmkriY+mUTvSCshtFk2RV0FlU0/OEjnK/L9G8vrYOBq1J6uwsFk0Rc4SWazJmSJjOXMaheT5Si6NE8GIkpNag78LaJRsgGUTTboUNBLJe3bLwFidOfO+QNZTZdIKHSN3TOTzy4xewNeX2MwF/W3JwpcPcxsomxbZ4jnxyETeKJkAngd7QRW0H6evgstA6pcBMlmIPguqotudmuKjRKbyBqj8vl70k/0JW/nZ02m7Fr3p4BdQJV3l04PCulTQE9wI1qVU8yn8WaC3axB0jwWvgKpJXqhods2rEj0S6FbEMXa3gqoefnEdIYkzvEiebWZDwkPBO5Eyqp/IRl64Ad5mxbsEJlH54pgNfF4MRr0Ukle+c7edXepoFR2SHVdK2f5O3sWkS6sUWWYQkm4CH/vXW9hidZn5l+qLkgaBD4DcSGXD3/zuGYkDXxaYVV+OSyJBG21CAxaCOD0OI7FXJTywIq5c0nxeo/UmkQ+FLs4odn7CAAb68rJW/CenDDe5ohtscRqORxlZzZIq5dK71pY4/DtFoQ6SRyjZT2sfRLJ5zTK9WG6rCKE8GcjfIfnSnxjI74Dth0g4r1lyZt2WVxE68udwrg/x8tw5MM9nw8lJ+lFgoy0wz/FJGH1ZxC63OVO8rxk3+fhtGF0Sf0wVIsM3QaH3AE1R2A8BW0Gc5C+nXH9yN+4a60gB8u0mq/Vwq7qMDPF3GtgIPgd+/z9CGQkoH/8C4Q0yCXaBlxMAAAAASUVORK5CYII=";
            public const string PlusIcon = "data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAAEIAAABFCAYAAAGJVgDGAAAAAXNSR0IArs4c6QAABjdJREFUeAHtmkuLHUUUx2fiiPEFbgRDGCLZuBAEV25040Iwkq3gF9CNbrJ251oQV8GVfgIXEty5EBFUCCQxj0mcMBmTOPERH1HHR+L4/9251dTtW1Vdp25Xz50wBw71OnXOv06frlf34oJHWyJXXBS5/D6XSaV5QrJwAjNQTNtSrMHvhLkGoNfhd+WfBjzk1W9nR3a3tp6favArfDOuPmt0TniUjk2RHJxocAVPoBlx0IwGctt1WqKXK4TSxS6BoAlpelX88JTTHEjfVExDI9Mp0Ei2M85cK322LUd5+umOpUIemBrYWDYF9ZexTGeyTxabqPahq+cj7d5+u59PIWnrKCv71pR/L6Yl6lg6oMTreJ8c+49XbrLZSmJPBk1dPnldMh+LgwhQAAWRaBT3qK15r0aSCItc3qUxFA86ga50SqPr0HLmqNqCwOnpTGNDCHWc8glCFgWfh7R2Tlxepw+8fJPtnNgayUjGMoSgikEVvCUIL4mXiYeGgrhU2Q4kOoRkBx1CCEAykL4P9mhVpoZwzpO94+UnsikFX3mSX3r5vKyewn7xO+IL4uW8Xh1SUnRInEuvdahrmoPx0bS2MrKO/H+t6ljxoMLveqzRrzeBoCNu8BXE8rEXICSfCoiQfJW6EhDREPcQXvXynVkm6bcldUzMmvqd+JL4rPjUOF2Ta/0X9YrqD4tT9FGqsd3GRH9ClUfaDT2Wf5KuNfF5MQP7WnxRfF2D+0vpwhAgsJOkkphIKixpnAcQdzggvSs+JCYoiepvPd5Q/kfxTT2/P5WOqGOu+EyyzznZaikgEvRGNcO+4gQAmvCqiczTNtplaFPJ/pAlPQqzztLAXAsBKK0rBXEyYpBANlMpiC8iljhS1SXFwnEiL4NYf7LJFEQyfkuaH8rRbglQ6+P4OQeAVcYKgtkzh7IvRVBmBcHUnkPrOUJOxgrimuvYka50tE80W0HkbtvYuGTTrgQxF48jd1pmT5JN1seR9YpqovotG4EE/WsVJqI18QXxafEZMbvia1I62lVpxgR057nDMltK3wQIyr3QXIDwRsK5ggmOBQ3P4mEuLDhQNY/Wfxxq2xG6ag3MGihvzwOIjXkAcWMeQFyZBxCfcAzsm45L4aqYqZs7qxtiXsdbei3/VTpFvKK8u3+I6eDOoSzZLFYo4H6hUSD5T1WOnjWtE5V0LSyp01NkDASwXqkkJnI3NtlA70oQnEvMVOKJ1C1t7s5rAmgJCP86cUKZCuw/zFQCglc2RqZdtlNSAiK1dWPPYCYzCM0r3PzGyHTocUrMIFzHSLoeqU9Wm64GnCZN3cHPDSVTNjr79oTDaUpLV9FXZOVJ8QHxsvhxcakuda1EemKHxZs8up7pWA3INUOCZYQfovqmy30rRF9tR6Qm+JLxsDksWp26jFVzhGYtDqGp5bYLW6jdfZAJtc1UV80RY1SpzU8J8MtycGoFL9E56lPbEX1vyvleXIV2myOK9mw5ntttjvD/zMkZX7ZMbUfkfpLIAfyrhKosnRiv7QhuD/h+2wdxZdL7bYQDxk8sD6hwVMwazXLH2o/3mZ03NUt33mBLLkY31YCu+2MChvoVYQn+b2nQERVlb/6h+IWYhBwVa6Kep83ukcHyaeCHMfMxhKeHU1NnRTVnU7WJEgQ4YhYv86ThR8W16Rk9lDdlBCcTuTjdRRzbeaI39zc8iU/S/J3WJvH5pRdVgKOUiF7CmujFYUQvDuROF4ey13l/Ln7vEpAdp9qrxo4PMBPAN3uO2PbUyp4jth2xuueIbUds7KZVI/a6s2SyV+H+428xvzPwAQ9mlXDM701sEmGXp42V4ySOKLpGVj92nOxGAQCzPGGcDRbsjJK+LH5MXELntD/gkrYq8fXxiNbfe7GifPA76awIpP8J6Sh1xKVZ7ef0H70atRzgAZjlpuqMp6dadqjJcn2GEdxVjmAbW0LMQ0Uf8azGhoqI0leDGX2WaMr2x1CO4Kaq5GTIrXWVX5DbHhrKERyZS756nW8DrlUeyhHu4sY6jkEmSkAN5Qiigaiw0llrh1L5QRyh95yLkdx/md1YcN6qK9ROB3HEeBDW/5uQ7/NzQNKXQzrC9Ne6UF9UJHGIGoSGdIR1BTg1iAfGRv4HV7QHWcMmQvkAAAAASUVORK5CYII=";
        }
        /// <summary>
        /// Values of ResponseBase.Status. Succeeded is 0, which is also an int's default, so a
        /// response built without a body reads as Succeeded, and HttpStatus has to be checked
        /// alongside it.
        /// </summary>
        public class Status
        {
            public const int Succeeded = 0;
            public const int ValidationError = 1;
        }
        public class APIName
        {
            public const string UserBasicInfo = "/user/basicinfo.php";
        }


        /// <summary>
        /// Concatenates host, subdirectory, API_VERSION and name, adding no separator before name,
        /// so name needs its own leading "/". For example, API with "/user/basicinfo.php" gives
        /// HOST_URL + "/api/1/user/basicinfo.php". A category value outside the enum returns null.
        /// </summary>
        static public string GetURL(ServerCategory category, string name)
        {
            string subDir = null;
            switch (category)
            {
                case ServerCategory.SPA:
                    subDir = "spa";
                    break;
                case ServerCategory.API:
                    subDir = "api";
                    break;
                default:
                    return null;
            }
            return HOST_URL + "/" + subDir + "/" + API_VERSION + name;
        }

        /// <summary>
        /// Writes JSON without indentation and with camelCase keys, so BasicInfo.UserId becomes
        /// "userId". It is used both for request bodies in PostJson and for the script in
        /// GetStartScript.
        /// </summary>
        public static string SerializeObject(object obj)
        {
            return JsonConvert.SerializeObject(
                obj,
                Newtonsoft.Json.Formatting.None,
                new Newtonsoft.Json.JsonSerializerSettings
                {
                    ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver()
                });
        }

        /// <summary>
        /// Chat page address, HOST_URL + "/spa/1/user/index.html", recomputed on every read.
        /// </summary>
        public static string Url
        {
            get
            {
                return GetURL(ServerCategory.SPA, "/user/index.html");
            }
        }

        /// <summary>
        /// Prefix that makes the string from GetStartScript a javascript: URL, which runs code when
        /// loaded.
        /// </summary>
        const string javaScriptPrefix = "javascript:";

        public static string GetStartScript()
        {
            // BasicInfo and its DeviceInfo are set up by the TorveliaInfo constructor; DeviceInfo
            // queries the device service as it is built.
            TorveliaInfo torveliaInfo = new TorveliaInfo();
            // Fills in identity from DeviceInfoManager: its Udid becomes UserId, and its stored
            // Token becomes DeviceToken.
            torveliaInfo.BasicInfo.UserId = MinnanoMeishi.DeviceInfoManager.Instance.Udid;
            torveliaInfo.BasicInfo.DeviceToken = MinnanoMeishi.DeviceInfoManager.Instance.Token;
            string json = SerializeObject(torveliaInfo);
            // Passes the JSON as the string argument of startChat, e.g.
            // javascript:startChat('{"basicInfo":{...}}'). The loaded page must define startChat
            // for this to do anything.
            return String.Format("{0}startChat('{1}');", javaScriptPrefix, json);
        }

        /// <summary>
        /// Seconds before PostJson gives up. A timeout surfaces as an exception, so it ends in a
        /// null result.
        /// </summary>
        private const int DEFAULT_TIME_OUT_SECOND = 20;

        /// <summary>
        /// Posts parameter as camelCase JSON and returns one of three things. On a 2xx reply it
        /// returns the deserialized T with HttpStatus set. On any other status it returns a blank T
        /// carrying only HttpStatus. If sending, reading or parsing throws, including on timeout,
        /// it returns null. Callers must tell these apart using null and HttpStatus, because Status
        /// is 0 in the blank case.
        /// </summary>
        private static async Task<T> PostJson<T>(string url, object parameter, int timeoutSeconds = DEFAULT_TIME_OUT_SECOND) where T : ResponseBase, new()
        {
            // A new client for each call, disposed when the method returns, so the timeout set
            // below applies to this request only.
            using (HttpClient client = new HttpClient())
            {
                client.Timeout = TimeSpan.FromSeconds(timeoutSeconds);
                try
                {
                    string body = SerializeObject(parameter);
                    var content = new StringContent(body, Encoding.UTF8, "application/json");

                    var response = await client.PostAsync(url, content);
                    if (response.IsSuccessStatusCode)
                    {
                        var json = await response.Content.ReadAsStringAsync();
                        // A body of "null" deserializes to null, so the next line throws and the
                        // catch returns null.
                        var result = JsonConvert.DeserializeObject<T>(json);
                        result.HttpStatus = response.StatusCode;
                        return result;
                    }
                    else
                    {
                        // The new() constraint allows this empty instance: Message stays null and
                        // Status stays 0.
                        var errorResult = new T();
                        errorResult.HttpStatus = response.StatusCode;
                        return errorResult;
                    }

                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Declared async void, so callers cannot await it or observe its outcome. Its only effect
        /// is updating DeviceInfoManager after a confirmed success.
        /// </summary>
        public static async void PostUserBasicInfo(string userId, string deviceToken)
        {
            var url = GetURL(ServerCategory.API, APIName.UserBasicInfo);
            var param = new UserBasicInfo
            {
                UserId = userId,
                DeviceToken = deviceToken,
            };

            var result = await PostJson<UserBasicInfoResponse>(url, param, DEFAULT_TIME_OUT_SECOND);
            // Null means the request failed outright, and nothing is recorded, so
            // TokenHasSentTorvelia keeps whatever value it had.
            if (result != null)
            {
                // Requires exactly HTTP 200 and Status 0. A 204 reply, or a blank error response
                // (Status 0 with a non-200 status), does not count as sent.
                if (result.HttpStatus == System.Net.HttpStatusCode.OK && result?.Status == TorveliaManager.Status.Succeeded)
                {
                    // An empty or null token is still posted but does not mark the token as sent.
                    if (!String.IsNullOrEmpty(deviceToken))
                    {
                        DeviceInfoManager.Instance.TokenHasSentTorvelia = true;
                    }
                }
            }
        }
    }
}
