using System;
using MinnanoMeishi;
using Xamarin.Forms;

[assembly: Dependency(typeof(WebService))]
namespace MinnanoMeishi
{
    /// <summary>
    /// Opens pages outside the app through the platform's URI handler.
    /// </summary>
    public class WebService : IWebService
    {
        public void GoStorePage(string storeUrl)
        {
            Open(new Uri(storeUrl));
        }

        public void Open(Uri uri)
        {
            Device.OpenUri(uri);
        }

        public bool CheckNetwork()
        {
            return System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();
        }
    }
}
