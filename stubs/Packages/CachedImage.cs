// Stand-in for the Xamarin.FFImageLoading.Forms package (not served here): CachedImage shown
// as a plain Xamarin.Forms Image.
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
    }
}
