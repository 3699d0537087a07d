/*
 * Holds the app's shared colours as static Xamarin.Forms colours, some also exposed as their hex
 * strings, and builds the selectable colour list for a horizontal picker. GetColorList walks
 * Constants.ColorList in enumeration order and wraps each entry in a ColorSelector. The first and
 * last items get their own edge background images and a 16-unit outer padding, and every other
 * item keeps the middle image and no padding.
 */
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace MinnanoMeishi
{
    public class ColorManager
    {
        public static readonly string MainColorStr = "#7FD8C9";
        /// <summary>
        /// Built from MainColorStr so the string and Color forms always match; static readonly
        /// fields initialise in declaration order, so MainColorStr must stay above this line.
        /// </summary>
        public static readonly Color MainColor = Color.FromHex(MainColorStr);
        public static readonly string WhiteStr = "#FFFFFF";
        /// <summary>
        /// Same pairing as MainColor: WhiteStr must be declared before this field or it would still
        /// be null here.
        /// </summary>
        public static readonly Color White = Color.FromHex(WhiteStr);
        public static readonly Color Black = Color.FromHex("#000000");
        public static readonly Color BgColor = Color.FromHex("#F6F8FA");
        public static readonly Color BlackText = Color.FromHex("#4A4A4A");
        public static readonly Color LightPink = Color.FromHex("#FF9DA7");
        public static readonly Color CautionMsgBgtPink = Color.FromHex("#FFE1E4");
        public static readonly string TorveliaBgColorStr = "#BEEDE5";
        public static readonly Color DarkGray = Color.FromHex("#65666E");
        public static readonly Color Gray = Color.FromHex("#838383");
        public static readonly Color LightGray = Color.FromHex("#B5B6BE");
        public static readonly Color EntryBgGray = Color.FromHex("#DCE3E7");
        public static readonly Color MyCardBorderGray = Color.FromHex("#D3D5D7");
        public static readonly Color Red = Color.FromHex("#F91F1D");
        public static readonly Color Blue = Color.FromHex("#007AFF");
        public static readonly Color DoNotOrderBtnColor = Color.FromHex("#C4C4C4");
        public static readonly Color LightBlueGray = Color.FromHex("#E1E9F0");
        public static readonly Color LightPurple = Color.FromHex("#C3ADE8");
        public static readonly string TranslucentBlackStr = "#82000000";
        /// <summary>
        /// Depends on TranslucentBlackStr being initialised first, for the same ordering reason as
        /// MainColor.
        /// </summary>
        public static readonly Color TranslucentBlack = Color.FromHex(TranslucentBlackStr);
        public static readonly string Translucent30BlackStr = "#33000000";
        public static readonly Color TranslucentMainColor = Color.FromHex("#4D7FD8C9");
        public static readonly Color Translucent30Red = Color.FromHex("#4DFF0000");
        public static readonly Color ObjColorRed = Color.FromHex("#E60012");
        public static readonly Color ObjColorOrange = Color.FromHex("#F08307");
        public static readonly Color ObjColorYellow = Color.FromHex("#FFF100");
        public static readonly Color ObjColorLime = Color.FromHex("#90BE20");
        public static readonly Color ObjColorGreen = Color.FromHex("#27A84B");
        public static readonly Color ObjColorBlueGreen = Color.FromHex("#1EB4A2");
        public static readonly Color ObjColorBlue = Color.FromHex("#0091DB");
        public static readonly Color ObjColorDarkBlue = Color.FromHex("#003A7A");
        public static readonly Color ObjColorPurple = Color.FromHex("#87539E");
        public static readonly Color ObjColorLightPinck = Color.FromHex("#EB6EA5");
        public static readonly Color ObjColorPinck = Color.FromHex("#D91076");
        public static readonly Color ObjColorLightBrown = Color.FromHex("#826751");
        public static readonly Color ObjColorBrown = Color.FromHex("#59372F");
        public static readonly Color ObjColorGray = Color.FromHex("#7D7D7D");
        public static readonly Color ObjColorBlack = Color.FromHex("#231815");
        public static readonly Color ObjColorBeigePink = Color.FromHex("#F3A7AC");
        public static readonly Color ObjColorLightPurple = Color.FromHex("#D49FC6");
        public static readonly Color ObjColorAqua = Color.FromHex("#5EC5F2");
        public static readonly Color ObjColorLightRed = Color.FromHex("#EC6B63");
        public static readonly Color CtgListBgColor = Color.FromHex("#CBD5DE");
        public static readonly Color CtgListSelectedColor = Color.FromHex("#00C8C1");

        /// <summary>
        /// 色一覧を取得 (色、本の背景画像・配置)
        /// </summary>
        /// <returns></returns>
        public static ObservableCollection<ColorSelector> GetColorList()
        {
            // Counts positions from 1 so the value can be compared directly with the list count to
            // find the last item.
            int i = 1;
            var colorList = new ObservableCollection<ColorSelector>();
            foreach (var c in Constants.ColorList)
            {
                // Each entry's Key becomes the selector ID and its Value the colour, starting from
                // the middle image and zero padding.
                var item = new ColorSelector() { ID = c.Key, Color = c.Value,BgImage = "horizontallist_bgimg.png",Padding = new Thickness(0,0,0,0) };
                // Example with three colours: item 1 gets the left image and 16 left padding, item
                // 2 keeps the defaults, and item 3 gets the right image and 16 right padding. With
                // a single colour this first branch wins, so that item gets only the left image
                // and left padding.
                if (i == 1)
                {
                    item.BgImage = "horizontallist_left_bgimg.png";
                    item.Padding = new Thickness(16,0,0,0);
                }
                else if (i == Constants.ColorList.Count)
                {
                    item.BgImage = "horizontallist_right_bgimg.png";
                    item.Padding = new Thickness(0, 0, 16, 0);
                }

                colorList.Add(item);
                i += 1;
            }
            // An empty Constants.ColorList gives an empty collection.
            return colorList;
        }
    }
}
