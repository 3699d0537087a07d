/*
 * Lower-case properties, sent under these names, carry one text item's size, direction, style and
 * text; the Udid comes from the base class.
 */
namespace MinnanoMeishi
{
    /// <summary>
    /// テキスト画像作成リクエスト
    /// </summary>
    public class ReqCreateObjectImage : ReqUdid
    {
        public double width { get; set; }
        public double height { get; set; }
        /// <summary>
        /// 1 横 / 2 縦
        /// </summary>
        public int cardDirection { get; set; }
        /// <summary>
        /// 1 一行 / 2 複数行
        /// </summary>
        public int textType { get; set; }
        public int fontSize { get; set; }
        /// <summary>
        /// Font, fill color, position and outline color are sent as IDs, not as values.
        /// </summary>
        public int fontId { get; set; }
        public int fillColorId { get; set; }
        public int positionId { get; set; }
        public string text { get; set; }
        /// <summary>
        /// 0 縁取りなし / 1 縁取りあり
        /// </summary>
        public int relativeCharacter { get; set; }
        public int relativeCharacterColorId { get; set; }
    }
}
