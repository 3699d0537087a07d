/*
 * Code-behind with nothing beyond loading the page's XAML.
 */
namespace MinnanoMeishi
{
    /// <summary>
    /// セットにする名刺の選択画面（SetSelectPageViewModel）
    /// </summary>
    public partial class SetSelectPage : CustomContentPage
    {
        public SetSelectPage()
        {
            InitializeComponent();
        }
    }
}
