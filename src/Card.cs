/*
 * SQLite row for one card: an auto-increment ID and its name; each side is a CardBase row that
 * points back through CardID.
 */
using SQLite;

namespace MinnanoMeishi
{
    /// <summary>
    /// 名刺
    /// </summary>
    public class Card
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        /// <summary>
        /// 名刺名
        /// </summary>
        public string Name { get; set; }

        public string Update { get; set; }
    }
}
