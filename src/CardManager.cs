/*
 * Keeps Card rows in SQLite through the connection from SQLiteManager, creating the Card table
 * when constructed and running each query and write under one static lock shared by all instances.
 * SaveItem stamps Update with the device clock and then updates or inserts depending on whether ID
 * is zero, while GetLastId and DeleteItem also treat zero as meaning no stored row.
 */
using System.Collections.Generic;
using System.Linq;
using SQLite;
using Xamarin.Forms;

namespace MinnanoMeishi
{
    public class CardManager
    {
        //排他ロック用
        private static readonly object Locker = new object();

        SQLiteConnection Connection { get; set; }

        public CardManager()
        {
            Connection = SQLiteManager.Instance.GetConnection();
            Connection.CreateTable<Card>();
        }

        public IEnumerable<Card> GetItems(bool isAscending = true)
        {
            lock (Locker)
            {
                return isAscending
                    ? Connection.Table<Card>().OrderBy(o => o.ID)
                    : Connection.Table<Card>().OrderByDescending(o => o.ID);
            }
        }

        public Card GetItemCardId(int cardId)
        {
            lock (Locker)
            {
                // Null when no card has this ID.
                return Connection.Table<Card>().Where(w => w.ID == cardId).LastOrDefault();
            }
        }

        public int SaveItem(Card item)
        {
            lock (Locker)
            {
                item.Update = DependencyService.Get<IDeviceService>().GetDateTimeNow().ToString("yyyy/MM/dd HH:mm:ss");
                // A zero ID marks a card not yet stored, so it is inserted; any other ID updates
                // the existing row.
                if (item.ID != 0)
                {
                    Connection.Update(item);
                    return item.ID;
                }
                else
                {
                    return Connection.Insert(item);
                }
            }
        }

        public int GetLastId()
        {
            lock (Locker)
            {
                var item = Connection.Table<Card>().OrderByDescending(o => o.ID).FirstOrDefault();
                // An empty table yields 0.
                if (item == null) return 0;
                else return item.ID;
            }
        }
        public void DeleteItem(int id)
        {
            lock (Locker)
            {
                if (id != 0) this.Connection.Delete<Card>(id);
            }
        }
    }
}
