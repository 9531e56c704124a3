/*
 * Loads images from a file path or a stream and writes resized thumbnails beside or apart from
 * their source. The GetBitmap overloads go through GetImage and keep the result only when it is a
 * Bitmap. GenerateThumbImage loads the source with GetImage, works out the source and target
 * rectangles for the chosen ThumbMode, and draws one onto the other. It then saves the result as
 * JPEG under a name that carries the requested size and returns an ImageInfo for it, or null on
 * failure.
 */
using System;
using System.Drawing;
using System.IO;
using System.Drawing.Drawing2D;

namespace RALDALIN.Client.Infrastructure
{
    public class ImageHelper
    {
        /// <summary>
        /// Any exception while checking or loading the file is swallowed and gives null.
        /// Image.FromFile keeps the file locked until the returned image is disposed.
        /// </summary>
        public static Image GetImage(string filePath)
        {
            try
            {
                if (FileHelper.ExistFile(filePath))
                    return Image.FromFile(filePath);
                else
                    return null;
            }
            catch
            {
                return null;
            }
        }
        public static Image GetImage(Stream stream)
        {
            if (stream == null)
                return null;
            try
            {
                // Image.FromStream needs its stream to stay open for the image's lifetime, so the
                // data is copied into a private buffer that stays with the image, and the caller's
                // stream can then be closed. The buffer is rewound so decoding starts at byte
                // zero.
                MemoryStream buffer = new MemoryStream();
                stream.CopyTo(buffer);
                buffer.Position = 0;
                return Image.FromStream(buffer);
            }
            finally
            {
                // The caller's stream is disposed even when decoding throws. Unlike the path
                // overload, decoding errors propagate.
                stream.Dispose();
            }
        }
        /// <summary>
        /// Returns the same instance cast, not a copy. A null image or a non-Bitmap image gives
        /// null.
        /// </summary>
        public static Bitmap GetBitmap(Image image)
        {
            if (image is Bitmap)
                return (Bitmap)image;
            else
                return null;
        }
        public static Bitmap GetBitmap(string filePath)
        {
            if (FileHelper.ExistFile(filePath))
                return GetBitmap(GetImage(filePath));
            else
                return null;
        }
        public static Bitmap GetBitmap(Stream stream)
        {
            if (stream == null)
                return null;
            return GetBitmap(GetImage(stream));
        }
        public static ImageInfo GenerateThumbImage(string srcFilePath, int width, int height, ThumbMode mode)
        {
            // The thumbnail is written into the source file's own directory.
            string parentPath = FileHelper.GetDirectoryFromFilePath(srcFilePath);
            return GenerateThumbImage(srcFilePath, parentPath, width, height, mode);
        }
        public static ImageInfo GenerateThumbImage(string srcFilePath, string thumbDirectoryPath, int width, int height, ThumbMode mode)
        {
            if (ValidationHelper.IsNullOrEmpty(srcFilePath) || ValidationHelper.IsNullOrEmpty(thumbDirectoryPath))
                return null;
            srcFilePath = SysHelper.GetPhysicalPath(srcFilePath);
            Image srcImage = GetImage(srcFilePath);
            if (ValidationHelper.IsNullOrEmpty(srcImage))
                return null;
            int x = 0;
            int y = 0;
            int originalWidth = srcImage.Width;
            int originalHeigth = srcImage.Height;
            int targetWidth = width;
            int targetHeight = height;
            switch (mode)
            {
                case ThumbMode.W:
                    // W keeps the aspect ratio from the given width. For example, an 800x600
                    // source with width 200 gives 600*200/800 = 150 for the height.
                    targetHeight = srcImage.Height * width / srcImage.Width;
                    break;
                case ThumbMode.H:
                    targetWidth = srcImage.Width * height / srcImage.Height;
                    break;
                case ThumbMode.Cut:
                    // Cut crops a centred part of the source that has the target's aspect ratio,
                    // so nothing is stretched. For example, an 800x600 source with a 200x200
                    // target takes the first branch: it crops 600*200/200 = 600 wide at x =
                    // (800-600)/2 = 100.
                    if (srcImage.Width / (double)srcImage.Height > targetWidth / (double)targetHeight)
                    {
                        originalWidth = srcImage.Height * targetWidth / targetHeight;
                        originalHeigth = srcImage.Height;
                        y = 0;
                        x = (srcImage.Width - originalWidth) / 2;
                    }
                    else
                    {
                        originalWidth = srcImage.Width;
                        originalHeigth = srcImage.Width * targetHeight / targetWidth;
                        x = 0;
                        y = (srcImage.Height - originalHeigth) / 2;
                    }
                    break;
                case ThumbMode.HW:
                // HW and any other value stretch the whole source to exactly width by height,
                // which can distort it.
                default:
                    break;
            }
            Image bmpImage = new Bitmap(targetWidth, targetHeight);
            Graphics g = Graphics.FromImage(bmpImage);
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            g.Clear(Color.Transparent);
            g.DrawImage(srcImage, new Rectangle(0, 0, targetWidth, targetHeight), new Rectangle(x, y, originalWidth, originalHeigth), GraphicsUnit.Pixel);
            try
            {
                string fileNameNoExtension = FileHelper.GetFileNameNoExtension(srcFilePath);
                string extension = FileHelper.GetExtension(srcFilePath);
                StringHelper sb = new StringHelper();
                if (thumbDirectoryPath.EndsWith("\\") || thumbDirectoryPath.EndsWith("/"))
                    sb.Append("{0}", thumbDirectoryPath);
                else
                    sb.Append("{0}/", thumbDirectoryPath);
                // The name uses the requested width and height, not the computed target size. For
                // example, directory /upload, photo.png, 200, 150 gives
                // /upload/photo-w200-h150.png.
                sb.Append("{0}-w{1}-h{2}", fileNameNoExtension, width, height);
                sb.Append(".{0}", extension);
                string thumbPhysicalPath = SysHelper.GetPhysicalPath(sb.ToString());
                // The file is always encoded as JPEG, whatever extension its name carries.
                bmpImage.Save(thumbPhysicalPath, System.Drawing.Imaging.ImageFormat.Jpeg);
                long fileSize = FileHelper.GetFileSize(thumbPhysicalPath);
                // The returned FilePath is the unresolved path that was built, not the physical
                // one. Width and Height are the requested values.
                return new ImageInfo()
                {
                    ImageName = fileNameNoExtension,
                    FilePath = StringHelper.RemovePiaoChar(sb.ToString()),
                    Extension = extension,
                    FileSize = fileSize,
                    Width = width,
                    Height = height
                };
            }
            catch (Exception ex)
            {
                ILog logger = LogHelper.GetLogger();
                logger.Caption = "生成缩略图失败";
                logger.Content.AppendNewLine("原因：");
                logger.Content.AppendNewLine(ex.Message);
                logger.WriteTraceLog(LogType.Error);
                return null;
            }
            finally
            {
                // Runs after the return value is built, so the source file lock and the GDI+
                // handles are released on both the success path and the logged-failure path.
                srcImage.Dispose();
                bmpImage.Dispose();
                g.Dispose();
            }
        }
    }
}
