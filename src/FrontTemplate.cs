namespace MinnanoMeishi
{
    /// <summary>
    /// テンプレートモデルクラス（表面用テンプレート情報）
    /// </summary>
    public class FrontTemplate : TemplateBase
    {

    }
}
