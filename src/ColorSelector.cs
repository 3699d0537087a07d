/*
 * One entry in a colour picker list: an ID, a colour or background image, padding and a selection
 * flag.
 */
using Xamarin.Forms;

namespace MinnanoMeishi
{
    /// <summary>
    /// 色選択リストの項目
    /// </summary>
    public class ColorSelector : ViewModelBase
    {
        public int ID { get; set; }

        public Color Color { get; set; }

        public string BgImage { get; set; }

        public Thickness Padding { get; set; }

        bool isSelected;
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                // Raises PropertyChanged only when the value really changes, so setting the same
                // value again notifies no one.
                if (isSelected != value)
                {
                    isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }
    }
}
