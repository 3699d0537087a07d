/*
 * Holds app-wide values in statics: the set size, the price and order limit filled from the
 * server, and the stamp IDs that may cross the design line. It also holds the fixed temporary
 * background paths, the icon names, and the ID tables for text colour, font and text attribute
 * that match the server's text-image rendering. The enums and constant classes name the integer
 * codes stored in rows.
 */
using System.Collections.Generic;
using System.IO;
using Xamarin.Forms;

namespace MinnanoMeishi
{
    /// <summary>
    /// App-wide settings. SetPrice and OrderMax are filled from the server at run time.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// 1セットの名刺枚数
        /// </summary>
        public static int CardNumberInSet = 40;

        /// <summary>
        /// 1セットの料金（サーバーから取得）
        /// </summary>
        public static int SetPrice;

        /// <summary>
        /// カートに入れられるセット数の上限（サーバーから取得）
        /// </summary>
        public static int OrderMax;

        /// <summary>
        /// デザイン線をはみ出せるスタンプのID（サーバーから取得）
        /// </summary>
        public static List<int> CanProtrudeStampIds = new List<int>();

        // 編集中の背景画像（一時フォルダ）
        public static string FrontBgImgPath => Path.Combine(ContentsManager.GetContentsPath(AppDataFolders.temp), "front_bg.png");
        /// <summary>
        /// Each read rebuilds the path from the temp folder; there is one fixed name per side, so a
        /// new background overwrites the old one.
        /// </summary>
        public static string BackBgImgPath => Path.Combine(ContentsManager.GetContentsPath(AppDataFolders.temp), "back_bg.png");
        /// <summary>
        /// The untrimmed originals sit next to the trimmed backgrounds, and SaveCardBase copies
        /// both.
        /// </summary>
        public static string FrontBgOrgImgPath => Path.Combine(ContentsManager.GetContentsPath(AppDataFolders.temp), "front_bg_org.png");
        public static string BackBgOrgImgPath => Path.Combine(ContentsManager.GetContentsPath(AppDataFolders.temp), "back_bg_org.png");

        /// <summary>
        /// Image file names for the two checkbox states.
        /// </summary>
        public static string CheckBoxIconOn = "icon_checkbox_on.png";
        public static string CheckBoxIconOff = "icon_checkbox_off.png";

        /// <summary>
        /// Image file names for the list action buttons.
        /// </summary>
        public static string IconDel = "icon_delete.png";
        public static string IconSetDel = "icon_set_delete.png";
        public static string IconEdit = "icon_edit.png";
        public static string IconSetEdit = "icon_set_edit.png";
        public static string IconCopy = "icon_copy.png";
        public static string IconPreview = "icon_preview.png";

        /// <summary>
        /// テンプレート作成モードの作成メニュー
        /// </summary>
        public static string[] UseTopPageActionSheetChoice = { "テンプレートから作成", "イラスト（横）", "イラスト（縦）" };

        /// <summary>
        /// 文字色・縁取り色（ID, 色）。サーバーの文字画像作成と同じID。一覧は黒から
        /// </summary>
        public static Dictionary<int, Color> ColorList = new Dictionary<int, Color>
        {
            { 2, ColorManager.ObjColorBlack },
            { 1, ColorManager.White },
            { 3, ColorManager.ObjColorGray },
            { 4, ColorManager.ObjColorYellow },
            { 5, ColorManager.ObjColorRed },
            { 6, ColorManager.ObjColorOrange },
            { 7, ColorManager.ObjColorLime },
            { 8, ColorManager.ObjColorGreen },
            { 9, ColorManager.ObjColorBlueGreen },
            { 10, ColorManager.ObjColorBlue },
            { 11, ColorManager.ObjColorDarkBlue },
            { 12, ColorManager.ObjColorPurple },
            { 13, ColorManager.ObjColorLightPinck },
            { 14, ColorManager.ObjColorPinck },
            { 15, ColorManager.ObjColorLightBrown },
            { 16, ColorManager.ObjColorBrown },
            { 17, ColorManager.ObjColorBeigePink },
            { 18, ColorManager.ObjColorLightPurple },
            { 19, ColorManager.ObjColorAqua },
            { 20, ColorManager.ObjColorLightRed },
        };

        /// <summary>
        /// フォント（ID, 見本画像）。サーバーの文字画像作成と同じID
        /// </summary>
        public static Dictionary<int, string> FontList = new Dictionary<int, string>
        {
            { 1, "font_sample_1.png" },
            { 2, "font_sample_2.png" },
            { 3, "font_sample_3.png" },
            { 4, "font_sample_4.png" },
            { 5, "font_sample_5.png" },
        };

        /// <summary>
        /// テキストの属性（入力項目名, ID）。名前は CacheInputData の項目名
        /// </summary>
        public static Dictionary<string, int> TextAttributeList = new Dictionary<string, int>
        {
            { nameof(CacheInputData.Name), 1 },
            { nameof(CacheInputData.Kana), 2 },
            { nameof(CacheInputData.Name2), 3 },
            { nameof(CacheInputData.Group1), 4 },
            { nameof(CacheInputData.Group2), 5 },
            { nameof(CacheInputData.PostCode), 6 },
            { nameof(CacheInputData.Address), 7 },
            { nameof(CacheInputData.Tel1), 8 },
            { nameof(CacheInputData.Fax), 9 },
            { nameof(CacheInputData.Tel2), 10 },
            { nameof(CacheInputData.Mail), 11 },
            { nameof(CacheInputData.Url), 12 },
            { nameof(CacheInputData.BisHour), 13 },
            { nameof(CacheInputData.Sns1), 14 },
            { nameof(CacheInputData.Sns2), 15 },
            { nameof(CacheInputData.Sex), 16 },
            { nameof(CacheInputData.Birthday), 17 },
            { nameof(CacheInputData.Free1), 18 },
            { nameof(CacheInputData.Free2), 19 },
            { nameof(CacheInputData.Free3), 20 },
            { nameof(CacheInputData.Free4), 21 },
            { nameof(CacheInputData.Qr), 22 },
        };
    }

    /// <summary>
    /// テンプレート選択の種類
    /// </summary>
    public enum TemplateType
    {
        /// <summary>
        /// The values start at 1, so an unset TemplateType (0) matches no member.
        /// </summary>
        Front = 1,
        Back = 2,
        FrontEdit = 3,
        BackEdit = 4,
    }

    /// <summary>
    /// Holds the card direction values used by templates and CardBase rows.
    /// </summary>
    public static class AppConst
    {
        /// <summary>
        /// 名刺の向き（CardDirection）
        /// </summary>
        public enum DirectionCard
        {
            /// <summary>
            /// Stored in CardDirection; MeishiWidth, MeishiHeight and SaveThumbnail treat any value
            /// other than 1 as vertical.
            /// </summary>
            Horizontal = 1,
            Vertical = 2,
        }
    }

    /// <summary>
    /// EditTemplateItem.Type の値。1 テキスト, 2 QR, 3 図形, 4 スタンプ, 5 画像素材
    /// </summary>
    public static class ItemType
    {
        /// <summary>
        /// 背景写真の領域
        /// </summary>
        public const int Picture = 0;
    }

    /// <summary>
    /// APIの結果コード
    /// </summary>
    public enum ApiResultCode
    {
        /// <summary>
        /// Only success has a name here; any other code does not.
        /// </summary>
        Success = 0,
    }
}
