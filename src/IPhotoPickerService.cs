using System.Threading.Tasks;

namespace MinnanoMeishi
{
    /// <summary>
    /// 画像のPhotoPicker起動
    /// </summary>
    public interface IPhotoPickerService
    {
        /// <summary>
        /// 写真アプリから写真を選択してファイルパスを取得する
        /// </summary>
        /// <returns></returns>
        Task<string> GetImageAsync();
    }
}
