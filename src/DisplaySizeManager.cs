/*
 * Stores screen measurements set elsewhere and derives layout scale factors against a 375 by 667
 * reference size. Height values subtract the status and navigation bars first, and Scale takes the
 * smaller ratio so scaled content fits both ways.
 */
using System;
using Xamarin.Forms;

namespace MinnanoMeishi
{
    /// <summary>
    /// 画面サイズを取得（デバイス毎）
    /// </summary>
    public class DisplaySizeManager
    {
        public const double baseWidth = 375;
        public const double baseHeight = 667;
        public static double displayWidth { get; set; }
        public static double displayHeight { get; set; }
        public static double statusBarHeight { get; set; }
        public static double navigationBarHeight { get; set; }
        public static Thickness safeArea { get; set; } // X:左隙間 Y:上隙間 W:右隙間 H:下隙間
        public static double density { get; set; } // device独立ピクセルの密度
        // Scale
        public static double Scale
        {
            get
            {
                // Example: width 414 and usable height 736 give 1.104 and about 1.103, so Scale is
                // about 1.103.
                return Math.Min(WidthScale, HeightScale);
            }
        }

        // Scale Width
        public static double WidthScale
        {
            get
            {
                return displayWidth / baseWidth;
            }
        }

        // Scale Height
        public static double HeightScale
        {
            get
            {
                return (displayHeight - statusBarHeight - navigationBarHeight) / (baseHeight);
            }
        }

        public static double displayContentsHeight
        {
            get
            {
                return displayHeight - statusBarHeight - navigationBarHeight;
            }
        }
    }
}
