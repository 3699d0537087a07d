using System;
using System.IO;
using MinnanoMeishi;

[assembly: Xamarin.Forms.Dependency(typeof(DataPathService))]
namespace MinnanoMeishi
{
    /// <summary>
    /// Content folders under the app's personal folder, beside the SQLite database, one folder a
    /// key, named after it.
    /// </summary>
    public class DataPathService : IDataPathService
    {
        public string GetFullPath(AppDataFolders key)
        {
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            return Path.Combine(folder, "Contents", key.ToString());
        }
    }
}
