// Stands in for Plugin.Media's Android implementation (MediaImplementation with the system's
// photo picker, the Documents/Gallery screen): CrossMedia.Current is set to this picker, whose
// PickPhotoAsync opens a "photo picker" on the screen that waits, like an alert, until the user
// types `photo <file path>` (that file is picked) or `photo cancel`.
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace StandIn.Host
{
    /// <summary>An open photo picker, kept with the phone's dialogs.</summary>
    public sealed class PhotoPickRequest
    {
        private readonly TaskCompletionSource<MediaFile> _result = new TaskCompletionSource<MediaFile>();

        public Task<MediaFile> Task => _result.Task;

        /// <summary>The picked file's path, or null when the user cancelled.</summary>
        internal void SetResult(string path)
            => _result.TrySetResult(path == null ? null : new MediaFile(path, path));
    }

    internal sealed class PhotoPicker : IMedia
    {
        private readonly Dialogs _dialogs;

        public PhotoPicker(Dialogs dialogs)
        {
            _dialogs = dialogs;
        }

        public bool IsPickPhotoSupported => true;

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
        {
            var request = new PhotoPickRequest();
            _dialogs.Add(request);
            return request.Task;
        }

        /// <summary>The path the user typed, as the picker hands it over: a full path to an
        /// existing file. Returns an error message, or null.</summary>
        public static string Check(string typed, out string path)
        {
            path = null;
            typed = (typed ?? "").Trim();
            if (typed.Length >= 2 && typed[0] == '"' && typed[typed.Length - 1] == '"') typed = typed.Substring(1, typed.Length - 2);
            if (typed.Length == 0) return "photo needs a file path (or cancel)";
            if (typed.StartsWith("~/")) typed = Path.Combine(System.Environment.GetEnvironmentVariable("HOME") ?? "", typed.Substring(2));
            var full = Path.GetFullPath(typed);
            if (!File.Exists(full)) return "no file " + full;
            path = full;
            return null;
        }
    }
}
