/*
 * Subclasses the Xamarin.Forms Frame with one bindable OutlineWidth property, which defaults to
 * 1.0 and binds one way.
 */
using Xamarin.Forms;

namespace MinnanoMeishi
{
    public class DashedBorderFrame : Frame
    {
        public static readonly BindableProperty OutlineWidthProperty =
            BindableProperty.Create(nameof(OutlineWidth), typeof(double), typeof(DashedBorderFrame), 1.0, BindingMode.OneWay,
                propertyChanged: (bindable, oldValue, newValue) => { ((DashedBorderFrame)bindable).OutlineWidth = (double)newValue; });

        public double OutlineWidth
        {
            set { SetValue(OutlineWidthProperty, value); }
            get { return (double)GetValue(OutlineWidthProperty); }
        }
    }
}
