using System.Collections.ObjectModel;

namespace MinnanoMeishi
{
    /// <summary>
    /// 名刺に載せる情報の入力
    /// </summary>
    public class InputInfomationPageViewModel : ViewModelBase
    {
        FrontTemplate frontTemplate;
        BackTemplate backTemplate;
        ObservableCollection<EditTemplateItem> frontItems;
        ObservableCollection<EditTemplateItem> backItems;

        public InputInfomationPageViewModel(FrontTemplate _frontTemplate, BackTemplate _backTemplate, ObservableCollection<EditTemplateItem> _frontItems, ObservableCollection<EditTemplateItem> _backItems)
        {
            frontTemplate = _frontTemplate;
            backTemplate = _backTemplate;
            frontItems = _frontItems;
            backItems = _backItems;
        }
    }
}
