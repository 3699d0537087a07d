/*
 * Draws a Forms Frame's background and outline on Android as one GradientDrawable with a dashed
 * stroke. The drawable is built only when the renderer is attached to a DashedBorderFrame, and it
 * replaces the view group's background.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using System;

[assembly: ExportRenderer(typeof(MinnanoMeishi.DashedBorderFrame), typeof(MinnanoMeishi.Droid.DashedBorderFrame_Droid))]
namespace MinnanoMeishi.Droid
{
    /// <summary>
    /// 枠線なし（点線）フレーム表示Android実装
    /// </summary>
    public class DashedBorderFrame_Droid : VisualElementRenderer<Frame>
    {
        /// <summary>
        /// Takes the Android context that the Forms renderer base needs.
        /// </summary>
        public DashedBorderFrame_Droid(Context _context) : base(_context) { }
        protected override void OnElementChanged(ElementChangedEventArgs<Frame> e)
        {
            base.OnElementChanged(e);

            // DashedBorderFrameを取得
            var element = e.NewElement as DashedBorderFrame;
            // Skips the drawing when the new element is absent or is not a DashedBorderFrame, so
            // the view keeps its current background.
            if (element == null)
            {
                return;
            }

            // The stroke width is OutlineWidth times the display density, rounded. For example,
            // 1.5 × 3.0 = 4.5 rounds to 4 under Math.Round's default to-even rule. The dash length
            // of 18 and gap of 8 are not scaled.
            var gradients = new GradientDrawable();
            //背景色
            gradients.SetColor(element.BackgroundColor.ToAndroid());
            //角丸の半径
            gradients.SetCornerRadius(element.CornerRadius);
            //線の幅
            double wt = Math.Round(element.OutlineWidth * DisplaySizeManager.density);
            //枠線 (幅、色、線の実線の長さ、線の間隔)
            gradients.SetStroke((int)wt,
                                element.BorderColor.ToAndroid(),
                                18f,
                                8f);

            //背景と枠線を描画
            ViewGroup.SetBackground(gradients);
        }
    }
}
