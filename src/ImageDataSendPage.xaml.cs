/*
 * Code-behind for a XAML-compiled page whose constructor just loads its markup-defined user
 * interface.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MinnanoMeishi
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImageDataSendPage : CustomContentPage
    {
        public ImageDataSendPage()
        {
            InitializeComponent();
        }
    }
}
