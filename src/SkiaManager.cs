/*
 * Reads image files, decodes them with SkiaSharp, then crops, masks or resamples them and writes
 * the result back to disk as PNG for business card backgrounds and image materials. Most methods
 * get their pixels from GetRotatedBitmap, which uses GetOrigin to read the EXIF orientation and
 * returns an upright copy, so later coordinate math works in the displayed frame. Background
 * images go through CreateBgImage, then BaseCreateBgImage, which cuts a card-shaped region and
 * then calls BgImgResize400dpi to resample the saved file in place. CreateImageMaterial draws an
 * SVG cut path into a transparent bitmap and composites the placed image over it with SrcIn, so
 * only pixels inside the path remain. All members are static; apart from files on disk, the only
 * outside state read is StaticMeishiView.Anchor0Flg, and only in BaseCreateBgImage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;
using Xamarin.Forms;
using System.IO;

namespace MinnanoMeishi
{
	/// <summary>
    /// SkiaSharp補助クラス
	/// </summary>
	public class SkiaManager
	{
		/// <summary>
		/// 短い辺をbaseRectangleに合わせて長い辺は切る（枠Rectangleと画像SKRectangleの矩形を返却）
		// それでベースとなる枠に合わせて切られた四角のサイズが取れるわけ
		/// </summary>
		/// <returns>The aspect fill rectangle sk.</returns>
		/// <param name="baseRectangle">Base rectangle.</param>
		/// <param name="itemRectangle">Item rectangle.</param>
		public static SKRect GetAspectFillSKRectangle(Rectangle baseRectangle, Rectangle itemRectangle)
		{
			// The result is converted from left, top, width and height to SKRect edges; for
			// example left -50, top 0, width 300, height 200 becomes SKRect(-50, 0, 250, 200), and
			// negative origins pass through unchanged.
			var rect = ExMath.GetAspectFillRectangle(baseRectangle, itemRectangle);
			return new SKRect((float)rect.Left, (float)rect.Top, (float)(rect.Width + rect.Left), (float)(rect.Height + rect.Top));
		}

        /// <summary>
        /// イメージカードの背景画像を作成
        /// </summary>
        /// <param name="cutLineScale">Cut line scale.</param>
        /// <param name="cropedImagePath">Croped image path.</param>
        public static bool CreateCroppedDesignImage(string imageUrl, float cutLineScale, string cropedImagePath)
        {
            // A null read gives false; bytes that are not a decodable image are caught separately
            // by the null check after Decode.
            var fileImageData = FileManager.ReadBytes(imageUrl);

            if (fileImageData == null)
            {
                return false;
            }

            // 画像をトリミング
            using (var uncutedSourceBitmap = SKBitmap.Decode(fileImageData))
            {
                if (uncutedSourceBitmap == null)
                {
                    return false;
                }

                // cutLineScale is the fraction of each side kept, centred on the image; for
                // example 1000x600 with 0.9 gives a 900x540 crop starting at (50, 30).
                float cropWidth = uncutedSourceBitmap.Width * cutLineScale;
                float cropHeight = uncutedSourceBitmap.Height * cutLineScale;
                float cropX = (uncutedSourceBitmap.Width - cropWidth) / 2;
                float cropY = (uncutedSourceBitmap.Height - cropHeight) / 2;

                var cropRect = SKRect.Create(cropX, cropY, cropWidth, cropHeight);
                // destRect starts at the origin, so the cropped region fills the new bitmap
                // exactly; cropRect and srcRect describe the same region, one by size and one by
                // edges.
                var destRect = new SKRect(0, 0, cropRect.Width, cropRect.Height);
                var srcRect = new SKRect(cropX, cropY, cropX + cropWidth, cropY + cropHeight);

                // The float crop size is truncated to whole pixels; the surface built from
                // bitmap.Info holds its own pixels, and the output is taken from the surface
                // snapshot.
                using (var bitmap = new SKBitmap((int)cropRect.Width, (int)cropRect.Height, false))
                {

                    using (var surface = SKSurface.Create(bitmap.Info))
                    {
                        using (var canvas = surface.Canvas)
                        {
                            canvas.DrawBitmap(uncutedSourceBitmap, srcRect, destRect);

                            using (var snapshot = surface.Snapshot())
                            using (var data = snapshot.Encode(SKEncodedImageFormat.Png, 100))
                            {
                                var newImageData = data.ToArray();

                                // The source is decoded directly rather than through
                                // GetRotatedBitmap, so the crop is taken in the stored pixel
                                // orientation, and the method returns whatever SaveFile reports.
                                return FileManager.SaveFile(cropedImagePath, newImageData);
                            }
                        }
                    }
                }
            }
        }
   
		#region On front.page

		/// <summary>
		/// 名刺背景画像クラス
		/// </summary>
		/// <returns><c>true</c>, if background image was saved, <c>false</c> otherwise.</returns>
		/// <param name="backTemplateData">Back template data.</param>

		public static bool CreateBgImage(BackTemplate backTemplateData, double screenMeishiWidth, double screenMeishiHeight)
		{
            // Both overloads pass the same template fields; they differ only in the template type
            // and in the output path, which is the back path here.
            return BaseCreateBgImage(backTemplateData.CardDirection,
                                           backTemplateData.BackgroundOriginalPictureX,
                                           backTemplateData.BackgroundOriginalPictureY,
                                           backTemplateData.BackgroundOriginalPictureScale,
                                           backTemplateData.BackgroundOriginalPicture,
                                           Constants.BackBgImgPath,
                                           screenMeishiWidth,
                                           screenMeishiHeight);
		}

		/// <summary>
		/// Front-side variant: the same fields are forwarded, and the output goes to the front
		/// background path.
		/// </summary>
		public static bool CreateBgImage(FrontTemplate frontTemplateData, double screenMeishiWidth, double screenMeishiHeight)
		{
            return BaseCreateBgImage(frontTemplateData.CardDirection,
                                           frontTemplateData.BackgroundOriginalPictureX,
                                           frontTemplateData.BackgroundOriginalPictureY,
                                           frontTemplateData.BackgroundOriginalPictureScale,
                                           frontTemplateData.BackgroundOriginalPicture,
                                           Constants.FrontBgImgPath,
                                           screenMeishiWidth,
                                           screenMeishiHeight);
		}

        /// <summary>
        /// イメージカードの画像素材クラスを作成
        /// </summary>
        /// <returns><c>true</c>, if image material was created, <c>false</c> otherwise.</returns>
        /// <param name="imageX">Image x.</param>
        /// <param name="imageY">Image y.</param>
        /// <param name="imageWidth">Image width.</param>
        /// <param name="imageHeight">Image height.</param>
        /// <param name="imageUrl">Image url.</param>
        /// <param name="imageScale">Image scale.</param>
        /// <param name="imageRotation">Image rotation.</param>
        /// <param name="saveImagePath">Save image path.</param>
        /// <param name="displayScale">Display scale.</param>
        /// <param name="cuttingPath">Cutting path.</param>
        public static bool CreateImageMaterial(double imageX, double imageY, double imageWidth, double imageHeight,
                                               string imageUrl, double imageScale, double imageRotation,
                                               string saveImagePath, string saveOrgImagePath, double displayScale,
                                               string cuttingPath
			                                  )
		{
            // イメージ名刺のサイズで矩形を作る
            const int meishiWidth = 1024;
            // Both the cut path and the image are fitted into this 1024x1024 square, so the longer
            // side of the result is at most 1024.
            const int meishiHeight = 1024;

            // 名刺の切り取り範囲bitmapを作成
            var path = SKPath.ParseSvgPathData(cuttingPath);

            // holeのついた枠のサイズを計算
            var frameRec = ExMath.GetAspectFitRectangle(new Rectangle(0, 0, meishiWidth, meishiHeight), new Rectangle(path.Bounds.Left, path.Bounds.Top, path.Bounds.Width, path.Bounds.Height));
            // The truncated frame size becomes the output bitmap; for example, if the fit turns
            // 91x55 path bounds into 1024x618.9, the bitmap is 1024x618.
            var holeBitmapWidth = (int)frameRec.Width;
            var holeBitmapHeight = (int)frameRec.Height;

            // 画像読み込み
            var fileImageData = FileManager.ReadBytes(imageUrl);
            // This early check returns false before any Skia objects are allocated; the pixels
            // themselves are decoded later through GetRotatedBitmap.
            if (fileImageData == null)
            {
                return false;
            }

            // Unpremultiplied alpha plus the transparent clear below leave alpha 0 outside the
            // path, which the SrcIn composite later uses as the mask.
            using (var bitmap = new SKBitmap(holeBitmapWidth, holeBitmapHeight, SKImageInfo.PlatformColorType, SKAlphaType.Unpremul))
            {
                using (SKSurface surface = SKSurface.Create(bitmap.Info))
                {
                    using (SKCanvas canvas = surface.Canvas)
                    {
                        using (var paint = new SKPaint())
                        {
                            canvas.Clear(SKColors.Transparent);

                            // paintがargb(0,0,0,0)だとマスク切れ
                            // 枠をセンタリングして描く
                            var pathBounds = path.TightBounds;
                            // The scale comes from path.Bounds, but the centring uses TightBounds;
                            // the offsets move the scaled tight bounds so that equal margins
                            // remain on both sides of the hole bitmap.
                            var pathScale = (float)ExMath.GetAspectFitRatio(meishiWidth, meishiHeight, path.Bounds.Width, path.Bounds.Height);
                            var pathOffsetX = (holeBitmapWidth - pathBounds.Width * pathScale) / 2 - pathBounds.Left * pathScale;
                            var pathOffsetY = (holeBitmapHeight - pathBounds.Height * pathScale) / 2 - pathBounds.Top * pathScale;

                            var matrix = SKMatrix.MakeIdentity();
                            // With scale then translate, a point p maps to p*pathScale + offset,
                            // so the tight bounds' left edge lands at (holeBitmapWidth -
                            // width*pathScale) / 2.
                            matrix.SetScaleTranslate(pathScale, pathScale, pathOffsetX, pathOffsetY);
                            path.Transform(matrix);

                            // Only the alpha of this fill matters for the mask; SrcIn replaces the
                            // gray wherever sourceBitmap is drawn, so the gray shows only where
                            // the image bitmap does not cover the path.
                            paint.Color = SKColors.LightGray;
                            canvas.DrawPath(path, paint);

                            // カードpathに対して画像をエイスペクト比を保って狭い方をカードpathをフィットさせビットマップ作る
                            // あとでpathと重ねて描くので上から被る部分は消えて無なる（切られる）
                            var fillRatio = ExMath.GetAspectFillRatio(meishiWidth, meishiHeight, imageWidth, imageHeight);
                            // The image size is scaled so that it covers the square; for example,
                            // if the ratio for an 800x600 image is the larger of 1024/800 and
                            // 1024/600, about 1.707, the bitmap is about 1365x1024.
                            var aspectWidth = imageWidth * fillRatio;
                            var aspectHeight = imageHeight * fillRatio;

                            // sourceBitmap is later centred on the hole bitmap, so any overflow
                            // beyond the path is trimmed equally on opposite sides.
                            using (var sourceBitmap = new SKBitmap((int)aspectWidth, (int)aspectHeight))
                            {
                                using (var imageCanvas = new SKCanvas(sourceBitmap))
                                {
                                    using (var imagePaint = new SKPaint())
                                    {
                                        imageCanvas.Clear(SKColors.Transparent);

                                        // Converts on-screen offsets to this bitmap's pixels:
                                        // displayScale relates the screen to the image size,
                                        // fillRatio relates the image size to the bitmap.
                                        var magnification = displayScale / fillRatio;

                                        // 画 像の位置をだして移動
                                        imageCanvas.Translate((float)(imageX / magnification), (float)(imageY / magnification));
                                        // 拡縮
                                        imageCanvas.Scale((float)imageScale, (float)imageScale, (float)(sourceBitmap.Width / 2), (float)(sourceBitmap.Height / 2));
                                        // 回転
                                        imageCanvas.RotateDegrees((float)imageRotation, (float)(sourceBitmap.Width / 2), (float)(sourceBitmap.Height / 2));
                                        // ビットマップを描画
                                        var list = new List<string>();
                                        // Only one path is passed, so the Android album fallback
                                        // in GetRotatedBitmap, which needs a second entry, is not
                                        // taken here.
                                        list.Add(imageUrl);
                                        // The file is decoded again here with its EXIF orientation
                                        // applied, so the user's offset, scale and rotation act on
                                        // the upright image.
                                        using (var rotatedBitmap = GetRotatedBitmap(list))
                                        {
                                            imagePaint.FilterQuality = SKFilterQuality.High;

                                            // The draw goes through the matrix built above; each
                                            // later call applies first to the drawn points, so the
                                            // image is rotated, then scaled about the centre, then
                                            // moved by the offset.
                                            var fillRect = GetAspectFillSKRectangle(new Rectangle(0, 0, aspectWidth, aspectHeight), new Rectangle(0, 0, rotatedBitmap.Width, rotatedBitmap.Height));
                                            imageCanvas.DrawBitmap(rotatedBitmap, fillRect, imagePaint);
                                        }

                                        // 画像を合成
                                        using (var imageMergePaint = new SKPaint())
                                        {
                                            // SrcIn keeps the source colour only where the
                                            // destination already has alpha, i.e. inside the drawn
                                            // path, and scales it by that alpha.
                                            imageMergePaint.BlendMode = SKBlendMode.SrcIn;

                                            // The centring uses integer division; for example, a
                                            // 1365x1024 source on a 1024x618 hole bitmap gives
                                            // -341/2 = -170 and -406/2 = -203, so the overflow
                                            // hangs off each edge.
                                            canvas.DrawBitmap(sourceBitmap, (float)((holeBitmapWidth - sourceBitmap.Width) / 2), (float)((holeBitmapHeight - sourceBitmap.Height) / 2), imageMergePaint);

                                            // かならずpngにすること　切り抜きのマスクが効かなくなる
                                            using (var snapshot = surface.Snapshot())
                                            using (var data = snapshot.Encode(SKEncodedImageFormat.Png, 100))
                                            {
                                                var newImageData = data.ToArray();

                                                // The copy of the original runs only after a
                                                // successful save, so false means either the masked
                                                // PNG or the copy failed.
                                                var result = FileManager.SaveFile(saveImagePath, newImageData);

                                                if (result)
                                                {
                                                    // saveOrgImagePath receives the unmodified source
                                                    // file, not the rotated or masked pixels.
                                                    result = FileManager.FileCopy(imageUrl, saveOrgImagePath);
                                                }

                                                return result;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
		}
		#endregion
        /// <summary>
        /// 名刺背景画像クラスを作成する
        /// </summary>
        /// <returns><c>true</c>, if background image was saved, <c>false</c> otherwise.</returns>
        static bool BaseCreateBgImage(int orientation, double x,double y,double scale,string imageUrl, string cropedImagePath,double screenMeishiWidth, double screenMeishiHeight)
        {
            var fileImageData = FileManager.ReadBytes(imageUrl);

            // A null read returns false before the paint or any bitmap is created; decoding itself
            // happens in GetRotatedBitmap.
            if (fileImageData == null)
            {
                return false;
            }

            using (var paint = new SKPaint())
            {
                var list = new List<string>
                {
                    imageUrl
                };
                // sourceBitmap is upright, so the width and height compared below are those of the
                // displayed image.
                using (var sourceBitmap = GetRotatedBitmap(list))
                {
                    // サイズ指定してbitmapをつくって縮小率をかける
                    paint.FilterQuality = SKFilterQuality.High;

                    // 常に長辺を使って短辺比を計算
                    var longSideRate = MeishiSizeManager.MeishiShortSideBleedBaseSize/ MeishiSizeManager.MeishiLongSideBleedBaseSize;

                    // longSideRate is the card's short side divided by its long side; each branch
                    // below keeps the image side that is proportionally shorter than the card and
                    // cuts the other to the card's shape.
                    double targetScreenWidth;
                    double targetScreenHeight;
                    double screenScale;

                        // 横原版
                        if (orientation == (int)AppConst.DirectionCard.Horizontal)
                        {
                            // For a horizontal card, an image whose h/w exceeds the card ratio
                            // keeps its full width; for example, with ratio 0.6, a 4000x3000 image
                            // gives a 4000x2400 target, while 4000x2000 gives about 3333x2000.
                            var targetRate = (double)sourceBitmap.Height / (double)sourceBitmap.Width;

                            if (longSideRate < targetRate)
                            {
                                targetScreenWidth = sourceBitmap.Width;
                                targetScreenHeight = sourceBitmap.Width * longSideRate;
                                // screenScale converts the on-screen offsets x and y into source
                                // pixels, using whichever side fills the card on screen.
                                screenScale = sourceBitmap.Width / screenMeishiWidth;
                            }
                            else
                            {
                                targetScreenWidth = sourceBitmap.Height / longSideRate;   // こっち
                                targetScreenHeight = sourceBitmap.Height;
                                screenScale = sourceBitmap.Height / screenMeishiHeight;
                            }
                        }
                        else
                        {
                            // 縦原版
                            var targetRate = (double)sourceBitmap.Width / (double)sourceBitmap.Height;

                            // For a vertical card the roles swap; for example, with ratio 0.6, a
                            // 3000x4000 image (w/h 0.75) keeps its full height and gives a
                            // 2400x4000 target.
                            if (longSideRate < targetRate)
                            {
                                targetScreenWidth = sourceBitmap.Height * longSideRate;
                                targetScreenHeight = sourceBitmap.Height;
                                screenScale = sourceBitmap.Height / screenMeishiHeight;
                            }
                            else
                            {
                                targetScreenWidth = sourceBitmap.Width;
                                targetScreenHeight = sourceBitmap.Width / longSideRate;
                                screenScale = sourceBitmap.Width / screenMeishiWidth; // こっち
                            }
                        }
                    

                    //画像の入っているrect　座標は0,0でいい
                    var fillRect2 = GetAspectFillSKRectangle(new Rectangle(0, 0, targetScreenWidth, targetScreenHeight), new Rectangle(0, 0, sourceBitmap.Width, sourceBitmap.Height));
                    // The target already has the card's shape taken from the image, so the fill
                    // rect is the full image placed around the target; if ExMath centres it, a
                    // 4000x3000 image on a 4000x2400 target gives (0, -300, 4000, 2700).
                    var fillWidth2 = targetScreenWidth;
                    var fillHeight2 = targetScreenHeight;

                    // srcは切り出し範囲 
                    var x2 = -fillRect2.Left - x * screenScale;
                    // Negating left and top while keeping right and bottom turns the fill rect
                    // into a source window the size of the target; in the example above it becomes
                    // (-x*s, 300 - y*s, 4000 - x*s, 2700 - y*s), a 4000x2400 card-shaped window
                    // shifted by the offset.
                    var y2 = -fillRect2.Top - y * screenScale;
                    var right2 = fillRect2.Right - (x * screenScale);
                    var buttom2 = fillRect2.Bottom - (y * screenScale);

                    SKRect srcRect2;
                    // When the flag is set, the zoom is applied by dividing the source window, so
                    // it scales about the source origin; otherwise the window stays unscaled and
                    // the canvas is scaled instead.
                    if (StaticMeishiView.Anchor0Flg)
                    {
                        // 意図した画像のオフセットを作る
                        srcRect2 = new SKRect((float)x2 / (float)scale, (float)y2 / (float)scale, (float)right2 / (float)scale, (float)buttom2 / (float)scale);
                    }
                    else
                    {
                        // In this branch the window stays unscaled, and the zoom comes from the
                        // canvas scale applied before drawing.
                        srcRect2 = new SKRect((float)x2, (float)y2, (float)right2, (float)buttom2);
                    }

                    // dstは描く大きさ
                    var destRect2 = new SKRect(0, 0, (float)fillWidth2, (float)fillHeight2);

                    // srcRectの範囲をdistRectに描く
                    using (var bitmap = new SKBitmap((int)fillWidth2, (int)targetScreenHeight, false))
                    {

                        using (var surface = SKSurface.Create(bitmap.Info))
                        {
                            using (var canvas = surface.Canvas)
                            {
                                // 画像の拡大縮小は常に維持される（切って使う）
                                if (!StaticMeishiView.Anchor0Flg)
                                {
                                    // The pivot is the bitmap centre shifted by the offset in
                                    // source pixels, so zooming keeps the offset point of the
                                    // image in place.
                                    canvas.Scale((float)scale, (float)scale, (float)(bitmap.Width / 2) + (float)(x * screenScale), (float)(bitmap.Height / 2) + (float)(y * screenScale));
                                }
                               
                                canvas.DrawBitmap(sourceBitmap, srcRect2, destRect2, paint);

                                using (var snapshot = surface.Snapshot())
                                using (var data = snapshot.Encode(SKEncodedImageFormat.Png, 100))
                                {
                                    var newImageData = data.ToArray();

                                    var result = FileManager.SaveFile(cropedImagePath, newImageData);

                                    // The resize runs even if the save failed; it rewrites the
                                    // same file, and its outcome does not change the returned
                                    // value.
                                    BgImgResize400dpi(cropedImagePath, orientation);

                                    return result;
                                }
                            }
                        }
                    }
                }
            }
        }
            
        /// <summary>
        /// JPEGのExif情報から、Originを取得
        /// </summary>
        /// <returns>The origin.</returns>
        /// <param name="stream">Stream.</param>
        public static SKEncodedOrigin GetOrigin(Stream stream)
        {
            // Creating the codec reads the image header, which is enough to get EncodedOrigin
            // without decoding the pixels.
            using (var managedStream = new SKManagedStream(stream))
            {
                using (var codec = SKCodec.Create(managedStream))
                {
                    // A file that is not an image has no codec and no origin.
                    return codec?.EncodedOrigin ?? SKEncodedOrigin.Default;
                }
            }
        }

        /// <summary>
        /// 回転情報を取得して画像を回転する
        /// </summary>
        /// <returns>The rotated bitmap.</returns>
        /// <param name="pathList">Path list.</param>
        public static SKBitmap GetRotatedBitmap(List<string> pathList)
        {
            // fileSaved becomes false only when the Android fallback recovers bytes but cannot
            // write them back to the first path.
            bool fileSaved = true;
            var data = FileManager.ReadBytes(pathList[0]);

            // AndroidのみF打ちFujitsu SHL22のAlbumからだと画像が読み込めないので
            if(pathList.Count > 1 && Device.RuntimePlatform == Device.Android){
                // The second entry is an album path, used only on Android when reading the first
                // path gave null or empty bytes; the recovered bytes are written to the first path
                // so later reads by that path find them.
                if(!string.IsNullOrEmpty(pathList[1])){
                    if ((data == null) || (data.Length < 1))
                    {
                        data = DependencyService.Get<IImageService>().AndroidAlbumPathToBytes(pathList[1]);
                        if ((data != null) && (data.Length >= 1))
                        {
                            fileSaved = FileManager.SaveFile(pathList[0], data);
                        }
                    }
                }
            }

            // Empty data with no fallback passes this check; Decode then yields null and the
            // method returns null below.
            if (data == null || !fileSaved)
            {
                return null;
            }

            // GetOrigin reads from this stream, so decoding uses a separate stream over the same
            // bytes, starting from position zero.
            using (var memoryStream = new MemoryStream(data))
            {

                var origin = GetOrigin(memoryStream);

                // Decoding from a stream gives null, not an exception, for a file that is no image.
                using (var bitmap = SKBitmap.Decode(new MemoryStream(data)))
                {
                    if (bitmap == null)
                    {
                        return null;
                    }

                    // Only 180, 90 and 270 degree origins are rotated; mirrored and other origins
                    // reach the default case unchanged.
                    switch (origin)
                    {
                        // The bitmap is rotated in place over itself; it draws from a copy so that
                        // the source and the destination are not the same pixels.
                        case SKEncodedOrigin.BottomRight:
                            using (var canvas = new SKCanvas(bitmap))
                            {
                                canvas.RotateDegrees(180, bitmap.Width / 2, bitmap.Height / 2);
                                using (var source = bitmap.Copy())
                                {
                                    canvas.DrawBitmap(source, 0, 0);
                                }

                                // A copy is returned because the using block disposes the bitmap;
                                // if Copy returns null, the bitmap is rebuilt through an SKImage.
                                return bitmap.Copy() ?? SKBitmap.FromImage(SKImage.FromBitmap(bitmap));
                            }

                        // Width and height swap; translate then rotate by 90 maps (x, y) to (W -
                        // y, x), so for 4000x3000 in, the source's top-left corner lands at (3000,
                        // 0), the top-right of the 3000x4000 result.
                        case SKEncodedOrigin.RightTop:
                            using (var rotatedBitmap = new SKBitmap(bitmap.Height, bitmap.Width))
                            {
                                using (var canvas = new SKCanvas(rotatedBitmap))
                                {
                                    canvas.Translate(rotatedBitmap.Width, 0);
                                    canvas.RotateDegrees(90);
                                    canvas.DrawBitmap(bitmap, 0, 0);

                                    return rotatedBitmap.Copy() ?? SKBitmap.FromImage(SKImage.FromBitmap(rotatedBitmap));
                                }
                            }

                        // Translate then rotate by 270 maps (x, y) to (y, H - x), so the source's
                        // top-left corner lands at the bottom-left of the result.
                        case SKEncodedOrigin.LeftBottom:
                            using (var rotatedBitmap = new SKBitmap(bitmap.Height, bitmap.Width))
                            {
                                using (var canvas = new SKCanvas(rotatedBitmap))
                                {
                                    canvas.Translate(0, rotatedBitmap.Height);
                                    canvas.RotateDegrees(270);
                                    canvas.DrawBitmap(bitmap, 0, 0);

                                    return rotatedBitmap.Copy() ?? SKBitmap.FromImage(SKImage.FromBitmap(rotatedBitmap));
                                }
                            }

                        default:
                            // TopLeft and any origin not listed above are returned as a plain
                            // copy, with no rotation.
                            return bitmap.Copy() ?? SKBitmap.FromImage(SKImage.FromBitmap(bitmap));
                    }
                }
            }
        }

        /// <summary>
        /// Rewrites the file at path at the fixed trim size when its effective resolution is 600
        /// dpi or more, and leaves it untouched otherwise; the orientation decides which trim side
        /// is the width.
        /// </summary>
        public static void BgImgResize400dpi(string path, int orientation)
        {
            SKBitmap newBitmap;

            if (orientation == (int)AppConst.DirectionCard.Horizontal)
            {
                // The target bitmap is allocated before the checks; the using statement below
                // disposes it on every return path.
                newBitmap = new SKBitmap((int)MeishiSizeManager.BgImgTrimSizeLongSide, (int)MeishiSizeManager.BgImgTrimSizeShortSide, false);
            }
            else
            {
                newBitmap = new SKBitmap((int)MeishiSizeManager.BgImgTrimSizeShortSide, (int)MeishiSizeManager.BgImgTrimSizeLongSide, false);
            }

            var list = new List<string>();
            list.Add(path);
            // GetRotatedBitmap returns null when the file cannot be read, and the file is then
            // left as saved.
            using (newBitmap)
            using (var sourceBitmap = GetRotatedBitmap(list))
            {
                // nullの可能性があるがパス
                if (sourceBitmap == null)
                {
                    return;
                }
                using (var surface = SKSurface.Create(newBitmap.Info))
                {
                    using (var canvas = surface.Canvas)
                    {
                        double resoDpi;
                        if (orientation == (int)AppConst.DirectionCard.Horizontal)
                        {
                            // Effective dpi from pixel width across the long bleed edge in
                            // centimetres (size divided by 10), assuming cmPerInch converts
                            // centimetres to inches. Only images at 600 dpi or more are resampled;
                            // smaller ones keep the file as saved.
                            resoDpi = (double)sourceBitmap.Width * MeishiSizeManager.cmPerInch / (MeishiSizeManager.MeishiLongSideBleedBaseSize / 10d);
                        }
                        else
                        {
                            // A vertical card divides by the short bleed side instead; for
                            // example, 2400 pixels over a 100 (mm) side gives 2400*2.54/10 = 609.6
                            // when cmPerInch is 2.54, so that image is resampled.
                            resoDpi = (double)sourceBitmap.Width * MeishiSizeManager.cmPerInch / (MeishiSizeManager.MeishiShortSideBleedBaseSize / 10d);
                        }

                        if (resoDpi < 600)
                        {
                            return;
                        }

                        SKRect destRect2;
                        if (orientation == (int)AppConst.DirectionCard.Horizontal)
                        {
                            destRect2 = new SKRect(0,0, MeishiSizeManager.BgImgTrimSizeLongSide, MeishiSizeManager.BgImgTrimSizeShortSide);
                        }
                        else
                        {
                            destRect2 = new SKRect(0,0, MeishiSizeManager.BgImgTrimSizeShortSide, MeishiSizeManager.BgImgTrimSizeLongSide);
                        }
                        
                        // The whole source is scaled to the trim rectangle separately in each
                        // axis, so the aspect is kept only as far as the source already has the
                        // trim shape.
                        canvas.DrawBitmap(sourceBitmap, new SKRect(0, 0, sourceBitmap.Width, sourceBitmap.Height), destRect2, new SKPaint());

                        using (var snapshot = surface.Snapshot())
                        using (var data = snapshot.Encode(SKEncodedImageFormat.Png, 100))
                        {
                            var newImageData = data.ToArray();

                            // The PNG overwrites the file that was just read, and the return value
                            // of SaveFile is not checked.
                            FileManager.SaveFile(path, newImageData);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Given the paper size in millimetres, an image at 600 dpi or more on its denser axis is
        /// scaled down so that its shorter paper side is 400 dpi, and the file is rewritten as PNG;
        /// lower-resolution images are left as they are.
        /// </summary>
        public static void CheckImgObjDpi(string path, double mmWidth, double mmHeight)
        {
            // Millimetres become centimetres, the unit used with cmPerInch below.
            var paperWidth = mmWidth/10;
            var paperHeight = mmHeight/10;
            var list = new List<string>();
            list.Add(path);
            using (var sourceBitmap = GetRotatedBitmap(list))
            {
                // Resolution is measured per axis, and Math.Max below means one axis reaching 600
                // is enough; for example, 3000 pixels over 5.5 cm with cmPerInch 2.54 gives about
                // 1385 dpi.
                double targetX = sourceBitmap.Width * MeishiSizeManager.cmPerInch / paperWidth;
                double targetY = sourceBitmap.Height * MeishiSizeManager.cmPerInch / paperHeight;

                if (Math.Max(targetX, targetY) < 600)
                {
                    return;
                }

                // 指定サイズでresize大きすぎるとバグる
                double newOrgWidth = 0;
                double newOrgHeight = 0;

                // The shorter paper side is set to 400 dpi and the other side follows the image's
                // own aspect ratio, so the result is not stretched to the paper shape. For example
                // a 5.5 cm side with cmPerInch 2.54 gives round(5.5*400/2.54) = 866 pixels.
                if (paperWidth < paperHeight)
                {
                    newOrgWidth = Math.Round((paperWidth * 400) / MeishiSizeManager.cmPerInch);
                    var targetAspectRate = (double)sourceBitmap.Height / (double)sourceBitmap.Width;

                    // This side is not rounded and is truncated by the int cast below; for
                    // example, 866 wide with a 3000x4000 image gives 1154.67, which becomes 1154
                    // pixels.
                    newOrgHeight = newOrgWidth * targetAspectRate;
                }
                else
                {
                    // 外側
                    newOrgHeight = Math.Round((paperHeight * 400) / MeishiSizeManager.cmPerInch);

                    // Equal paper sides also take this branch, with the height set to 400 dpi and
                    // the width derived from it.
                    var targetAspectRate = (double)sourceBitmap.Width / (double)sourceBitmap.Height;

                    newOrgWidth = newOrgHeight * targetAspectRate;
                }



                // nullの可能性があるがパス
                using (var bitmap = new SKBitmap((int)newOrgWidth, (int)newOrgHeight, false))
                {
                    using (var surface = SKSurface.Create(bitmap.Info))
                    {

                        using (var canvas = surface.Canvas)
                        {
                            // The whole source is drawn into a rectangle with its own aspect
                            // ratio, so the image is resized without cropping or stretching.
                            var destRect2 = new SKRect(0, 0, (float)newOrgWidth, (float)newOrgHeight);
                            canvas.DrawBitmap(sourceBitmap, new SKRect(0, 0, sourceBitmap.Width, sourceBitmap.Height), destRect2, new SKPaint());

                                using (var snapshot = surface.Snapshot())
                                using (var data = snapshot.Encode(SKEncodedImageFormat.Png, 100))
                                {
                                var newImageData = data.ToArray();

                                // The PNG bytes replace the file at path, whatever format it had
                                // before, and the save result is not checked.
                                FileManager.SaveFile(path, newImageData);


                                }
                            }
                        }
                    }
                }
            }
        }
    }
