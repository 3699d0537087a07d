/*
 * List cell with a size picker that shows a size-check alert before the picker opens, until the
 * user ticks the alert's checkbox, which sets DeviceInfoManager.Instance.MeishiSizeAlertChecked.
 * On iOS the picker itself is focused, so the alert is raised from its Focused event and the
 * picker is disabled while the alert shows. On other platforms a separate button shows the alert
 * and then opens the picker through ShowPicker. On Android the cell also forces a size update each
 * time it appears under RecycleElement caching.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MinnanoMeishi
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CartViewCell : ViewCell
    {
        /// <summary>
        /// On iOS this stops the OK handler's own SizePicker.Focus() call from showing the alert
        /// again. The flag stays false for 500 ms after refocusing and is then reset.
        /// </summary>
        bool useAlertFlg = true;

        public CartViewCell()
        {
            InitializeComponent();

            if (Device.RuntimePlatform == Device.Android)
            {
                // With RecycleElement, a cell is reused for different rows. ForceUpdateSize makes
                // the list measure its height again for the new content.
                Appearing += (sender, e) =>
                {
                    var listView = Parent as CustomListView;
                    if (listView.CachingStrategy == ListViewCachingStrategy.RecycleElement)
                    {
                        ForceUpdateSize();
                    }
                };
            }

            if (Device.RuntimePlatform == Device.iOS)
            {
                // On iOS the picker is tapped directly, so the opening button is hidden.
                SizePickerBtn.IsVisible = false;
                SizePicker.Focused += async (sender, e) =>
                {
                    if (useAlertFlg)
                    {
                        if (!DeviceInfoManager.Instance.MeishiSizeAlertChecked)
                        {
                            MeishiSizeCheckAlertView alertView = new MeishiSizeCheckAlertView();
                            await DependencyService.Get<IModalViewService>().Show(alertView);
                            // Keeps the picker from taking input behind the modal alert until OK
                            // is pressed.
                            SizePicker.IsEnabled = false;
                            alertView.ButtonOK.Clicked += async (_sender, _arg) =>
                            {
                                if (alertView.IsChecked)
                                {
                                    DeviceInfoManager.Instance.MeishiSizeAlertChecked = true;
                                }
                                useAlertFlg = false;
                                await DependencyService.Get<IModalViewService>().Done();
                                SizePicker.IsEnabled = true;
                                SizePicker.Focus();
                                await Task.Delay(500);
                                useAlertFlg = true;
                            };
                        }
                    }
                };
            }
            else
            {
                // If the alert was already ticked, the picker opens at once. Otherwise it opens
                // only after OK closes the alert.
                SizePickerBtn.Clicked += async (sender, e) =>
                {
                    if (!DeviceInfoManager.Instance.MeishiSizeAlertChecked)
                    {
                        MeishiSizeCheckAlertView alertView = new MeishiSizeCheckAlertView();
                        await DependencyService.Get<IModalViewService>().Show(alertView);
                        alertView.ButtonOK.Clicked += async (_sender, _arg) =>
                        {
                            if (alertView.IsChecked)
                            {
                                DeviceInfoManager.Instance.MeishiSizeAlertChecked = true;
                            }
                            useAlertFlg = false;
                            await DependencyService.Get<IModalViewService>().Done();
                            SizePicker.IsEnabled = true;
                            SizePicker.ShowPicker?.Invoke();
                        };
                    }
                    else
                    {
                        SizePicker.ShowPicker?.Invoke();
                    }
                };
            }
        }
    }
}
