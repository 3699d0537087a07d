using SQLite;

namespace MinnanoMeishi
{
    /// <summary>
    /// カートのセット。Order 0 はカート外、Size 1 レギュラー / 2 スモール、Luster 0 光沢なし / 1 光沢あり
    /// </summary>
    public class Set
    {
        [PrimaryKey]
        public int ID { get; set; }

        public int Order { get; set; }

        public int Size { get; set; }

        public int Luster { get; set; }

        public string Update { get; set; }
    }
}
