using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MinnanoMeishi
{
    /// <summary>
    /// 名刺編集
    /// </summary>
    public class CardEditPageViewModel : ViewModelBase
    {
        FrontTemplate frontTemplate;
        BackTemplate backTemplate;
        ObservableCollection<EditTemplateItem> frontItems;
        ObservableCollection<EditTemplateItem> backItems;
        int editCardId;
        CardEditMode mode;
        List<string> deleteFileList;

        public CardEditPageViewModel(FrontTemplate _frontTemplate, BackTemplate _backTemplate, ObservableCollection<EditTemplateItem> _frontItems, ObservableCollection<EditTemplateItem> _backItems, int _editCardId, CardEditMode _mode, List<string> _deleteFileList)
        {
            frontTemplate = _frontTemplate;
            backTemplate = _backTemplate;
            frontItems = _frontItems;
            backItems = _backItems;
            editCardId = _editCardId;
            mode = _mode;
            deleteFileList = _deleteFileList;
        }
    }
}
