using System.Threading.Tasks;
using System.Collections.Generic;

namespace MinnanoMeishi
{
    /// <summary>
    /// アラートサービス
    /// </summary>
    public interface IDialogService
    {
        /// <summary>
        /// ダイアログ（Alert）を開いて応答を待つ
        /// </summary>
        /// <param name="title"></param>
        /// <param name="message"></param>
        /// <param name="accept"></param>
        /// <param name="cancel"></param>
        /// <returns></returns>
        Task<bool> DisplayAlert(string title, string message, string accept, string cancel);

        /// <summary>
        /// 無効要素がある時に無効要素として理由を表示するためのアラート
        /// </summary>
        /// <param name="title">アラートタイトル</param>
        /// <param name="message">アラートメッセージ</param>
        /// <param name="txt">入力値</param>
        /// <returns></returns>
        Task<bool> InvalidCanselableDisplayAlert(string title, string message, string txt);

        /// <summary>
        /// 入力フォームを付けて文字を入力させる
        /// </summary>
        /// <param name="title">アラートタイトル</param>
        /// <param name="message">アラートメッセージ</param>
        /// <param name="accept">OKボタン文字列</param>
        /// <param name="cancel">Cancelボタン文字列</param>
        /// <param name="placeholder">入力フォームプレースホルダー文字列</param>
        /// <returns></returns>
        Task<Dictionary<bool, string>> DisplayInputTextAlert(string title, string message, string accept, string cancel, string placeholder, string defaultName = "");

        /// <summary>
        /// ローディング表示
        /// </summary>
        /// <param name="text"></param>
        void ProgressDialogShow(string text = null);

        /// <summary>
        /// ローディング消去
        /// </summary>
        void ProgressDialogClose();

        /// <summary>
        /// ProgressDialogが開いている状態かどうか
        /// </summary>
        /// <returns>表示中ならtrue</returns>
        bool ProgressIsVisible();
    }
}
