namespace MinnanoMeishi
{
    /// <summary>
    /// セットにする名刺の選択画面（SetSelectPageViewModel）
    /// </summary>
    public class SetSelectPage : CustomContentPage
    {
    }
}
