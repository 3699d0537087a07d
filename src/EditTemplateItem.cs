using SQLite;
using System;
namespace MinnanoMeishi
{
    /// <summary>
    /// ドラッグ可能なコンポーネント名 編集できる画面のリストビューのItemSourceに使う
    /// </summary>
    public class EditTemplateItem : TemplateItemBase
    {
        #region プロパティ

        /// <summary>
        /// 表示種別ID テキスト：１　画像：２　選択式：３　テキスト（編集不可）１ ポジションドットテキスト２ 名刺スタイルテキスト３ 企業マークテキスト４：４　選択式（編集不可）テキスト１ 連絡先テキスト２ 名刺シリアルナンバーテキスト３
        /// </summary>
        public int Kind { get; set; }
        /// <summary>
        /// CardテーブルのID
        /// </summary>
        public int CardBaseID { get; set; }

        /// <summary>
        /// EditComponentで作りたい名刺で選択されたかどうか
        /// </summary>
        [Ignore]
        public Boolean IsSelected { get; set; }

        /// <summary>
        /// 注意吹き出し表示するかどうか
        /// </summary>
        [Ignore]
        public Boolean CautionVisible { get; set; }


        /// <summary>
        /// 表示優先順位1-４の間で利用する　1：テキスト　2：画像　3連絡先枠（editComponent）
        /// </summary>
        public int Priority { get; set; }

        #endregion
    }

}
