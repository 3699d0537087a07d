/*
 * Keeps CardBase rows, each pointing at a card through CardID, on the connection from
 * SQLiteManager and creates their table when constructed. Every method locks one static object
 * shared by all instances before touching the connection. Rows can be listed in ID order, filtered
 * by card, saved with a fresh Update timestamp, or deleted one at a time or all rows of one card
 * together.
 */
using System.Collections.Generic;
using System.Linq;
using SQLite;
using Xamarin.Forms;

namespace MinnanoMeishi
{
    public class CardBaseManager
    {
        //排他ロック用
        private static readonly object Locker = new object();

        SQLiteConnection Connection { get; set; }

        public CardBaseManager()
        {
            Connection = SQLiteManager.Instance.GetConnection();
            Connection.CreateTable<CardBase>();
        }

        public IEnumerable<CardBase> GetItems(bool isAscending = true)
        {
            lock (Locker)
            {
                return isAscending
                    ? Connection.Table<CardBase>().OrderBy(o => o.ID)
                    : Connection.Table<CardBase>().OrderByDescending(o => o.ID);
            }
        }
        public IEnumerable<CardBase> GetItemsCardId(int cardId)
        {
            lock (Locker)
            {
                return Connection.Table<CardBase>().Where(w => w.CardID == cardId).OrderBy(o => o.ID);
            }
        }

        public int SaveItem(CardBase item)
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
                    Connection.Insert(item);
                    // Both branches return item.ID, so after an insert the result is whatever ID
                    // the object holds once Insert has run.
                    return item.ID;
                }
            }
        }

        public int GetLastId()
        {
            lock (Locker)
            {
                var item = Connection.Table<CardBase>().OrderByDescending(o => o.ID).FirstOrDefault();
                if (item == null) return 0;
                else return item.ID;
            }
        }

        public void DeleteItem(int id)
        {
            lock (Locker)
            {
                if (id != 0) this.Connection.Delete<CardBase>(id);
            }
        }

        /// <summary>
        /// DeleteItem takes Locker again on the same thread; C# locks are reentrant, so this
        /// nesting does not block. A card with no rows deletes nothing.
        /// </summary>
        public void DeleteItemsCardId(int cardId)
        {
            lock (Locker)
            {
                var cardBases = Connection.Table<CardBase>().Where(w => w.CardID == cardId).OrderBy(o => o.ID);
                foreach (var cardBase in cardBases)
                {
                    DeleteItem(cardBase.ID);
                }
            }
        }
    }
}
