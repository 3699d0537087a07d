/*
 * Row that joins a card to a set through SetID and CardID, one row per card with its own count.
 */
using SQLite;

namespace MinnanoMeishi
{
    /// <summary>
    /// セット内の名刺。Order はその名刺の枚数
    /// </summary>
    public class SetBase
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        public int SetID { get; set; }

        public int CardID { get; set; }

        public int Order { get; set; }

        public string Update { get; set; }
    }
}
