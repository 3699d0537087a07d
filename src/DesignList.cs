namespace MinnanoMeishi
{
    /// <summary>
    /// デザイン画像一覧の項目。Direction 1 横 / 2 縦
    /// </summary>
    public class DesignList
    {
        public int Id { get; set; }

        public string File { get; set; }

        public int Direction { get; set; }
    }
}
