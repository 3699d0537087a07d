namespace MinnanoMeishi
{
    /// <summary>
    /// 注文上限数量チェックResponse
    /// </summary>
    public class RespCheckOrderMaxNum : ResponseBase
    {
        /// <summary>
        /// レスポンスボディ格納領域
        /// </summary>
        public Contents Data { get; set; }

        /// <summary>
        /// This holds the order limit returned by the server.
        /// </summary>
        public class Contents
        {
            /// <summary>
            /// 上限数量
            /// </summary>
            public int OrderMaxNum { get; set; }
        }
    }
}
