using System.Threading.Tasks;

namespace MinnanoMeishi
{
    /// <summary>
    /// 連絡先を読み込む
    /// </summary>
    public interface IContactsService
    {
        /// <summary>
        /// スマホ上の連絡先を住所録へ登録する
        /// </summary>
        /// <returns></returns>
        Task<AddressData> GetAddressData();
    }
}
