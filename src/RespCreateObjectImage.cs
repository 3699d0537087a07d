/*
 * Reply to both text and QR image requests; InputInfomationPageViewModel downloads ImageUrl and,
 * for text items, copies Width, Height and InRange onto the item.
 */
namespace MinnanoMeishi
{
    /// <summary>
    /// テキスト画像作成Response
    /// </summary>
    public class RespCreateObjectImage : ResponseBase
    {
        public Contents Data { get; set; }

        public class Contents
        {
            public string ImageUrl { get; set; }
            /// <summary>
            /// 幅(mm)
            /// </summary>
            public double Width { get; set; }
            /// <summary>
            /// 高さ(mm)
            /// </summary>
            public double Height { get; set; }
            /// <summary>
            /// 印刷範囲内かどうか
            /// </summary>
            public bool InRange { get; set; }
        }
    }
}
