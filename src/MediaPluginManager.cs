using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media;

namespace MinnanoMeishi
{
    /// <summary>
    /// Photo picking through Plugin.Media. The picked photo is copied into the app's media folder,
    /// which ClearMediaFolder empties.
    /// </summary>
    public class MediaPluginManager
    {
        private static string MediaFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Media");

        /// <summary>
        /// メディアフォルダの一時ファイルを削除
        /// </summary>
        public static void ClearMediaFolder()
        {
            FileManager.DeleteFiles(MediaFolder);
        }

        /// <summary>
        /// 写真を選択し [0] コピーしたファイルのパス, [1] アルバムのパス を返す。キャンセルは null
        /// </summary>
        public async Task<List<string>> PickPhotoAsyncGetPathAndAlbumPath()
        {
            if (!CrossMedia.Current.IsPickPhotoSupported)
            {
                return null;
            }
            var file = await CrossMedia.Current.PickPhotoAsync();
            if (file == null)
            {
                return null;
            }
            Directory.CreateDirectory(MediaFolder);
            string path = Path.Combine(MediaFolder, Guid.NewGuid().ToString() + Path.GetExtension(file.Path));
            if (!FileManager.FileCopy(file.Path, path))
            {
                return null;
            }
            return new List<string> { path, file.AlbumPath };
        }
    }
}
