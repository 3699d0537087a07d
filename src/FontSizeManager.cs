/*
 * Shared font sizes as static read-only doubles, so pages use the same values; they run from
 * ExSmallFontSize at 10 to ExLargeFontSize at 20, with BaseFontSize at 16.
 */
namespace MinnanoMeishi
{
    public class FontSizeManager
    {
        /// <summary>
        /// 1光点・名刺（裏面）で使ってます
        /// </summary>
        public static readonly double BaseFontSize = 16;
        public static readonly double RatherSmallFontSize = 14;
        public static readonly double SmallFontSize = 12;
        /// <summary>
        /// 2光点１列、3光点２列、4光点２列で使ってます
        /// </summary>
        public static readonly double FontSize13 = 13;
        /// <summary>
        /// 5光点３列、6光点３列で使ってます
        /// </summary>
        public static readonly double ExSmallFontSize = 10;
        public static readonly double LargeFontSize = 18;
        public static readonly double ExLargeFontSize = 20;
    }
}
