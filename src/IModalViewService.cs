using System.Threading.Tasks;
using Xamarin.Forms;

namespace MinnanoMeishi
{
    /// <summary>
    /// 写真編集モーダルページ表示用インターフェース
    /// </summary>
    public interface IModalViewService
    {
        /// <summary>
        /// モーダルページ表示
        /// </summary>
        /// <param name="formsView">表示するページ</param>
        /// <returns></returns>
        Task Show(View formsView);

        /// <summary>
        /// モーダルページを閉じて戻る
        /// </summary>
        /// <returns></returns>
        Task Done();

    }
}
