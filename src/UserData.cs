/*
 * Defines a record for the local SQLite database that holds the user's identifiers, token,
 * one-time flags and cached JSON text, plus a separate class made only of string properties. In
 * UserData, ID and all of the local-state members are marked JsonIgnore, so serializing a UserData
 * with Newtonsoft.Json emits only Udid, Token, AppVersion and Platform. AppVersion and Platform
 * have no backing field and are recomputed on every read.
 */
using SQLite;
using Xamarin.Forms;
using Newtonsoft.Json;

namespace MinnanoMeishi
{
    /// <summary>
    /// SQLiteのDBに格納するデータクラスです。 
    /// ユーザーのデータと、アプリの必要なキャッシュを格納するクラスです。 
    /// </summary>
    public class UserData
    {
        /// <summary>
        /// SQLiteのプライマリキー。 
        /// </summary>
        [PrimaryKey]
        [JsonIgnore]
        public int ID { get; set; }

        /// <summary>
        /// ユーザーが一人のみであることを識別するためのUDID。 
        /// </summary>
        public string Udid { get; set; }

        /// <summary>
        /// ユーザーごとに発行されるTOKEN。 
        /// </summary>
        public string Token { get; set; }

        /// <summary>
        /// アプリのバージョン
        /// </summary>
        public string AppVersion
        {
            // Resolves IDeviceService through DependencyService on each access, so the value
            // depends on which platform implementation is registered at run time.
            get => DependencyService.Get<IDeviceService>().GetVersionName();
        }

        /// <summary>
        /// プラットフォーム。 
        /// </summary>
        public int Platform
        {
            // iOS maps to 1; every other runtime platform, not only Android, maps to 2.
            get => Device.RuntimePlatform == Device.iOS ? 1 : 2;
        }

        /// <summary>
        /// TOKENが一度API投信済みかどうかの判定。 
        /// </summary>
        [JsonIgnore]
        public bool TokenHasSentApi { get; set; }

        /// <summary>
        /// TOKENが一度速達投信済みかどうかの判定。 
        /// </summary>
        [JsonIgnore]
        public bool TokenHasSentTorvelia { get; set; }

        /// <summary>
        /// ユーザーデータの情報。 
        /// </summary>
        [JsonIgnore]
        public string UserDataJson { get; set; }

        /// <summary>
        /// Each of these three flags is kept out of JSON output like the other local-only state.
        /// </summary>
        [JsonIgnore]
        public bool MeishiSizeAlertChecked { get; set; }
        [JsonIgnore]
        public bool SetDescriptionAlertChecked { get; set; }
        [JsonIgnore]
        public bool DesignLineAlertChecked { get; set; }

        /// <summary>
        /// 直近見たアップデート
        /// </summary>
        [JsonIgnore]
        public string Update { get; set; }

        /// <summary>
        /// キャッシュしてある入力データ 
        /// </summary>
        [JsonIgnore]
        public string CacheInputDataJson { get; set; }

    }

    /// <summary>
    /// Has no behavior or validation; every member is a string, so each value, including empty or
    /// null, is kept exactly as assigned.
    /// </summary>
    public class CacheInputData
    {
        public string Name { get; set; }
        public string Kana { get; set; }
        public string Name2 { get; set; }
        public string Group1 { get; set; }
        public string Group2 { get; set; }
        public string PostCode { get; set; }
        public string Address { get; set; }
        public string Tel1 { get; set; }
        public string Fax { get; set; }
        public string Tel2 { get; set; }
        public string Mail { get; set; }
        public string Url { get; set; }
        public string BisHour { get; set; }
        public string Sns1 { get; set; }
        public string Sns2 { get; set; }
        public string Sex { get; set; }
        public string Birthday { get; set; }
        public string Free1 { get; set; }
        public string Free2 { get; set; }
        public string Free3 { get; set; }
        public string Free4 { get; set; }
        public string Qr { get; set; }

    }
}
