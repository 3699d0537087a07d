/*
 * A ScrollView carrying a bindable IsScrollEnabled flag, false by default and bound one way. Its
 * change callback only writes the new value back through the property.
 */
using Xamarin.Forms;

namespace MinnanoMeishi
{
    public class CustomScrollView : ScrollView
    {
        /// <summary>
        /// スクロール可能にするかどうか
        /// </summary>
        public bool IsScrollEnabled
        {
            get { return (bool)GetValue(IsScrollEnabledProperty); }
            set { SetValue(IsScrollEnabledProperty, value); }
        }

        /// <summary>
        /// Nothing in this class reads the flag; it only stores it.
        /// </summary>
        public static readonly BindableProperty IsScrollEnabledProperty = BindableProperty.Create("IsScrollEnabled", typeof(bool), typeof(CustomScrollView), false, BindingMode.OneWay,
            null, (bindable, oldValue, newValue) =>
            {
                var ctl = (CustomScrollView)bindable;
                ctl.IsScrollEnabled = (bool)newValue;
            }, null, null);
    }
}
