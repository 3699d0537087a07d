/*
 * Code-behind that only loads the menu page's XAML.
 */
namespace MinnanoMeishi
{
    public partial class MenuPage : CustomContentPage
    {
        public MenuPage()
        {
            InitializeComponent();
        }
    }
}
