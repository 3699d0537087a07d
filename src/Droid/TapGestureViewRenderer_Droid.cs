using Android.Content;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(MinnanoMeishi.TapGestureView), typeof(MinnanoMeishi.Droid.TapGestureViewRenderer_Droid))]
namespace MinnanoMeishi.Droid
{
    /// <summary>
    /// TapGestureViewのAndroidレンダラー
    /// (概要) タッチ開始位置を PointUpdate で知らせる
    /// </summary>
    public class TapGestureViewRenderer_Droid : VisualElementRenderer<TapGestureView>
    {
        public TapGestureViewRenderer_Droid(Context context) : base(context)
        {
        }

        /// <summary>
        /// Only the point where a touch goes down is sent, in dp inside this view. The touch
        /// itself goes on as before, so the tap, pan and pinch recognizers of the views around it
        /// still receive it.
        /// </summary>
        public override bool DispatchTouchEvent(MotionEvent e)
        {
            if (e != null && e.ActionMasked == MotionEventActions.Down && Element != null)
            {
                var point = new Xamarin.Forms.Point(Context.FromPixels(e.GetX()), Context.FromPixels(e.GetY()));
                Element.SendPointUpdate(new GestureEventArgsBase { Points = new[] { point } });
            }
            return base.DispatchTouchEvent(e);
        }
    }
}
