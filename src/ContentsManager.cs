/*
 * Maps each AppDataFolders key to a full path through the platform IDataPathService. It creates
 * one directory per key and clears the temp folder.
 */
using Xamarin.Forms;

namespace MinnanoMeishi
{
    public class ContentsManager
    {
        /// <summary>
        /// Contentsフォルダ以下のパスを返す
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string GetContentsPath(AppDataFolders key)
        {
            return DependencyService.Get<IDataPathService>().GetFullPath(key);
        }

        /// <summary>
        /// コンテンツ格納フォルダを作成する
        /// </summary>
        public static void SetUp()
        {
            // Directory.CreateDirectory leaves existing folders and their content untouched, so
            // this can run on every launch.
            foreach (AppDataFolders key in System.Enum.GetValues(typeof(AppDataFolders)))
            {
                System.IO.Directory.CreateDirectory(GetContentsPath(key));
            }
        }

        /// <summary>
        /// 一時フォルダにたまった背景画像を削除する
        /// </summary>
        public static void ClearTempBgImgFoldrData()
        {
            // Hands only the temp folder path to FileManager.DeleteFiles; the other content
            // folders are not passed.
            FileManager.DeleteFiles(GetContentsPath(AppDataFolders.temp));
        }
    }
}
