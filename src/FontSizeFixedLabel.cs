/*
 * A Label subclass that adds no members; its constructor is empty.
 */
using Xamarin.Forms;

namespace MinnanoMeishi
{
    public class FontSizeFixedLabel : Label
    {
        public FontSizeFixedLabel()
        {

        }
    }
}
