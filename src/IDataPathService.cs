namespace MinnanoMeishi
{
    /// <summary>
    /// アプリデータ格納フォルダのパス取得
    /// </summary>
    public interface IDataPathService
    {
        /// <summary>
        /// フォルダのフルパスを返す
        /// </summary>
        string GetFullPath(AppDataFolders key);
    }
}
