/*
 * Android renderer for CustomFrame that uses a shadow drawable as the background when the frame
 * has a shadow, and strokes a rounded outline in the frame's border colour on top of the normal
 * drawing. Draw runs the base drawing first and then DrawOutline, so the outline is painted last.
 * A change to BorderColor calls Invalidate, so the next Draw picks up the new colour.
 */
using System;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Graphics;
using Resource = MinnanoMeishi.Droid.Resource;

[assembly: ExportRenderer(typeof(MinnanoMeishi.CustomFrame), typeof(MinnanoMeishi.CustomFrameRenderer_Droid))]
namespace MinnanoMeishi
{
    public class CustomFrameRenderer_Droid : Xamarin.Forms.Platform.Android.FrameRenderer
    {
        Context context;
        private CustomFrame customFrame;

        public CustomFrameRenderer_Droid(Android.Content.Context _context) : base(_context)
        {
            // Kept for the unit-to-pixel conversions in DrawOutline.
            context = _context;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Frame> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
            {
                customFrame = e.NewElement as CustomFrame;

                if (customFrame.HasShadow)
                {
                    // Set only when a new element attaches, and only if HasShadow is true at that
                    // moment.
                    ViewGroup.SetBackgroundResource(Resource.Drawable.Shadow);
                }
            }
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == CustomFrame.BorderColorProperty.PropertyName)
            {
                Invalidate();
            }
        }

        public override void Draw(Canvas canvas)
        {
            base.Draw(canvas);
            DrawOutline(canvas, canvas.Width, canvas.Height);
        }

        private void DrawOutline(Canvas cv, int width, int height)
        {
            float borderWidth;
            try
            {
                // OutlineWidth is in Forms units; any exception here, including the cast to
                // CustomFrame, falls back to a 1-unit border.
                borderWidth = context.ToPixels(((CustomFrame)Element).OutlineWidth);
            }
            catch (Exception)
            {
                borderWidth = context.ToPixels(1);
            }

            // A negative CornerRadius, such as the Frame default of -1, is replaced by 5 units
            // before conversion to pixels.
            float cornerRadius = Element.CornerRadius < 0 ? 5 : Element.CornerRadius;

            Paint paint = new Paint { AntiAlias = true };

            using (paint)
            using (Path path = new Path())
            using (Path.Direction direction = Path.Direction.Cw)
            using (Paint.Style style = Paint.Style.Stroke)
            using (RectF rectF = new RectF((borderWidth / 2.0f), (borderWidth / 2.0f), width - (borderWidth / 2.0f), height - (borderWidth / 2.0f)))
            {
                float cx = context.ToPixels(cornerRadius);
                float cy = context.ToPixels(cornerRadius);
                path.AddRoundRect(rectF, cx, cy, direction);

                paint.StrokeWidth = borderWidth;
                paint.SetStyle(style);
                paint.Color = Element.BorderColor.ToAndroid();

                cv.DrawPath(path, paint);
            }
        }
    }

}
