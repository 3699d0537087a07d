namespace MinnanoMeishi
{
    /// <summary>
    /// 連絡先から取得した住所データ
    /// </summary>
    public class AddressData
    {
    }
}
