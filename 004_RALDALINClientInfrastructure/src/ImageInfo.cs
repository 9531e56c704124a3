/*
 * Describes one stored image: its name, path, size, pixel dimensions, the server it is served
 * from, and note and sort fields. The path constructors fill the file-derived fields from disk,
 * ImageURL turns the path into a URL, and thumbnails are looked up from a dictionary keyed by
 * size.
 */
using System;
using System.Collections.Generic;

namespace RALDALIN.Client.Infrastructure
{
    [Serializable]
	public class ImageInfo
	{
        public ImageInfo()
		{
		}
        /// <summary>
        /// The image name defaults to the file name without its extension.
        /// </summary>
        public ImageInfo(string filePath)
            : this(filePath, FileHelper.GetFileNameNoExtension(filePath))
        { }
        public ImageInfo(string filePath, string imageName)
        {
            string physicalPath = SysHelper.GetPhysicalPath(filePath);
            // When the physical file is missing, every field keeps its default. The thumbnail
            // dictionary is still non-null because field initialisers run before this body.
            if (!FileHelper.ExistFile(physicalPath))
                return;
            // Stores the path as given, not the resolved physical path, so ImageURL can build a
            // site URL from it.
            this._filePath = StringHelper.RemovePiaoChar(filePath);
            this._imageName = imageName;
            this._extension = FileHelper.GetExtension(physicalPath);
            this._fileSize = FileHelper.GetFileSize(physicalPath);
            this._fileSizeString = FileHelper.GetFileSizeString(this._fileSize);
            try
            {
                if (this._width == 0 || this._height == 0)
                {
                    // Pixel size is read only for these four lower-cased extensions. Any other
                    // extension, "jpeg" included, leaves Width and Height at zero.
                    if (Extension.ToLower() == "gif" || Extension.ToLower() == "jpg" || Extension.ToLower() == "png" || Extension.ToLower() == "bmp")
                    {
                        System.Drawing.Image srcImage = ImageHelper.GetImage(physicalPath);
                        if (!ValidationHelper.IsNullOrEmpty(srcImage))
                        {
                            this._width = srcImage.Width;
                            this._height = srcImage.Height;
                            // Disposing right away releases the lock that Image.FromFile holds on
                            // the file.
                            srcImage.Dispose();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure is logged and the object keeps the values already set, with zero
                // dimensions.
                ILog logger = LogHelper.GetLogger();
                logger.Caption = "初始化图片详细信息失败";
                logger.Content.AppendNewLine("原因：");
                logger.Content.AppendNewLine(ex.Message);
                logger.WriteTraceLog(LogType.Error);
            }
        }

		private System.Collections.Generic.Dictionary<string, ImageInfo> _thumbImages = new System.Collections.Generic.Dictionary<string, ImageInfo>();
		private int _imageID;
        private string _imageName;
        private string _imageServer;
        private string _filePath;
        private string _extension;
        private long _fileSize;
        private string _fileSizeString;
        private int _width;
        private int _height;
        private int _originalImageID;
        private string _note;
        private int _sortID;
        #region 属性

        public int ImageID
        {
            get { return _imageID; }
            set { _imageID = value; }
        }
        public string ImageName
        {
            get { return _imageName; }
            set { _imageName = value; }
        }
        public string ImageServer
        {
            get { return _imageServer; }
            set { _imageServer = value; }
        }
        public string FilePath
        {
            get
            {
                // Backslashes become forward slashes, and the normalised value is written back to
                // the field.
                if (!ValidationHelper.IsNullOrEmpty(_filePath))
                    _filePath = _filePath.Replace("\\", "/");
                return _filePath;
            }
            set { _filePath = value; }
        }
        public string ImageURL
        {
            get
            {
                // An empty path gives an empty string, so an empty ImageInfo yields no URL.
                if (ValidationHelper.IsNullOrEmpty(this.FilePath))
                    return string.Empty;
                string url;
                
                if (ValidationHelper.IsNullOrEmpty(this.ImageServer))
                {
                    // With no server named, the default image domain is tried first. When there is
                    // none, the path is resolved against the application root, for example
                    // /upload/a.jpg becomes ~/upload/a.jpg.
                    string imageURL = BaseInfo.GetImageSiteDomain(string.Empty);
                    if (ValidationHelper.IsNullOrEmpty(imageURL))
                        url = WebHelper.ResolveURL("~" + this.FilePath);
                    else
                        url = StringHelper.JoinURL(imageURL, this.FilePath);
                }
                else
                    url = StringHelper.JoinURL(BaseInfo.GetImageSiteDomain(this.ImageServer), this.FilePath);
                return url;
            }
        }
        public string Extension
        {
            get { return _extension; }
            set { _extension = value; }
        }
        public long FileSize
        {
            get { return _fileSize; }
            set
            {
                // Setting the size also recomputes the read-only FileSizeString, so the two never
                // drift apart.
                _fileSize = value;
                _fileSizeString = FileHelper.GetFileSizeString(value);
            }
        }
        public string FileSizeString
        {
            get { return _fileSizeString; }
        }
        public int Width
        {
            get { return _width; }
            set { _width = value; }
        }
        public int Height
        {
            get { return _height; }
            set { _height = value; }
        }
        public int OriginalImageID
        {
            get { return _originalImageID; }
            set { _originalImageID = value; }
        }
        public string Note
        {
            get { return _note; }
            set { _note = value; }
        }
        public int SortID
        {
            get { return _sortID; }
            set { _sortID = value; }
        }

        internal Dictionary<string, ImageInfo> ThumbImages
        {
            get
            {
                return _thumbImages;
            }
            set
            {
                _thumbImages = value;
            }
        }
        #endregion
        public ImageInfo GetThumbImage(int width, int height)
        {
            // Keys have the form width*height, for example 200*150.
            string key = width.ToString() + "*" + height.ToString();
            if (_thumbImages.ContainsKey(key))
                return _thumbImages[key];
            else
                return new ImageInfo();
        }
	}
}
