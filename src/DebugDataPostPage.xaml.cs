/*
 * Code-behind of the debug data post page; only loads XAML.
 */
namespace MinnanoMeishi
{
    public partial class DebugDataPostPage : CustomContentPage
    {
        public DebugDataPostPage()
        {
            InitializeComponent();
        }
    }
}
