using System.Collections.Generic;

namespace MinnanoMeishi
{
    /// <summary>
    /// はみ出し可能スタンプリストResponse
    /// </summary>
    public class RespCanProtrudeStamps : ResponseBase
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
            /// はみ出し可能スタンプのスタンプIDリスト
            /// </summary>
            public List<int> StampIdList { get; set; }
        }
    }
}
