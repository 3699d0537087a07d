/*
 * Code-behind of the set creation page; the constructor only loads its XAML.
 */
namespace MinnanoMeishi
{
    /// <summary>
    /// 複数名刺のセット作成画面（CreateSetPageViewModel）
    /// </summary>
    public partial class CreateSetPage : CustomContentPage
    {
        public CreateSetPage()
        {
            InitializeComponent();
        }
    }
}
