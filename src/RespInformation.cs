using System.Collections.Generic;

namespace MinnanoMeishi
{
    /// <summary>
    /// お知らせ情報取得結果Response
    /// </summary>
    public class RespInformation : ResponseBase
    {

        /// <summary>
        /// レスポンスボディ格納領域
        /// </summary>
        public Contents Data { get; set; }

        /// <summary>
        /// Data構造体
        /// </summary>
        public class Contents
        {
            /// <summary>
            /// 未読件数
            /// </summary>
            public List<UnreadNew> UnreadNews { get; set; }
        }

        /// <summary>
        /// 未読件数
        /// </summary>
        public class UnreadNew
        {
            /// <summary>
            /// お知らせID
            /// </summary>
            public int TopicId { get; set; }
            /// <summary>
            /// タイトル
            /// </summary>
            public string Title { get; set; }
            /// <summary>
            /// サムネイル画像のURL
            /// </summary>
            public string ImageUrl { get; set; }
            /// <summary>
            /// お知らせに対するリンク
            /// </summary>
            public string LinkUrl { get; set; }
            /// <summary>
            /// テキスト
            /// </summary>
            public string Text { get; set; }
            /// <summary>
            /// 開始日時
            /// </summary>
            public string DateBegin { get; set; }
            /// <summary>
            /// お知らせカテゴリID
            /// </summary>
            public int CategoryId { get; set; }
        }
    }
}
