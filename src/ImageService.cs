/*
 * Image helpers built on SkiaSharp and file reads. Any ImageSource can be turned into an SKBitmap
 * by its kind. A large image file can be scaled down to a pixel budget and re-encoded as PNG. Some
 * methods return a file's raw bytes through FileManager, which gives null instead of throwing on a
 * failed read.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using MinnanoMeishi;
using SkiaSharp;
using Xamarin.Forms;

[assembly: Dependency(typeof(ImageService))]
namespace MinnanoMeishi
{
    /// <summary>
    /// Image conversions on SkiaSharp.
    /// </summary>
    public class ImageService : IImageService
    {
        /// <summary>
        /// Decodes the source according to its kind: a file path, bytes downloaded from the URI, or
        /// the source's stream. A null source, or any other kind, returns null. Undecodable data
        /// also gives null from SKBitmap.Decode.
        /// </summary>
        public async Task<SKBitmap> ImageSourceToSKBitmap(ImageSource imageSource)
        {
            switch (imageSource)
            {
                case FileImageSource file:
                    return SKBitmap.Decode(file.File);
                case UriImageSource uri:
                    // A new HttpClient is created and disposed for each call.
                    using (HttpClient client = new HttpClient())
                    {
                        return SKBitmap.Decode(await client.GetByteArrayAsync(uri.Uri));
                    }
                case StreamImageSource stream:
                    using (Stream s = await stream.Stream(System.Threading.CancellationToken.None))
                    {
                        return SKBitmap.Decode(s);
                    }
            }
            return null;
        }

        /// <summary>
        /// The album path is a file path here, so its bytes are read directly.
        /// </summary>
        public byte[] AndroidAlbumPathToBytes(string path)
        {
            return FileManager.ReadBytes(path);
        }

        /// <summary>
        /// Scales the image down so that it has at most limitSize pixels.
        /// </summary>
        public ImageSource DownSizeImage(string file, double limitSize = 1048576)
        {
            // Decoding only gives the dimensions here; an unreadable or undecodable file returns
            // null.
            using (SKBitmap bitmap = SKBitmap.Decode(file))
            {
                if (bitmap == null)
                {
                    return null;
                }
                // The product is taken in double so that large dimensions cannot overflow int.
                double pixels = (double)bitmap.Width * bitmap.Height;
                if (pixels <= limitSize)
                {
                    // Within the budget, the file itself is returned, with no re-encoding.
                    return ImageSource.FromFile(file);
                }
                // Example: a 2000x2000 image has 4,000,000 pixels. The scale is
                // sqrt(1048576/4000000) = 0.512, which gives 1024x1024, exactly 1,048,576 pixels.
                double scale = Math.Sqrt(limitSize / pixels);
                // Truncating to int keeps the result at or under the limit. Math.Max(1, …) stops a
                // very thin image from collapsing to zero width or height.
                SKImageInfo info = new SKImageInfo(Math.Max(1, (int)(bitmap.Width * scale)), Math.Max(1, (int)(bitmap.Height * scale)));
                using (SKBitmap resized = bitmap.Resize(info, SKFilterQuality.Medium))
                using (SKImage image = SKImage.FromBitmap(resized))
                {
                    // The PNG bytes sit in an array, so each read of the returned source opens a
                    // fresh MemoryStream after the bitmap and image are disposed.
                    byte[] data = image.Encode(SKEncodedImageFormat.Png, 100).ToArray();
                    return ImageSource.FromStream(() => new MemoryStream(data));
                }
            }
        }

        public byte[] ImageToByte(string filePath)
        {
            return FileManager.ReadBytes(filePath);
        }
    }
}
