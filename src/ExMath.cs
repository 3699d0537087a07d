using System;
using Xamarin.Forms;

namespace MinnanoMeishi
{
    /// <summary>
    /// Fitting and scaling arithmetic for images and the card.
    /// </summary>
    public static class ExMath
    {
        /// <summary>
        /// Scale at which width x height covers the base on both sides.
        /// </summary>
        public static double GetAspectFillRatio(double baseWidth, double baseHeight, double width, double height)
        {
            return Math.Max(baseWidth / width, baseHeight / height);
        }

        /// <summary>
        /// Scale at which width x height fits inside the base on both sides.
        /// </summary>
        public static double GetAspectFitRatio(double baseWidth, double baseHeight, double width, double height)
        {
            return Math.Min(baseWidth / width, baseHeight / height);
        }

        /// <summary>
        /// The item scaled to cover the base, centred on it.
        /// </summary>
        public static Rectangle GetAspectFillRectangle(Rectangle baseRectangle, Rectangle itemRectangle)
        {
            return Centre(baseRectangle, itemRectangle, GetAspectFillRatio(baseRectangle.Width, baseRectangle.Height, itemRectangle.Width, itemRectangle.Height));
        }

        /// <summary>
        /// The item scaled to fit inside the base, centred on it.
        /// </summary>
        public static Rectangle GetAspectFitRectangle(Rectangle baseRectangle, Rectangle itemRectangle)
        {
            return Centre(baseRectangle, itemRectangle, GetAspectFitRatio(baseRectangle.Width, baseRectangle.Height, itemRectangle.Width, itemRectangle.Height));
        }

        /// <summary>
        /// Top-left coordinate of a view of this size at this position once it is scaled about its
        /// centre.
        /// </summary>
        public static double GetNewGridChart(double position, double size, double scale)
        {
            return position + size * (1 - scale) / 2;
        }

        private static Rectangle Centre(Rectangle baseRectangle, Rectangle itemRectangle, double ratio)
        {
            double width = itemRectangle.Width * ratio;
            double height = itemRectangle.Height * ratio;
            return new Rectangle(baseRectangle.X + (baseRectangle.Width - width) / 2, baseRectangle.Y + (baseRectangle.Height - height) / 2, width, height);
        }
    }
}
