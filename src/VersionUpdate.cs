/*
 * Response of the version update check. The store data and the force flag are nested under Data.
 */
namespace MinnanoMeishi
{
    /// <summary>
    /// バージョン更新要求Response。Force が0以外は強制更新
    /// </summary>
    public class VersionUpdate : ResponseBase
    {
        public Contents Data { get; set; }

        public class Contents
        {
            public string Stores { get; set; }
            public int Force { get; set; }
        }
    }
}
