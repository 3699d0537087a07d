/*
 * One entry of a text settings list: the display values are set once, and only the selection flag
 * tells bound views when it changes.
 */
using Xamarin.Forms;

namespace MinnanoMeishi
{
    /// <summary>
    /// テキスト設定リスト（行、フォント、縁取り、向き、属性）の項目
    /// </summary>
    public class TextSettingItem : ViewModelBase
    {
        public int ID { get; set; }

        public string Text { get; set; }

        public string Image { get; set; }

        public string BgImage { get; set; }

        public Thickness Padding { get; set; }

        bool isSelected;
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                // The equality check means a set to the same value raises no change notice.
                if (isSelected != value)
                {
                    isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }
    }
}
