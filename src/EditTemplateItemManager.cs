/*
 * Reads, saves and deletes EditTemplateItem rows through the connection handed out by
 * SQLiteManager. Each instance makes sure the table exists when it is constructed. Every method
 * body runs under one static lock shared by all instances, so writes from different managers are
 * serialized.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Xamarin.Forms;

namespace MinnanoMeishi
{
    public class EditTemplateItemManager
    {
        private SQLite.SQLiteConnection Connection { get; set; } = null;
        /// <summary>
        /// Static, so separate manager instances, such as the one SendData creates, take the same
        /// lock.
        /// </summary>
        private static readonly object Locker = new object();
        public EditTemplateItemManager()
        {
            Connection = SQLiteManager.Instance.GetConnection();
            // Creates the table when it is missing, so queries work on a new database.
            Connection.CreateTable<EditTemplateItem>();
        }
        /// <summary>
        /// 全アイテム取得処理
        /// </summary>
        /// <param name="isAscending">昇順・降順指定</param>
        /// <returns></returns>
        public IEnumerable<EditTemplateItem> GetItems(bool isAscending = true)
        {
            lock (Locker)
            {
                // The query is lazy: the lock covers only building it, and rows are read when the
                // caller enumerates it, for example with ToList.
                return isAscending ? 
                    Connection.Table<EditTemplateItem>().OrderBy(o => o.ID)
                    : Connection.Table<EditTemplateItem>().OrderByDescending(o => o.ID);
            }
        }

        /// <summary>
        /// 指定したカードベースIDのアイテム取得処理
        /// </summary>
        /// <param name="cardBaseId"></param>
        /// <returns></returns>
        public IEnumerable<EditTemplateItem> GetItemsCardBaseId(int cardBaseId)
        {
            lock (Locker)
            {
                return Connection.Table<EditTemplateItem>().Where(w => w.CardBaseID == cardBaseId)
                    .OrderBy(o => o.ID);
            }
        }

        /// <summary>
        /// アイテム保存処理
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public int SaveItem(EditTemplateItem item)
        {
			lock (Locker)
            {
                // Every save stamps Update with the device clock from IDeviceService as
                // zero-padded 24-hour text.
                item.Update = DependencyService.Get<IDeviceService>().GetDateTimeNow().ToString("yyyy/MM/dd HH:mm:ss");
                // An ID of 0 marks an unsaved item. A nonzero ID is updated in place and returned
                // unchanged.
                if (item.ID != 0)
                {
                    Connection.Update(item);
                    return item.ID;
                }
                else
                {
                    Connection.Insert(item);

                    // The new row's ID is read back as the highest ID in the table, so this relies
                    // on the insert producing the largest ID.
                    EditTemplateItem addedItem = Connection.Table<EditTemplateItem>().OrderByDescending(o => o.ID).FirstOrDefault();
                    return addedItem.ID;
                }
            }
        }

        /// <summary>
        /// アイテム削除処理
        /// </summary>
        /// <param name="id">アイテムのID</param>
        public void DeleteItem(int id)
        {
			lock (Locker)
            {
                // 0 is the unsaved-item ID, so there is no row to delete.
                if (id != 0)
                {
                    Connection.Delete<EditTemplateItem>(id);
                }

            }
        }
        /// <summary>
        /// 指定したカードベースIDのアイテム削除処理
        /// </summary>
        /// <param name="cardBaseId"></param>
        public void DeleteItemsCardBaseId(int cardBaseId)
        {
			lock (Locker)
            {
                var editTemplateItems = Connection.Table<EditTemplateItem>().Where(w => w.CardBaseID == cardBaseId)
                    .OrderBy(o => o.ID);
                foreach(var ete in editTemplateItems)
                {
                    // DeleteItem takes the same lock again. C# locks are re-entrant for the owning
                    // thread, so this nested call does not block.
                    DeleteItem(ete.ID);
                }
            }
        }
    }
}
