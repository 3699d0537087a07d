namespace MinnanoMeishi
{
    /// <summary>
    /// テンプレートアイテムモデルクラス（表面用テンプレートアイテム情報）
    /// </summary>
    public class FrontTemplateItem : TemplateItemBase
    {
        /// <summary>表面テンプレートID</summary>
        public int FrontTemplateID { get; set; }
    }
}
