using SkiaSharp;
using System;
using Xamarin.Forms;

namespace MinnanoMeishi
{
    /// <summary>
    /// 画像処理
    /// </summary>
    public interface IImageService
    {
        /// <summary>
        /// ImageSourceをSKBitmapに変換
        /// </summary>
        /// <param name="imageSource"></param>
        /// <returns></returns>
        System.Threading.Tasks.Task<SKBitmap> ImageSourceToSKBitmap(ImageSource imageSource);

        /// <summary>
        /// Androidのアルバムパスの画像データをバイト配列に変換する
        /// </summary>
        /// <param name="path"></param>
        /// <returns><see cref="byte"/>配列</returns>
        byte[] AndroidAlbumPathToBytes(string path);

        /// <summary>
        /// ダウンサイズ指定の大きさ以下になるように画像データを減らす
        /// </summary>
        /// <param name="file"></param>
        /// <param name="limitSize"></param>
        /// <returns></returns>
        ImageSource DownSizeImage(String file, double limitSize = 1048576); // 2^20=1MB ImageSource型を返す

        /// <summary>
        /// 指定したファイルパスからbyte配列を取得する
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        byte[] ImageToByte(String filePath);
    }
}
