/*
 * Version-check reply: whether a newer version exists, whether it is required, and the store page
 * for each platform.
 */
namespace MinnanoMeishi
{
    /// <summary>
    /// アプリバージョン確認Response
    /// </summary>
    public class RespAppVersion : ResponseBase
    {
        public Contents Data { get; set; }

        public class Contents
        {
            public bool ExistNewVersion { get; set; }
            public bool IsRequired { get; set; }
            public string AppStoreUrl { get; set; }
            public string GooglePlayUrl { get; set; }
        }
    }
}
