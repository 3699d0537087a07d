/*
 * Keeps one row of per-device settings in SQLite and exposes each column as a property of a shared
 * DeviceInfoManager. Each property loads the row into the userData cache on first use, and each
 * setter changes the cached row and writes it back through UserDataManager. The two JSON
 * properties are stored encrypted through EncryptManager and decrypted when read. When Token
 * changes and a Udid exists, the device is registered in the background with the AddDevice
 * endpoint, and Udid and Token then go to TorveliaManager.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SQLite;
using Xamarin.Forms;

namespace MinnanoMeishi
{
    public class DeviceInfoManager
    {
        public static DeviceInfoManager Instance
        {
            get
            {
                if (instance == null)
                {
                    // Creation is handed to ProcessManager, and the getter then busy-waits for up
                    // to 10 seconds. If creation has not run by then, it builds an instance
                    // itself. Only the first instance built is kept, so every caller shares it.
                    ProcessManager.CanInvoke(() => {
                        System.Threading.Interlocked.CompareExchange(ref instance, new DeviceInfoManager(), null);
                        ProcessManager.OnComplete();
                    });

                    // This loop spins without yielding and reads the clock through IDeviceService
                    // on each pass. The calling thread is held until creation runs or 10 seconds
                    // go by.
                    var startAt = DependencyService.Get<IDeviceService>().GetDateTimeNow();
                    while (instance == null)
                    {
                        if ((DependencyService.Get<IDeviceService>().GetDateTimeNow() - startAt).TotalSeconds > 10)
                        {
                            System.Threading.Interlocked.CompareExchange(ref instance, new DeviceInfoManager(), null);
                            break;
                        }
                    }
                }
                return instance;
            }

            // Replaces the shared instance; setting it to null makes the next get build a new one.
            set
            {
                instance = value;
            }
        }

        /// <summary>
        /// Building the UserDataManager opens the connection and makes sure the table and its row
        /// exist before any property is read.
        /// </summary>
        public DeviceInfoManager()
        {
            userDataManager = new UserDataManager();
        }

        private UserDataManager userDataManager;
        /// <summary>
        /// Cached copy of the row, loaded lazily. Once it is loaded, getters never reread the
        /// database, so changes saved through another DeviceInfoManager are not seen here.
        /// </summary>
        private UserData userData { get; set; }
        private static DeviceInfoManager instance;

        public string Udid
        {
            get
            {
                if (userData != null)
                {
                    return userData.Udid;
                }

                userData = userDataManager.GetItem();
                return userData.Udid;
            }

            set
            {
                if (userData == null)
                {
                    userData = userDataManager.GetItem();
                }

                // The row is saved even when the value is unchanged, unlike Token.
                userData.Udid = value;
                userDataManager.SaveItem(userData);

                // Every Udid set, even with the same value, also sends the current Udid and Token
                // to TorveliaManager.
                Torvelia.TorveliaManager.PostUserBasicInfo(Udid, Token);
            }
        }

        public string Token
        {
            get
            {
                if (userData != null)
                {
                    return userData.Token;
                }

                userData = userDataManager.GetItem();
                return userData.Token;
            }
            set
            {
                if (userData == null)
                {
                    userData = userDataManager.GetItem();
                }

                // Only a real change is saved. Setting "a" when Token is already "a" does nothing;
                // going from "a" to "b" saves and, if Udid is non-empty, calls RegistDeviceToken.
                if (userData.Token != value)
                {
                    userData.Token = value;
                    userDataManager.SaveItem(userData);
                    if (!string.IsNullOrEmpty(Udid))
                    {
                        RegistDeviceToken();
                    }
                }
            }
        }

        public bool TokenHasSentApi
        {
            get
            {
                if (userData != null)
                {
                    return userData.TokenHasSentApi;
                }

                userData = userDataManager.GetItem();
                return userData.TokenHasSentApi;
            }
            set
            {
                if (userData == null)
                {
                    userData = userDataManager.GetItem();
                }

                userData.TokenHasSentApi = value;
                userDataManager.SaveItem(userData);
            }
        }

        public bool TokenHasSentTorvelia
        {
            get
            {
                if (userData != null)
                {
                    return userData.TokenHasSentTorvelia;
                }

                userData = userDataManager.GetItem();
                return userData.TokenHasSentTorvelia;
            }

            set
            {
                if (userData == null)
                {
                    userData = userDataManager.GetItem();
                }

                userData.TokenHasSentTorvelia = value;
                userDataManager.SaveItem(userData);
            }
        }

        public string UserDataJson
        {
            get
            {
                if (userData != null)
                {
                    // A null or empty stored value reads as "" without calling Decrypt.
                    if (string.IsNullOrEmpty(userData.UserDataJson))
                    {
                        return "";
                    }
                    return EncryptManager.Decrypt(userData.UserDataJson);
                }

                userData = userDataManager.GetItem();
                if (string.IsNullOrEmpty(userData.UserDataJson))
                {
                    return "";
                }
                return EncryptManager.Decrypt(userData.UserDataJson);
            }

            set
            {
                if (userData == null)
                {
                    userData = userDataManager.GetItem();
                }

                // The row holds only the encrypted form written here; the getter decrypts it on
                // every read.
                userData.UserDataJson = EncryptManager.Encrypt(value);
                userDataManager.SaveItem(userData);
            }
        }

        public string CacheInputDataJson
        {
            get
            {
                if (userData != null)
                {
                    if (string.IsNullOrEmpty(userData.CacheInputDataJson))
                    {
                        return "";
                    }

                    return EncryptManager.Decrypt(userData.CacheInputDataJson);
                }

                userData = userDataManager.GetItem();

                if (string.IsNullOrEmpty(userData.CacheInputDataJson))
                {
                    return "";
                }
                return EncryptManager.Decrypt(userData.CacheInputDataJson);
            }

            set
            {
                if (userData == null)
                {
                    userData = userDataManager.GetItem();
                }

                userData.CacheInputDataJson = EncryptManager.Encrypt(value);
                userDataManager.SaveItem(userData);
            }
        }

        public bool MeishiSizeAlertChecked
        {
            get
            {
                if (userData != null)
                {
                    return userData.MeishiSizeAlertChecked;
                }

                userData = userDataManager.GetItem();
                return userData.MeishiSizeAlertChecked;
            }
            set
            {
                if (userData == null)
                {
                    userData = userDataManager.GetItem();
                }

                userData.MeishiSizeAlertChecked = value;
                userDataManager.SaveItem(userData);
            }
        }

        public bool DesignLineAlertChecked
        {
            get
            {
                if (userData != null)
                {
                    return userData.DesignLineAlertChecked;
                }

                userData = userDataManager.GetItem();
                return userData.DesignLineAlertChecked;
            }
            set
            {
                if (userData == null)
                {
                    userData = userDataManager.GetItem();
                }

                userData.DesignLineAlertChecked = value;
                userDataManager.SaveItem(userData);
            }
        }

        public bool SetDescriptionAlertChecked
        {
            get
            {
                if (userData != null)
                {
                    return userData.SetDescriptionAlertChecked;
                }

                userData = userDataManager.GetItem();
                return userData.SetDescriptionAlertChecked;
            }
            set
            {
                if (userData == null)
                {
                    userData = userDataManager.GetItem();
                }

                userData.SetDescriptionAlertChecked = value;
                userDataManager.SaveItem(userData);
            }
        }

        public void RegistDeviceToken()
        {
            if (userData == null)
            {
                userData = userDataManager.GetItem();
            }

            System.Threading.Tasks.Task.Run(async () => {
                // Posts the whole cached row, flattened by ToDictionary so each UserData property
                // becomes a form field. It uses a 5-second timeout and showError false, so no
                // status alerts appear. It runs on the thread pool, and RegistDeviceToken returns
                // before the reply arrives.
                string strResult = await APIManager.Post(APIManager.GetNorvivelAPI(APIManager.NorvivelAPIName.AddDevice), userData, null, 5, false);
                ResponseBase response = JsonConvert.DeserializeObject<ResponseBase>(strResult);
                // TokenHasSentApi is set only on status Succeeded (0). Torvelia is told either way.
                if (response.Status == APIManager.APIStatus.Succeeded)
                {
                    // Setting through the property saves the row again with a new Update stamp.
                    TokenHasSentApi = true;
                }

                Torvelia.TorveliaManager.PostUserBasicInfo(Udid, Token);
            });
        }

        /// <summary>
        /// Owns the SQLite table of UserData, and every method works on its first row. The
        /// constructor inserts an empty row when the table has none, so GetItem finds a row
        /// afterwards unless it is deleted.
        /// </summary>
        private class UserDataManager
        {
            /// <summary>
            /// Static, so all UserDataManager instances share one lock for their reads and writes.
            /// The constructor runs without it.
            /// </summary>
            private static readonly object Locker = new object();

            private SQLiteConnection Connection { get; set; }

            public UserDataManager()
            {
                Connection = SQLiteManager.Instance.GetConnection();
                // CreateTable keeps an existing table and its rows, so running this on each
                // construction does not lose stored data.
                Connection.CreateTable<UserData>();

                UserData item = Connection.Table<UserData>().FirstOrDefault();

                if (item == null)
                {
                    Connection.Insert(new UserData());
                }
            }

            public UserData GetItem()
            {
                lock (Locker)
                {
                    return Connection.Table<UserData>().FirstOrDefault();
                }
            }

            public int SaveItem(UserData item)
            {
                lock (Locker)
                {
                    // Each save stamps Update with the device's local time as text, in
                    // year/month/day hour:minute:second form. It then updates the row by its
                    // primary key and returns that ID.
                    item.Update = DependencyService.Get<IDeviceService>().GetDateTimeNow().ToString("yyyy/MM/dd HH:mm:ss");
                    Connection.Update(item);
                    return item.ID;
                }
            }

            public void DeleteItem(int id)
            {
                lock (Locker)
                {
                    // An id of 0 is skipped, and nothing is deleted.
                    if (id != 0)
                    {
                        Connection.Delete<UserData>(id);
                    }
                }
            }
        }
    }
}
