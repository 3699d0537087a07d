using System.Collections.Generic;

namespace MinnanoMeishi
{
    /// <summary>
    /// カテゴリー一覧情報取得Response
    /// </summary>
    public class RespGetCategoryData : ResponseBase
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
            /// カテゴリーリスト
            /// </summary>
            public List<Category> CategoryList { get; set; }
        }
    }
}
