/*
 * View-model that keeps the card orientation given at construction as a read-only property and
 * nothing more.
 */
namespace MinnanoMeishi
{
    /// <summary>
    /// テンプレート作成モードのイラスト名刺作成
    /// </summary>
    public class IllustrationSetPageViewModel : ViewModelBase
    {
        public CardOrientation Orientation { get; }

        public IllustrationSetPageViewModel(CardOrientation orientation)
        {
            Orientation = orientation;
        }
    }
}
