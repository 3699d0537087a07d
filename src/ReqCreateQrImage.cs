/*
 * Body posted to CreateQrImage with the item's URL and size.
 */
namespace MinnanoMeishi
{
    /// <summary>
    /// QRコード画像作成リクエスト
    /// </summary>
    public class ReqCreateQrImage : ReqUdid
    {
        public string url { get; set; }
        public int size { get; set; }
    }
}
