namespace MinnanoMeishi
{
    /// <summary>
    /// 料金取得Response
    /// </summary>
    public class RespGetPrice : ResponseBase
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
            /// 料金（税込）
            /// </summary>
            public int Price { get; set; }
        }
    }
}
