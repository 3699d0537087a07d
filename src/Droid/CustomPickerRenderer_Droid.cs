using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(MinnanoMeishi.CustomPicker), typeof(MinnanoMeishi.Droid.CustomPickerRenderer_Droid))]
namespace MinnanoMeishi.Droid
{
    /// <summary>
    /// CustomPickerのAndroidレンダラー
    /// (概要) ShowPicker で選択ダイアログを開けるようにする
    /// </summary>
    public class CustomPickerRenderer_Droid : Xamarin.Forms.Platform.Android.AppCompat.PickerRenderer
    {
        public CustomPickerRenderer_Droid(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement is CustomPicker oldPicker)
            {
                oldPicker.ShowPicker = null;
            }
            // A click on the text field is what opens the dialog, so ShowPicker performs one.
            if (e.NewElement is CustomPicker picker)
            {
                picker.ShowPicker = () => Control?.PerformClick();
            }
        }
    }
}
