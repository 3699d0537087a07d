/*
 * Holds the template fields shared by the front and back sides and serializes them with
 * Newtonsoft.Json. Properties marked JsonIgnore are computed for display and are not written. The
 * display sizes swap a 311 by 188.24 base between width and height according to CardDirection and
 * scale both by DisplaySizeManager.WidthScale. TmpSelectPageCutLineMargin turns the gap between
 * the bleed and cut outlines into a margin in those same display units.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using SkiaSharp;
using Xamarin.Forms;

namespace MinnanoMeishi
{
    /// <summary>
    /// テンプレートモデルクラス（共通テンプレート情報）
    /// </summary>
    public class TemplateBase : ViewModelBase
    {
        /// <summary>ID</summary>
        public int ID { get; set; }
        /// <summary>テンプレートID</summary>
        public int TemplateId { get; set; }
        /// <summary>サムネイル</summary>
        public string ThumbnailImage { get; set; }
        /// <summary>優先度</summary>
        public int Priority { get; set; }
        /// <summary>カード⽅向(0：縦書き、1：横書き)</summary>
        public int CardDirection { get; set; }
        /// <summary>ベースデザインID</summary>
        public int BaseDesignId { get; set; }
        /// <summary>ベースデザイン画像</summary>
        public string BaseDesignImage { get; set; }
        /// <summary>枠デザインID</summary>
        public int FrameDesignId { get; set; }
        /// <summary>枠デザイン画像</summary>
        public string FrameDesignImage { get; set; }
        /// <summary>背景元画像</summary>
        public string BackgroundOriginalPicture { get; set; }
        /// <summary>背景元画像X</summary>
        public double BackgroundOriginalPictureX { get; set; }
        /// <summary>背景元画像Y</summary>
        public double BackgroundOriginalPictureY { get; set; }
        /// <summary>背景元画像の拡大縮小率</summary>
        public double BackgroundOriginalPictureScale { get; set; }
        /// <summary>背景画像</summary>
        public string BackgroundPicture { get; set; }
        /// <summary>背景画像X</summary>
        public double BackgroundPictureX { get; set; }
        /// <summary>背景画像Y</summary>
        public double BackgroundPictureY { get; set; }
        /// <summary>背景画像横幅</summary>
        public double BackgroundPictureWidth { get; set; }
        /// <summary>背景画像縦幅</summary>
        public double BackgroundPictureHeight { get; set; }
        /// <summary>更新内容</summary>
        public string Update { get; set; }
        /// <summary>テンプレートアイテム</summary>
        public List<TemplateItemBase> TemplateItems { get; set; }
        /// <summary>画像横幅</summary>
        [JsonIgnore]
        public double ImageWidth
        {
            get
            {
                // Only the Horizontal value gives a landscape size, and any other CardDirection
                // value falls through to portrait.
                if (CardDirection == (int)AppConst.DirectionCard.Horizontal) //横
                {
                    // With WidthScale 1, a horizontal card is 311 wide and ImageHeight gives
                    // 188.24. The two getters swap these values for the same direction.
                    return 311d * DisplaySizeManager.WidthScale;
                }
                else //縦
                {
                    return 188.24 * DisplaySizeManager.WidthScale;
                }
            }
        }
        /// <summary>画像縦幅</summary>
        [JsonIgnore]
        public double ImageHeight
        {
            get
            {
                if (CardDirection == (int)AppConst.DirectionCard.Horizontal) //横
                {
                    // Height is also scaled by WidthScale rather than a separate height factor,
                    // which keeps the 311:188.24 proportion on every screen.
                    return 188.24 * DisplaySizeManager.WidthScale;
                }
                else //縦
                {
                    return 311d * DisplaySizeManager.WidthScale;
                }
            }
        }
        /// <summary>コレクションビュー高さ</summary>
        [JsonIgnore]
        public double CollectionViewHeight
        {
            get
            {
                if (CardDirection == (int)AppConst.DirectionCard.Horizontal) //横
                {
                    // This adds 16 to ImageHeight's value for the same direction, so a horizontal
                    // card at WidthScale 1 gives 204.24.
                    return 188.24 * DisplaySizeManager.WidthScale + 16; //少し長めにしないと端がカットされるため余白分追加
                }
                else //縦
                {
                    return 311d * DisplaySizeManager.WidthScale + 16; //少し長めにしないと端がカットされるため余白分追加
                }
            }
        }
        /// <summary>メイン画面用テンプレート拡大縮小切り取り線マージン</summary>
        [JsonIgnore]
        public double TmpSelectPageCutLineMargin
        {
            // This gives half the difference between the bleed width and the cut width, in display
            // units, with the bleed width mapped onto 311 * WidthScale. Both SVG paths are parsed
            // again on every get and disposed when it returns.
            get
            {
                using SKPath bleedPath = SKPath.ParseSvgPathData(MeishiSizeManager.HorizontalMeishiBleedLinePath);
                using SKPath cutPath = SKPath.ParseSvgPathData(MeishiSizeManager.HorizontalMeishiCutLinePath);

                //横名刺の仕上がりにフィットさせるために必要な拡大率を計算する
                float fillScale = (float)ExMath.GetAspectFillRatio(MeishiSizeManager.MeishiLongSideBaseSize,
                                                                   MeishiSizeManager.MeishiShortSideBaseSize,
                                                                   cutPath.Bounds.Width,
                                                                   cutPath.Bounds.Height);
                //表示用の名刺の仕上がり幅と塗り足し幅を作成する
                float cutWidth = cutPath.Bounds.Width * fillScale;
                // The bleed width uses the same fillScale as the cut width, so their ratio stays
                // that of the SVG outlines.
                float bleedWidth = bleedPath.Bounds.Width * fillScale;

                // This maps the bleed width onto the displayed card width of 311 × WidthScale.
                // Because bleedWidth already contains fillScale, fillScale cancels out of the
                // final margin.
                double bleedWidthScale = 311d * DisplaySizeManager.WidthScale / bleedWidth;

                // Example: bleedWidth 100, cutWidth 90 and WidthScale 1 give bleedWidthScale 3.11
                // and a margin of (100 − 90) / 2 × 3.11 = 15.55. That is the gap on each side
                // between the bleed edge and the cut line.
                double cutLineMargin = (bleedWidth - cutWidth) / 2f * bleedWidthScale; //差分の半分を考慮

                return cutLineMargin;
            }
        }
    }
}
