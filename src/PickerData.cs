namespace MinnanoMeishi
{
    /// <summary>
    /// ピッカーの項目。Amount が値、PickerDisplayVal が表示
    /// </summary>
    public class PickerData
    {
        public int Amount { get; set; }

        public string PickerDisplayVal { get; set; }
    }
}
