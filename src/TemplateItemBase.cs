/*
 * Describes one item placed on a template, such as text, a QR code, a stamp, a shape or an image,
 * stored as a SQLite row whose ID the database assigns. Properties marked Ignore stay out of the
 * table, and those marked JsonIgnore stay out of JSON. The two getters derive their values from
 * stored fields instead of holding their own.
 */
using System;
using Newtonsoft.Json;
using SQLite;
using Xamarin.Forms;

namespace MinnanoMeishi
{
    /// <summary>
    /// テンプレートアイテムモデルクラス（共通テンプレートアイテム情報）
    /// </summary>
    public class TemplateItemBase : ViewModelBase
    {
        /// <summary>ID</summary>
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        /// <summary>テンプレートZINDEX</summary>
        public int Type { get; set; }
        /// <summary>テンプレート内に配置するテキスト</summary>
        public string Text { get; set; }
        /// <summary>テキスト色</summary>
        public int TextColorID { get; set; }
        /// <summary>テキスト装飾</summary>
        public int TextDecorationType { get; set; }
        /// <summary>テキスト影・フチ色</summary>
        public int TextEdgeColorID { get; set; }
        /// <summary>フォントID</summary>
        public int FontId { get; set; }
        /// <summary>テキストポジションID</summary>
        public int TextPositionID { get; set; }
        /// <summary>フォントサイズ</summary>
        public double FontSize { get; set; }
        /// <summary>テキスト縦横(0：縦書きのみ、1：縦書き1行、2：縦書き2行、3：縦横混合、4：横書きのみ)</summary>
        public int TextRowType { get; set; }
        /// <summary>footer表示。comment表示</summary>
        public int TextAttribute { get; set; }
        /// <summary>QRコードにするURL</summary>
        public string QRCodeUrl { get; set; }
        /// <summary>QRコードサイズ</summary>
        public int QRCodeSize { get; set; }
        /// <summary>スタンプID</summary>
        public int StampID { get; set; }
        /// <summary>図形ID</summary>
        public int ShapeID { get; set; }
        /// <summary>図形色ID</summary>
        public int ShapeColorID { get; set; }
        /// <summary>画像素材キャッシュパス</summary>
		[Ignore]
        public string Image { get; set; }
        /// <summary>画像素材ファイル名</summary>
        public string ImageName { get; set; }
        /// <summary>画像素材（原寸）</summary>
        [Ignore]
        public string ImageMaterialOrgImg
        {
            get
            {
                // The path is rebuilt on every read from the original-size material folder and
                // ImageMaterialOrgImgName joined with '/', so it follows any change to the name. A
                // null name gives a path that ends in '/'.
                return ContentsManager.GetContentsPath(AppDataFolders.ImageMaterialOrgImg) + "/" + ImageMaterialOrgImgName;
            }
        }
        /// <summary>画像素材（原寸）ファイル名</summary>
        public string ImageMaterialOrgImgName { get; set; }
        /// <summary>画像の回転</summary>
        public double Angle { get; set; }
        /// <summary>画像表示X</summary>
        public double X { get; set; }
        /// <summary>画像表示Y</summary>
        public double Y { get; set; }
        /// <summary>ロック</summary>
        public bool IsLock { get; set; }
        /// <summary>アイテム横幅</summary>
        public double Width { get; set; }
        /// <summary>アイテム縦幅</summary>
        public double Height { get; set; }
        /// <summary>素材の拡大縮小（マイ画像のみ使用）</summary>
        public double Scale { get; set; }
        /// <summary>SNSの表示/非表示</summary>
        public bool SnsFlag { get; set; }
        /// <summary>表示用スケール</summary>
        [JsonIgnore]
        [Ignore]
        public double DisplayScale { get; set; }
        /// <summary>アイテム回転値</summary>
        [JsonIgnore]
        public double Rotation
        {
            get
            {
                // This turns Angle the opposite way: Angle 30 gives 330. Angle 0 gives 360 rather
                // than 0, which is the same orientation.
                return 360 - Angle;
            }
        }
        /// <summary>更新内容</summary>
        [JsonIgnore]
        public string Update { get; set; }
    }
}
