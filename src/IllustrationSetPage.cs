namespace MinnanoMeishi
{
    /// <summary>
    /// テンプレート作成モードのイラスト名刺作成画面（IllustrationSetPageViewModel）
    /// </summary>
    public class IllustrationSetPage : CustomContentPage
    {
    }
}
