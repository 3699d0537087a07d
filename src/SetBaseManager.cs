/*
 * Keeps SetBase rows, which link a CardID and a SetID, on the connection from SQLiteManager and
 * creates their table when constructed. Each method locks one static object shared by all
 * instances. Rows can be read by card or by set in ascending ID order, saved with a fresh Update
 * timestamp, and deleted singly or all rows of one set together.
 */
using SQLite;
using System.Collections.Generic;
using Xamarin.Forms;

namespace MinnanoMeishi
{
    public class SetBaseManager
    {
        //排他ロック用
        private static readonly object Locker = new object();

        SQLiteConnection Connection { get; set; }
        public SetBaseManager()
        {
            Connection = SQLiteManager.Instance.GetConnection();
            Connection.CreateTable<SetBase>();
        }
        public IEnumerable<SetBase> GetItems(bool isAscending = true)
        {
            lock (Locker)
            {
                return isAscending
                    ? Connection.Table<SetBase>().OrderBy(o => o.ID)
                    : Connection.Table<SetBase>().OrderByDescending(o => o.ID);
            }
        }
        public IEnumerable<SetBase> GetItemsCardId(int cardId)
        {
            lock (Locker)
            {
                return Connection.Table<SetBase>().Where(w => w.CardID == cardId).OrderBy(o=>o.ID);
            }
        }

        public IEnumerable<SetBase> GetItemsSetId(int setId)
        {
            lock (Locker)
            {
                return Connection.Table<SetBase>().Where(w => w.SetID == setId).OrderBy(o => o.ID);
            }
        }

        public int SaveItem(SetBase item)
        {
            lock (Locker)
            {
                item.Update = DependencyService.Get<IDeviceService>().GetDateTimeNow().ToString("yyyy/MM/dd HH:mm:ss");

                if (item.ID != 0)
                {
                    Connection.Update(item);
                    return item.ID;
                }
                else
                {
                    // Zero ID means not yet stored; the value returned here is what Insert
                    // reports, not item.ID.
                    return Connection.Insert(item);
                }
            }
        }
        public void DeleteItem(int id)
        {
            lock (Locker)
            {
                if (id != 0) this.Connection.Delete<SetBase>(id);
            }
        }

        /// <summary>
        /// A zero set ID deletes nothing. GetItemsSetId re-enters Locker on the same thread, which
        /// C# allows, and each matching row is then deleted by its own ID.
        /// </summary>
        public void DeleteItemSetId(int id)
        {
            lock (Locker)
            {
                if (id != 0)
                {
                    var results = GetItemsSetId(id);
                    foreach (var result in results)
                    {
                        this.Connection.Delete<SetBase>(result.ID);
                    }
                }
            }
        }
    }
}
