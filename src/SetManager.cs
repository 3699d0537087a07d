/*
 * Stores Set rows on the connection from SQLiteManager and treats any Set whose Order is above
 * zero as being in the cart. Methods that touch the connection directly lock one static object
 * shared by all instances. Inserting and updating are separate methods, and each stamps Update
 * with the device clock. The cart helpers build on GetCartItems, and ClearCart empties the cart by
 * saving every cart item back with Order zero.
 */
using System;
using SQLite;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace MinnanoMeishi
{
    public class SetManager
    {
        //排他ロック用
        private static readonly object Locker = new object();

        SQLiteConnection Connection { get; set; }
        public SetManager()
        {
            Connection = SQLiteManager.Instance.GetConnection();
            Connection.CreateTable<Set>();
        }

        public int GetLastID()
        {
            lock (Locker)
            {
                // Finds the highest ID by taking the last row in ascending order; returns 0 when
                // the table is empty.
                var newItem = Connection.Table<Set>().OrderBy(o => o.ID).LastOrDefault();
                if (newItem == null) return 0;
                return newItem.ID;
            }
        }

        public Set GetItem(int id)
        {
            lock (Locker)
            {
                return Connection.Table<Set>().Where(w => w.ID == id).LastOrDefault();
            }
        }
        public IEnumerable<Set> GetItems(bool isAscending = true)
        {
            lock (Locker)
            {
                return isAscending
                    ? Connection.Table<Set>().OrderBy(o => o.ID)
                    : Connection.Table<Set>().OrderByDescending(o => o.ID);
            }
        }
        public int InsertItem(Set item)
        {
            lock (Locker)
            {
                item.Update = DependencyService.Get<IDeviceService>().GetDateTimeNow().ToString("yyyy/MM/dd HH:mm:ss");
                return Connection.Insert(item);
            }
        }
        public int UpdateItem(Set item)
        {
            lock (Locker)
            {
                item.Update = DependencyService.Get<IDeviceService>().GetDateTimeNow().ToString("yyyy/MM/dd HH:mm:ss");
                this.Connection.Update(item);
                return item.ID;
            }
        }
        public void DeleteItem(int id)
        {
            lock (Locker)
            {
                if (id != 0) this.Connection.Delete<Set>(id);
            }
        }
        public IEnumerable<Set> GetCartItems()
        {
            lock (Locker)
            {
                return Connection.Table<Set>().Where(m => m.Order > 0).OrderByDescending(o => o.ID);
            }
        }
        public int GetCartItemsCount()
        {
            var items = GetCartItems();
            if (items == null) return 0;
            else return items.Count();
        }
        /// <summary>
        /// Locking happens inside each UpdateItem call. With Orders 2, 0 and 1, the two rows
        /// holding 2 and 1 are saved with 0 and a new Update time, leaving GetCartItems empty.
        /// </summary>
        public void ClearCart()
        {
            // セット情報を零で更新
            var items = GetCartItems();
            foreach (var item in items)
            {
                item.Order = 0;
                UpdateItem(item);
            }
        }
    }
}
