namespace MinnanoMeishi
{
    /// <summary>
    /// アプリストア開く
    /// </summary>
    public interface IWebService
    {
        /// <summary>
        /// ストアのページを開く
        /// </summary>
        void GoStorePage(string storeUrl);

        /// <summary>
        /// ブラウザでページを開く
        /// </summary>
        void Open(System.Uri uri);

        /// <summary>
        /// ネットワーク接続の有無
        /// </summary>
        /// <returns></returns>
        bool CheckNetwork();
    }
}
