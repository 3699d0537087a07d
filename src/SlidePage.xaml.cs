/*
 * Code-behind that only loads the slide page's XAML.
 */
namespace MinnanoMeishi
{
    public partial class SlidePage : CustomContentPage
    {
        public SlidePage()
        {
            InitializeComponent();
        }
    }
}
