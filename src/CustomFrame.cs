using Xamarin.Forms;

namespace MinnanoMeishi
{
    /// <summary>
    /// Frame whose outline width (dp) the renderer draws with BorderColor.
    /// </summary>
    public class CustomFrame : Frame
    {
        public static readonly BindableProperty OutlineWidthProperty =
            BindableProperty.Create(nameof(OutlineWidth), typeof(double), typeof(CustomFrame), 1.0);

        public double OutlineWidth
        {
            set { SetValue(OutlineWidthProperty, value); }
            get { return (double)GetValue(OutlineWidthProperty); }
        }
    }
}
