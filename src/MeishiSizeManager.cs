/*
 * Holds process-wide mutable static values for card layout: base and bleed dimensions, outline
 * paths for the bleed, cut and design areas in both orientations, thumbnail and background trim
 * sizes, and an inch-to-centimetre factor.
 */
namespace MinnanoMeishi
{
    public class MeishiSizeManager
    {
        public static double MeishiLongSideBaseSize = 91;
        public static double MeishiShortSideBaseSize = 55;

        /// <summary>
        /// Each bleed size is 4 more than its base size, e.g. 91 becomes 95.
        /// </summary>
        public static double MeishiLongSideBleedBaseSize = 95;  //名刺出力時の塗り足しサイズ
        public static double MeishiShortSideBleedBaseSize = 59;

        /// <summary>
        /// The cut outline is inset 5.66929 from the bleed outline on every side, and the design
        /// outline a further 5.66929, e.g. 167.24409 - 5.66929 = 161.5748.
        /// </summary>
        public static string VerticalMeishiBleedLinePath = "M167.24409,269.29135H0V0h167.24409V269.29135z";
        public static string VerticalMeishiCutLinePath = "M161.5748,263.62204H5.66929V5.66929h155.9055V263.62204z";
        public static string VerticalMeishiDesignLinePath = "M155.90552,257.95276H11.33858V11.33858h144.56694V257.95276z";

        /// <summary>
        /// Same rectangles as the vertical paths with x and y swapped.
        /// </summary>
        public static string HorizontalMeishiBleedLinePath = "M269.29135,167.24409H0V0h269.29135V167.24409z";
        public static string HorizontalMeishiCutLinePath = "M263.62204,161.5748H5.66929V5.66929h257.95276V161.5748z";
        public static string HorizontalMeishiDesignLinePath = "M257.95276,155.90552H11.33858V11.33858h246.61418V155.90552z";

        public static double BetweenCutAndDesignLineBaseMargin = 7;

        /// <summary>
        /// No initializer, so these stay 0 until assigned.
        /// </summary>
        public static double BetweenCutAndDesignLineHorizontalMargin {
            get;
            set;
        }
        public static double BetweenCutAndDesignLineVerticalMargin {
            get;
            set;
        }

        //Verticalのサムネイルサイズ　ベースは91*55
        public static double TopPageThumbnailLongSideSize = 139.5;
        public static double TopPageThumbnailShortSideSize = 87.19;

        //背景の切り出しサイズ
        public static float BgImgTrimSizeLongSide = 1496;
        public static float BgImgTrimSizeShortSide = 929;

        public static double cmPerInch = 2.54; // 1インチ当たりのセンチメートル
    }
}
