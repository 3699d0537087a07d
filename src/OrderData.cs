using System.Collections.Generic;

namespace MinnanoMeishi
{
    /// <summary>
    /// 注文データ
    /// </summary>
    public class OrderData : ReqUdid
    {
        /// <summary>
        /// 注文ごとのセットリスト
        /// </summary>
        public List<SetData> setData { get; set; }

        /// <summary>
        /// 注文ごとのセット
        /// </summary>
        public class SetData
        {
            /// <summary>
            /// 注文順
            /// </summary>
            public int order { get; set; }
            /// <summary>
            /// サイズID
            /// </summary>
            public int size { get; set; }
            /// <summary>
            /// 用紙光沢ID
            /// </summary>
            public int luster { get; set; }
            /// <summary>
            /// セット内のカードリスト
            /// </summary>
            public List<SetContent> setContents { get; set; }
        }

        /// <summary>
        /// セット内のカード
        /// </summary>
        public class SetContent
        {
            /// <summary>
            /// セット順
            /// </summary>
            public int order { get; set; }
            /// <summary>
            /// 表面情報
            /// </summary>
            public CardData front { get; set; }
            /// <summary>
            /// 裏面情報
            /// </summary>
            public CardData back { get; set; }
        }

        /// <summary>
        /// カード情報
        /// </summary>
        public class CardData
        {
            /// <summary>
            /// カードの方向(0：縦書き、1：横書き)
            /// </summary>
            public int cardDirection { get; set; }
            /// <summary>
            /// 枠デザインID
            /// </summary>
            public int frameImageID { get; set; }
            /// <summary>
            /// ベースデザインID
            /// </summary>
            public int designImageID { get; set; }
            /// <summary>
            /// 背景画像コード
            /// </summary>
            public string backgroundPictureCode { get; set; }
            /// <summary>
            /// アイテム情報
            /// </summary>
            public List<Item> items { get; set; }
        }

        /// <summary>
        /// テンプレートアイテム情報
        /// </summary>
        public class Item
        {
            /// <summary>
            /// テンプレートZINDEX
            /// </summary>
            public int type { get; set; }
            /// <summary>
            /// テンプレート内に配置するテキスト
            /// </summary>
            public string text { get; set; }
            /// <summary>
            /// テキスト色
            /// </summary>
            public int textColorId { get; set; }
            /// <summary>
            /// テキスト装飾
            /// </summary>
            public int textDecorationType { get; set; }
            /// <summary>
            /// テキスト影・フチ色
            /// </summary>
            public int textEdgeColorId { get; set; }
            /// <summary>
            /// フォントID
            /// </summary>
            public int fontId { get; set; }
            /// <summary>
            /// テキストポジションID
            /// </summary>
            public int textPositionId { get; set; }
            /// <summary>
            /// フォントサイズ
            /// </summary>
            public int fontSize { get; set; }
            /// <summary>
            /// 縦書き・横書きを区別(縦書、横書)
            /// </summary>
            public int textRowType { get; set; }
            /// <summary>
            /// QRコードにするURL
            /// </summary>
            public string QRCodeUrl { get; set; }
            /// <summary>
            /// QRコードサイズ
            /// </summary>
            public int QRCodeSize { get; set; }
            /// <summary>
            /// スタンプID
            /// </summary>
            public int stampId { get; set; }
            /// <summary>
            /// 図形ID
            /// </summary>
            public int shapeId { get; set; }
            /// <summary>
            /// 図形色ID
            /// </summary>
            public int shapeColorId { get; set; }
            /// <summary>
            /// 画像素材コード
            /// </summary>
            public string imageCode { get; set; }
            /// <summary>
            /// 画像の回転
            /// </summary>
            public double angle { get; set; }
            /// <summary>
            /// 画像表示X
            /// </summary>
            public double x { get; set; }
            /// <summary>
            /// 画像表示Y
            /// </summary>
            public double y { get; set; }
            /// <summary>
            /// 回転の中心座標X
            /// </summary>
            public double rotationX { get; set; }
            /// <summary>
            /// 回転の中心座標Y
            /// </summary>
            public double rotationY { get; set; }
            /// <summary>
            /// 幅
            /// </summary>
            public double width { get; set; }
            /// <summary>
            /// 高さ
            /// </summary>
            public double height { get; set; }
        }
    }
}
