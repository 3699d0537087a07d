using System;

namespace MinnanoMeishi
{
    /// <summary>
    /// デバイス関係
    /// </summary>
    public interface IDeviceService
    {
        /// <summary>
        /// 各OS・最新OSでの設定画面を開く
        /// Android:アクセス許可
        /// </summary>
        void OpenAppSettings();

        /// <summary>
        /// 各OS・位置情報の設定画面を開く
        /// </summary>
        void OpenLocationSettings();

        /// <summary>
        /// OSのバージョンを取得する
        /// </summary>
        /// <returns></returns>
        string GetOSVersion();

        /// <summary>
        /// 端末の言語を取得する
        /// </summary>
        /// <returns></returns>
        string GetLanguage();

        /// <summary>
        /// 各OS・画面スリープ・画面ロック制御のフラグをクリアする
        /// </summary>
        void ClearScreenLock();

        /// <summary>
        /// AppCenterに送るアプリケーションのパッケージ名を取得する
        /// </summary>
        /// <returns></returns>
        string GetPackageName();

        /// <summary>
        /// 表示用アプリケーションのバージョンを取得する
        /// </summary>
        /// <returns></returns>
        string GetVersionName();

        /// <summary>
        /// AppCenterに送るアプリケーションのバージョンコードを取得する
        /// </summary>
        /// <returns></returns>
        int GetBuidNumber();

        /// <summary>
        /// 端末固有のユニークIDを取得する。端末ごとに唯一なので個人情報では無いかと 
        /// IDはアプリ再インストールや端末リセットしても値が維持される。
        /// </summary>
        /// <returns></returns>
        string GetDeviceUniqeID();

        /// <summary>
        /// AndroidのAPIのバージョンを取得する
        /// </summary>
        /// <returns></returns>
        int GetAndroidAPIVersion();

        /// <summary>
        /// デバイスのモデル名を取得する
        /// </summary>
        /// <returns></returns>
        string GetDeviceModel();

        /// <summary>
        /// 空き容量（GB）を取得する
        /// </summary>
        /// <returns></returns>
        string GetCapacity();

        /// <summary>
        /// 今日の日付を取得する
        /// </summary>
        /// <returns></returns>
        DateTime GetDateTimeToday();

        /// <summary>
        /// 現在の日付時刻を取得する
        /// </summary>
        /// <returns></returns>
        DateTime GetDateTimeNow();
    }
}
