namespace MinnanoMeishi
{
    /// <summary>
    /// 端末IDを送るリクエストの基底。保存済みの Udid を持つ
    /// </summary>
    public class ReqUdid
    {
        public string Udid { get; set; } = DeviceInfoManager.Instance.Udid;
    }
}
