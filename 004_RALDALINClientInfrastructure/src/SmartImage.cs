/*
 * Keeps one image record, an original plus thumbnails keyed by a "width*height" string, in step
 * with the T_Image table, and queues files that are no longer used in T_DeletedImage. An instance
 * is built from a path, an ImageInfo or a stored id; later assignments to FilePath or ImageName
 * set the add or update flags that SaveImage reads to pick AddImage or UpdateImage. Adding and
 * updating validate the name and path, read file details from disk when the size is unknown, write
 * the original row, then generate thumbnails for the requested sizes and write them with
 * OriginalImageID set to the original. Each write operation has an overload taking an IDataBase so
 * it can join a caller's transaction, and one that opens its own transaction and commits or rolls
 * back. The static MoveImages and ClearDeletedImages loop over rows up to 100 at a time,
 * relocating images with no server or deleting queued files, until no rows are left or an error
 * stops them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Web.UI.WebControls;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Struct;

namespace RALDALIN.Client.Infrastructure
{
    /// <summary>
    /// 图片智能处理类,提供生成图片实体类，包括生成缩略图等多种服务
    /// </summary>
    [Serializable]
    public class SmartImage
    {
        #region 变量声明

        /// <summary>
        /// Zero for a new image; it becomes positive when Load adopts a stored id or when
        /// Data_AddImage returns the inserted id, and the FilePath and ImageName setters use that
        /// zero/positive test to decide between add and update.
        /// </summary>
        private int _imageID;
        private string _imageName;
        private string _imageServer;
        private string _filePath;
        private string _extension;
        private long _fileSize;
        private string _fileSizeString;
        private int _width;
        private int _height;
        private string _note;
        private int _sortID;

        /// <summary>
        /// Set by the FilePath setter only when an existing image gets a different path;
        /// UpdateImage then queues the old files for deletion and regenerates the thumbnails.
        /// </summary>
        private bool _isUpdateFilePath;
        /// <summary>
        /// Snapshot of name, server and path taken at the end of every Load(ImageInfo) call;
        /// SaveDeletedImage queues the old original from these values, and the FilePath setter
        /// compares the current name to the snapshot name.
        /// </summary>
        private string _updateBeforeImageName;
        private string _updateBeforeImageServer;
        private string _updateBeforeFilePath;

        /// <summary>
        /// These two flags are only ever set to true in this class: adding when a path is assigned
        /// while the id is 0, updating when the name or path of an existing image changes.
        /// </summary>
        private bool _isAddImage;
        private bool _isUpdateImage;

        #endregion

        #region 属性

        /// <summary>
        /// 图片编号
        /// </summary>
        public int ImageID
        {
            get { return _imageID; }
        }

        /// <summary>
        /// 图片名称
        /// </summary>
        public string ImageName
        {
            // Falls back to the path's file name without extension from FileHelper and stores it
            // in the field, so later reads return the same name even if the path changes
            // afterwards.
            get
            {
                if (ValidationHelper.IsNullOrEmpty(_imageName))
                {
                    _imageName = FileHelper.GetFileNameNoExtension(_filePath);
                }
                return _imageName;
            }
            set
            {
                // A non-empty name on an existing image marks an update even if it equals the
                // current name; on a new image nothing is flagged, because adding is driven by
                // FilePath.
                if (_imageID > 0 && !ValidationHelper.IsNullOrEmpty(value))
                {
                    _isUpdateImage = true;
                }
                _imageName = value;
            }
        }

        /// <summary>
        /// 服务器标识
        /// </summary>
        public string ImageServer
        {
            get { return _imageServer; }
        }

        /// <summary>
        /// 图片相对路径
        /// 例如“/images/2011/08/27/xxx.jpg”
        /// </summary>
        public string FilePath
        {
            get
            {
                // Converts backslashes to forward slashes and writes the result back to the field,
                // so reading this property changes the stored value; for example "\images\a.jpg"
                // becomes "/images/a.jpg".
                if (!ValidationHelper.IsNullOrEmpty(_filePath))
                {
                    _filePath = _filePath.Replace("\\", "/");
                }
                return _filePath;
            }
            set
            {
                // A new image with a non-empty path is marked for adding; the path is stored after
                // all checks because the update test compares the incoming value with the old
                // _filePath.
                if (_imageID == 0 && !ValidationHelper.IsNullOrEmpty(value))
                {
                    _isAddImage = true;
                }
                if (_imageID > 0 && !ValidationHelper.IsNullOrEmpty(value) && _filePath != value)
                {
                    _isUpdateImage = true;
                    _isUpdateFilePath = true;
                    // If the name still equals the name at load time, the caller has not renamed
                    // the image, so the name follows the new file; a name changed earlier through
                    // ImageName is kept.
                    if (_imageName == _updateBeforeImageName) //若更新前后图片名相同，则以路径文件名保持一致
                    {
                        _imageName = FileHelper.GetFileNameNoExtension(value);
                    }
                }
                // Runs for new and existing images alike, so an image never ends up with an empty
                // name while a path is set.
                if (ValidationHelper.IsNullOrEmpty(_imageName))//若图片名称为空或_imageName为空，则始终保持图片名称与图片文件名一致
                {
                    _imageName = FileHelper.GetFileNameNoExtension(value);
                }
                _filePath = value;
            }
        }

        /// <summary>
        /// 图片完整URL地址
        /// </summary>
        public string ImageURL
        {
            get
            {
                // Reads go through FilePath, so the backslash normalisation happens before the URL
                // is built.
                if (ValidationHelper.IsNullOrEmpty(FilePath))
                {
                    return string.Empty;
                }

                string imageUrl;
                if (ValidationHelper.IsNullOrEmpty(this.ImageServer))//当服务器标识为空时，解析虚拟路径url
                {
                    // With no server set the path is made app-relative by a leading "~" before it
                    // is resolved; the stored path stays as it is.
                    imageUrl = FilePath;
                    // For example "/images/a.jpg" becomes "~/images/a.jpg" before
                    // WebHelper.ResolveURL turns it into a site-relative URL; a path already
                    // starting with "~" is used unchanged.
                    if (!imageUrl.StartsWith("~"))
                    {
                        imageUrl = "~" + imageUrl;
                    }

                    imageUrl = WebHelper.ResolveURL(imageUrl);
                }
                else//当服务器标识不为空时，解析图片域名url
                {
                    // With a server identifier, BaseInfo.GetImageSiteDomain maps it to a domain
                    // and StringHelper.JoinURL appends the relative path.
                    imageUrl = StringHelper.JoinURL(BaseInfo.GetImageSiteDomain(this.ImageServer), FilePath);
                }
                return imageUrl;
            }
        }

        /// <summary>
        /// 图片扩展名
        /// </summary>
        public string Extension
        {
            get { return _extension; }
        }

        /// <summary>
        /// 文件大小
        /// </summary>
        public long FileSize
        {
            get { return _fileSize; }
        }

        /// <summary>
        /// 文件大小描述
        /// </summary>
        public string FileSizeString
        {
            get { return _fileSizeString; }
        }

        /// <summary>
        /// 宽度
        /// </summary>
        public int Width
        {
            get { return _width; }
        }

        /// <summary>
        /// 高度
        /// </summary>
        public int Height
        {
            get { return _height; }
        }

        /// <summary>
        /// 备注
        /// </summary>
        public string Note
        {
            get { return _note; }
            set { _note = value; }
        }

        /// <summary>
        /// 排序编号
        /// </summary>
        public int SortID
        {
            get { return _sortID; }
            set { _sortID = value; }
        }

        /// <summary>
        /// 错误信息
        /// </summary>
        public string ErrorMsg
        {
            // Messages come from IsValid, IsValidByUploadImage, UpdateImage and DeleteImage; they
            // are appended and nothing in this class clears them, so several failures on one
            // instance accumulate.
            get { return _errorMsg.ToString(); }
        }

        /// <summary>
        /// 获取当前图片的所有缩略图实体
        /// </summary>
        public ImageInfo[] ThumbImages
        {
            get
            {
                // A new array is built on each read, so changes to the returned array do not
                // affect the internal dictionary.
                ImageInfo[] thumbImages = new ImageInfo[_thumbImages.Count];
                _thumbImages.Values.CopyTo(thumbImages, 0);
                return thumbImages;
            }
        }

        /// <summary>
        /// 缩略图处理模式
        /// </summary>
        public ThumbMode ThumbMode
        {
            get { return _thumbMode; }
            set { _thumbMode = value; }
        }

        /// <summary>
        /// 是否添加图片
        /// </summary>
        public bool IsAddImage
        {
            get { return _isAddImage; }
        }

        /// <summary>
        /// 是否更新图片
        /// </summary>
        public bool IsUpdateImage
        {
            get { return _isUpdateImage; }
        }

        #endregion

        #region 字段

        /// <summary>
        /// Collects validation and not-found messages read through ErrorMsg.
        /// </summary>
        private StringHelper _errorMsg = new StringHelper();
        /// <summary>
        /// Requested thumbnail sizes as "width*height" strings from AddThumbImageSize; an empty
        /// list makes an update reuse the sizes that were already stored.
        /// </summary>
        private List<string> _thumbImageSizeConfig = new List<string>();
        /// <summary>
        /// Thumbnails of this image keyed by the same "width*height" format, filled from the
        /// database by Load(int) or by generation during add and update.
        /// </summary>
        private Dictionary<string, ImageInfo> _thumbImages = new Dictionary<string, ImageInfo>();
        /// <summary>
        /// Passed to ImageHelper.GenerateThumbImage for every thumbnail generated by this instance.
        /// </summary>
        private ThumbMode _thumbMode = ThumbMode.Cut;

        /// <summary>
        /// Keys of the thumbnails found in the database when the image was loaded by id;
        /// UpdateThumbImageByNoModifySize regenerates exactly these sizes.
        /// </summary>
        private List<string> _oldThumbImageSizeConfig = new List<string>();

        #endregion

        #region 构造函数

        /// <summary>
        /// An empty instance; assigning FilePath afterwards marks it for adding.
        /// </summary>
        public SmartImage()
        { }

        /// <summary>
        /// The name is taken from the file name of the path.
        /// </summary>
        public SmartImage(string filePath)
            : this(filePath, FileHelper.GetFileNameNoExtension(filePath))
        { }

        /// <summary>
        /// Builds an ImageInfo from the path and name and loads it, so file details come from that
        /// ImageInfo constructor.
        /// </summary>
        public SmartImage(string filePath, string imageName)
            : this(new ImageInfo(filePath, imageName))
        { }

        /// <summary>
        /// Copies the fields of the given image; if it carries a positive id the instance counts as
        /// existing, but thumbnails are not read from the database in this case.
        /// </summary>
        public SmartImage(ImageInfo image)
        {
            Load(image);
        }

        /// <summary>
        /// Only a positive id reaches the database; Load(int) then reads the row and its
        /// thumbnails, while an id of zero or less leaves an empty instance.
        /// </summary>
        public SmartImage(int imageID)
        {
            if (imageID > 0)
            {
                Load(imageID);
            }
        }

        #endregion

        #region 私有方法

        /// <summary>
        /// Checks the upload's extension case-insensitively against jpg, png and gif, then its
        /// size, with maxSize in kilobytes: maxSize 200 allows up to 200 * 1024 = 204800 bytes. The
        /// first failure appends a message and returns false.
        /// </summary>
        private bool IsValidByUploadImage(FileUpload fileControl, int maxSize)
        {
            string extension = FileHelper.GetExtension(fileControl.FileName);
            if (extension.ToLower() != "jpg" && extension.ToLower() != "png" && extension.ToLower() != "gif")
            {
                _errorMsg.Append("不是有效的图片文件，扩展名必须是.jpg 或.png 或.gif");
                return false;
            }
            if (fileControl.FileBytes.Length > maxSize * 1024)
            {
                _errorMsg.Append("图片超出大小限制，最大容量限制为 {0} k,请重新制作图片后再上传！", maxSize);
                return false;
            }
            return true;
        }

        #endregion

        #region 公共方法

        /// <summary>
        /// 添加缩略图尺寸设置
        /// </summary>
        /// <param name="width">宽度像素，0表示不按此参数生成缩略图，下同。</param>
        /// <param name="height">高度像素</param>
        public void AddThumbImageSize(int width, int height)
        {
            // For example (120, 90) gives the key "120*90"; a size already present is ignored, so
            // each size is generated once, and the same key format is used in _thumbImages and
            // Data_LoadThumbImage so lookups line up.
            string thumbSize = width.ToString() + "*" + height.ToString();
            if (!_thumbImageSizeConfig.Contains(thumbSize))
            {
                _thumbImageSizeConfig.Add(thumbSize);
            }
        }

        /// <summary>
        /// 获取缩略图实体
        /// </summary>
        /// <param name="width">指定缩略图宽度</param>
        /// <param name="height">指定缩略图高度</param>
        /// <returns>缩略图实体</returns>
        public ImageInfo GetThumbImage(int width, int height)
        {
            // Returns a new empty ImageInfo instead of null when no thumbnail of that size exists,
            // so callers such as UpdateThumbImageByNoModifySize read an id of 0 for a missing
            // size.
            string thumbSize = width.ToString() + "*" + height.ToString();
            if (_thumbImages.ContainsKey(thumbSize))
            {
                return _thumbImages[thumbSize];
            }
            return new ImageInfo();
        }

        /// <summary>
        /// 转换为图片实体
        /// </summary>
        /// <returns>原图实体</returns>
        public ImageInfo ToImageInfo()
        {
            // Built from the raw fields rather than the properties, so no name fallback or slash
            // normalisation happens here; FilePath goes through StringHelper.RemovePiaoChar, the
            // thumbnail dictionary is the instance's own, and OriginalImageID and FileSizeString
            // are not set.
            return new ImageInfo()
            {
                ImageID = _imageID,
                ImageName = _imageName,
                ImageServer = _imageServer,
                FilePath = StringHelper.RemovePiaoChar(_filePath),
                Extension = _extension,
                FileSize = _fileSize,
                Width = _width,
                Height = _height,
                Note = _note,
                SortID = _sortID,
                ThumbImages = _thumbImages
            };
        }

        /// <summary>
        /// 图片编号是否存在
        /// </summary>
        /// <param name="imageID">图片编号，下同</param>
        public static bool Exists(int imageID)
        {
            // Ids of zero or less return false without touching the database.
            if (imageID <= 0)
            {
                return false;
            }
            return Data_Exists(imageID);
        }

        /// <summary>
        /// 保存图片，已重载
        /// </summary>
        /// <returns>操作是否成功</returns>
        public bool SaveImage()
        {
            // Adding wins over updating when both flags are set; with neither flag set nothing is
            // written and the call reports success.
            if (_isAddImage)
            {
                return AddImage();
            }
            if (_isUpdateImage)
            {
                return UpdateImage();
            }
            return true;
        }

        /// <summary>
        /// 保存图片，已重载
        /// </summary>
        /// <param name="db"></param>
        /// <returns>操作是否成功</returns>
        public bool SaveImage(RALDALIN.Client.Infrastructure.DataBase.IDataBase db)
        {
            // Same choice as SaveImage(), but the work runs on the caller's database object, so
            // the caller owns commit and rollback.
            if (_isAddImage)
            {
                return AddImage(db);
            }
            if (_isUpdateImage)
            {
                return UpdateImage(db);
            }
            return true;
        }

        /// <summary>
        /// 添加图片
        /// </summary>
        /// <returns>操作是否成功</returns>
        public bool AddImage()
        {
            // Opens its own database object and transaction; commits only when AddImage(db)
            // returns true and rolls back on false or on an exception, so a failed thumbnail
            // insert also removes the original row written earlier in the same transaction.
            var db = DataFactory.CreateDataBase();
            db.BeginTransaction();
            try
            {
                if (AddImage(db))
                {
                    db.CommitTransaction();
                    return true;
                }
                db.RollbackTransaction();
                return false;
            }
            catch
            {
                db.RollbackTransaction();
                return false;
            }
        }

        /// <summary>
        /// 添加图片
        /// </summary>
        /// <param name="db">数据库访问通道</param>
        /// <returns>操作是否成功</returns>
        public bool AddImage(IDataBase db)
        {
            try
            {
                // Name and path must both be set; the failure message is left in ErrorMsg.
                if (!IsValid())
                {
                    return false;
                }

                //获取图片详细信息
                if (_fileSize <= 0)
                {
                    Load(_filePath, this.ImageName); //根据物理路径加载图片
                }

                //添加原图片入库
                var image = this.ToImageInfo();
                // The new id is written straight into _imageID through the out parameter; the
                // insert SQL sets SortID to the table's maximum plus one, so the instance's SortID
                // is not used for new rows.
                this.Data_AddImage(db, image, out _imageID);
                if (_imageID <= 0)
                {
                    // The exception is caught below and turned into a false result, which makes
                    // the wrapper roll back.
                    throw (new Exception("将原始图写入数据库失败！"));
                }

                //输出内容
                ILog log = LogHelper.GetLogger();
                log.Caption = "添加原始图片成功";
                log.Content.AppendNewLine("图片编号: {0}", _imageID);
                log.Content.AppendNewLine("图片名称: {0}", _imageName);
                log.Content.AppendNewLine("图片路径: {0}", _filePath);
                log.WriteTraceLog(LogType.Trace);

                //生成缩略图
                this.GenerateThumbImages();

                //添加缩略图入库
                foreach (ImageInfo thumbImage in _thumbImages.Values)
                {
                    // Links the thumbnail row to the original so Data_LoadThumbImage can find it
                    // by OriginalImageID.
                    thumbImage.OriginalImageID = _imageID;
                    this.AddThumbImage(db, thumbImage);
                }
                return true;
            }
            catch (Exception ex)
            {
                //输出内容
                ILog log = LogHelper.GetLogger();
                log.Caption = "添加图片失败";
                log.Content.AppendNewLine("图片名称: {0}", _imageName);
                log.Content.AppendNewLine("图片路径: {0}", _filePath);
                log.Content.AppendNewLine("失败原因");
                log.Content.AppendNewLine(ex.Message);
                log.WriteTraceLog(LogType.Error);

                return false;
            }
        }

        /// <summary>
        /// Splits each key at '*', so "120*90" gives width 120 and height 90; thumbnails that
        /// ImageHelper returns empty are skipped, so a size may end up with no entry.
        /// Dictionary.Add throws if a key is already present in _thumbImages.
        /// </summary>
        private void GenerateThumbImages()
        {
            foreach (string key in _thumbImageSizeConfig)
            {
                int width = ConvertHelper.ToInt32(key.Split('*')[0]);
                int height = ConvertHelper.ToInt32(key.Split('*')[1]);
                ImageInfo thumbImage = ImageHelper.GenerateThumbImage(_filePath, width, height, _thumbMode);
                if (!ValidationHelper.IsNullOrEmpty(thumbImage))
                {
                    thumbImage.ImageName = _imageName;
                    _thumbImages.Add(key, thumbImage);
                }
            }
        }

        /// <summary>
        /// Inserts one thumbnail on the given database and writes the new id back into it; a
        /// non-positive id throws, which ends the surrounding add or update and leads to a rollback
        /// in the wrapper.
        /// </summary>
        private void AddThumbImage(IDataBase db, ImageInfo thumbImage)
        {
            int thumbImageID;
            this.Data_AddImage(db, thumbImage, out thumbImageID);
            thumbImage.ImageID = thumbImageID;
            if (thumbImage.ImageID <= 0)
            {
                throw (new Exception("将缩略图写入数据库失败！"));
            }

            //输出内容
            ILog log = LogHelper.GetLogger();
            log.Caption = "添加缩略图成功";
            log.Content.AppendNewLine("图片编号: {0}", thumbImage.ImageID);
            log.Content.AppendNewLine("图片名称: {0}", thumbImage.ImageName);
            log.Content.AppendNewLine("图片路径: {0}", thumbImage.FilePath);
            log.Content.AppendNewLine("原始图片编号: {0}", _imageID);
            log.WriteTraceLog(LogType.Trace);
        }

        /// <summary>
        /// 更新图片
        /// </summary>
        /// <returns>操作是否成功</returns>
        public bool UpdateImage()
        {
            // Same transaction handling as AddImage(): commit on true, rollback on false or on an
            // exception.
            var db = DataFactory.CreateDataBase();
            db.BeginTransaction();
            try
            {
                if (UpdateImage(db))
                {
                    db.CommitTransaction();
                    return true;
                }
                db.RollbackTransaction();
                return false;
            }
            catch
            {
                db.RollbackTransaction();
                return false;
            }
        }

        /// <summary>
        /// 更新图片
        /// </summary>
        /// <param name="db">数据库访问通道</param>
        /// <returns>操作是否成功</returns>
        public bool UpdateImage(IDataBase db)
        {
            // Validates, confirms the row exists, refreshes file details, handles a changed path,
            // then writes the original and each thumbnail; any exception is logged and reported as
            // false.
            try
            {
                if (!IsValid())
                {
                    return false;
                }

                // Exists creates its own database object through DataFactory, so this check does
                // not run on the db passed in.
                if (!Exists(_imageID))
                {
                    _errorMsg.Append("图片不存在!");
                    return false;
                }

                //获取图片详细信息
                if (_fileSize <= 0)
                {
                    Load(_filePath, this.ImageName); //根据物理路径加载图片
                }

                // The old files must be queued before UpdateThumbImage runs, because at this point
                // _thumbImages still holds the old thumbnails with their old paths; running it
                // afterwards would queue the new files instead.
                if (_isUpdateFilePath)//图像路径有进行变动，删除原图片，重新生成缩略图片。
                {
                    SaveDeletedImage(db);//将原图记录到待删除图片表 

                    // Size, extension, dimensions and server are read again from the new file, because
                    // the loaded values belong to the old one.
                    var newImage = new ImageInfo(_filePath, _imageName);
                    _imageServer = newImage.ImageServer;
                    _extension = newImage.Extension;
                    _fileSize = newImage.FileSize;
                    _fileSizeString = newImage.FileSizeString;
                    _width = newImage.Width;
                    _height = newImage.Height;

                    // Replaces the thumbnail entries with ones generated from the new file,
                    // carrying over existing ids where possible so their rows are updated rather
                    // than duplicated.
                    this.UpdateThumbImage();
                }

                //修改原图入库
                var image = this.ToImageInfo();
                // Writes every column including SortID and Note from the instance, matched by
                // ImageID.
                this.Data_UpdateImage(db, image);

                //输出内容
                ILog log = LogHelper.GetLogger();
                log.Caption = "更新原始图片成功";
                log.Content.AppendNewLine("图片编号: {0}", _imageID);
                log.Content.AppendNewLine("图片名称: {0}", _imageName);
                log.Content.AppendNewLine("图片路径: {0}", _filePath);
                log.WriteTraceLog(LogType.Trace);

                //修改缩略图入库
                foreach (ImageInfo thumbImage in _thumbImages.Values)
                {
                    thumbImage.OriginalImageID = _imageID;
                    thumbImage.ImageName = _imageName;
                    thumbImage.ImageServer = _imageServer;
                    if (thumbImage.ImageID > 0)
                    {
                        this.Data_UpdateImage(db, thumbImage);

                        // The same log object is reused, so its content is cleared before each
                        // thumbnail entry to keep entries separate.
                        log.Content.Clear();
                        log.Caption = "更新缩略图成功";
                        log.Content.AppendNewLine("图片编号: {0}", thumbImage.ImageID);
                        log.Content.AppendNewLine("图片名称: {0}", thumbImage.ImageName);
                        log.Content.AppendNewLine("图片路径: {0}", thumbImage.FilePath);
                        log.Content.AppendNewLine("原始图片编号: {0}", _imageID);
                        log.WriteTraceLog(LogType.Trace);
                    }
                    else
                    {
                        this.AddThumbImage(db, thumbImage);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                //输出内容
                ILog log = LogHelper.GetLogger();
                log.Caption = "更新图片失败";
                log.Content.AppendNewLine("图片编号: {0}", _imageID);
                log.Content.AppendNewLine("图片名称: {0}", _imageName);
                log.Content.AppendNewLine("图片路径: {0}", _filePath);
                log.Content.AppendNewLine("失败原因");
                log.Content.AppendNewLine(ex.Message);
                log.WriteTraceLog(LogType.Error);

                return false;
            }
        }

        /// <summary>
        /// Writes only database rows; files stay on disk until ClearDeletedImages removes them. The
        /// old original comes from the load-time snapshot and each thumbnail from its current
        /// values, and any exception is logged and thrown again so the caller's transaction is
        /// rolled back.
        /// </summary>
        private void SaveDeletedImage(IDataBase db)
        {
            try
            {
                this.Data_AddDeletedImage(db, _updateBeforeImageName, _updateBeforeImageServer, _updateBeforeFilePath);

                ILog log = LogHelper.GetLogger();
                log.Caption = "保存待删除原始图成功";
                log.Content.AppendNewLine("图片名称: {0}", _updateBeforeImageName);
                log.Content.AppendNewLine("服务器标识: {0}", _updateBeforeImageServer);
                log.Content.AppendNewLine("图片路径: {0}", _updateBeforeFilePath);
                log.WriteTraceLog(LogType.Trace);

                foreach (ImageInfo thumbImage in _thumbImages.Values)
                {
                    this.Data_AddDeletedImage(db, thumbImage.ImageName, thumbImage.ImageServer, thumbImage.FilePath);

                    log.Content.Clear();
                    log.Caption = "保存待删除缩略图成功";
                    log.Content.AppendNewLine("图片名称: {0}", thumbImage.ImageName);
                    log.Content.AppendNewLine("服务器标识: {0}", thumbImage.ImageServer);
                    log.Content.AppendNewLine("图片路径: {0}", thumbImage.FilePath);
                    log.WriteTraceLog(LogType.Trace);
                }
            }
            catch (Exception ex)
            {
                //输出内容
                ILog log = LogHelper.GetLogger();
                log.Caption = "保存待删除图片失败";
                log.Content.AppendNewLine("图片名称: {0}", _imageName);
                log.Content.AppendNewLine("服务器标识: {0}", _imageServer);
                log.Content.AppendNewLine("图片路径: {0}", _filePath);
                log.Content.AppendNewLine("失败原因：");
                log.Content.AppendNewLine(ex.Message);
                log.WriteTraceLog(LogType.Error);

                throw ex;
            }
        }

        /// <summary>
        /// With no sizes requested, the sizes found at load time are regenerated; otherwise the
        /// requested sizes replace them.
        /// </summary>
        private void UpdateThumbImage()
        {
            if (_thumbImageSizeConfig.Count == 0)
            {
                UpdateThumbImageByNoModifySize();
            }
            else
            {
                UpdateThumbImageByModifySize();
            }
        }

        /// <summary>
        /// Each stored size is regenerated from the new path and keeps the id of the old thumbnail
        /// of that size, so UpdateImage updates those rows; only instances loaded by id have stored
        /// sizes here.
        /// </summary>
        private void UpdateThumbImageByNoModifySize()
        {
            foreach (string key in _oldThumbImageSizeConfig)
            {
                int width = ConvertHelper.ToInt32(key.Split('*')[0]);
                int height = ConvertHelper.ToInt32(key.Split('*')[1]);
                ImageInfo thumbImage = ImageHelper.GenerateThumbImage(_filePath, width, height, _thumbMode);
                thumbImage.ImageName = _imageName;

                ImageInfo oldThumbImage = GetThumbImage(width, height);
                thumbImage.ImageID = oldThumbImage.ImageID;
                // Remove followed by Add replaces the entry under the same key.
                _thumbImages.Remove(key);
                _thumbImages.Add(key, thumbImage);
            }
        }

        /// <summary>
        /// Old ids are collected in the dictionary's enumeration order and reused by position: with
        /// old ids 11 and 12 and three requested sizes, the first two sizes take 11 and 12 and the
        /// third has id 0 and is inserted later; old ids beyond the number of requested sizes are
        /// not referenced here.
        /// </summary>
        private void UpdateThumbImageByModifySize()
        {
            List<int> thumbImageIDs = new List<int>();
            foreach (KeyValuePair<string, ImageInfo> item in _thumbImages)
            {
                thumbImageIDs.Add(item.Value.ImageID);//记录原始缩略图编号
            }
            _thumbImages.Clear();

            for (int i = 0; i < _thumbImageSizeConfig.Count; i++)
            {
                string key = _thumbImageSizeConfig[i];
                int width = ConvertHelper.ToInt32(key.Split('*')[0]);
                int height = ConvertHelper.ToInt32(key.Split('*')[1]);
                ImageInfo thumbImage = ImageHelper.GenerateThumbImage(_filePath, width, height, _thumbMode);
                thumbImage.ImageName = _imageName;
                if (thumbImageIDs.Count > i)
                {
                    thumbImage.ImageID = thumbImageIDs[i];
                }
                _thumbImages.Add(key, thumbImage);
            }
        }

        /// <summary>
        /// 删除图片
        /// </summary>
        /// <returns>操作是否成功</returns>
        public bool DeleteImage()
        {
            // Unlike the add and update wrappers, this one also logs, because DeleteImage(db)
            // throws its exceptions again after logging them.
            var db = DataFactory.CreateDataBase();
            db.BeginTransaction();
            try
            {
                if (DeleteImage(db))
                {
                    db.CommitTransaction();
                    return true;
                }
                db.RollbackTransaction();
                return false;
            }
            catch (Exception ex)
            {
                db.RollbackTransaction();

                //输出内容
                ILog log = LogHelper.GetLogger();
                log.Caption = "删除图片失败";
                log.Content.AppendNewLine("图片编号: {0}", _imageID);
                log.Content.AppendNewLine("图片名称: {0}", _imageName);
                log.Content.AppendNewLine("图片路径: {0}", _filePath);
                log.Content.AppendNewLine("失败原因");
                log.Content.AppendNewLine(ex.Message);
                log.WriteTraceLog(LogType.Error);

                return false;
            }
        }

        /// <summary>
        /// 删除图片
        /// </summary>
        /// <param name="db">数据库访问通道</param>
        /// <returns>操作是否成功</returns>
        public bool DeleteImage(IDataBase db)
        {
            // Needs a stored id; the files are queued for deletion first, then the original row
            // and every thumbnail row held in _thumbImages are deleted by id, so only thumbnails
            // loaded by Load(int) are removed.
            try
            {
                if (_imageID <= 0)
                {
                    _errorMsg.Append("图片编号不能为空！");
                    return false;
                }

                this.SaveDeletedImage(db);
                this.Data_DeleteImage(db, _imageID);

                //输出内容
                ILog log = LogHelper.GetLogger();
                log.Caption = "删除原始图片成功";
                log.Content.AppendNewLine("图片编号: {0}", _imageID);
                log.Content.AppendNewLine("图片名称: {0}", _imageName);
                log.Content.AppendNewLine("图片路径: {0}", _filePath);
                log.WriteTraceLog(LogType.Trace);

                //删除缩略图
                foreach (ImageInfo thumbImage in _thumbImages.Values)
                {
                    this.Data_DeleteImage(db, thumbImage.ImageID);

                    log.Content.Clear();
                    log.Caption = "删除缩略图成功";
                    log.Content.AppendNewLine("图片编号: {0}", thumbImage.ImageID);
                    log.Content.AppendNewLine("图片名称: {0}", thumbImage.ImageName);
                    log.Content.AppendNewLine("图片路径: {0}", thumbImage.FilePath);
                    log.WriteTraceLog(LogType.Trace);
                }

                return true;
            }
            catch (Exception ex)
            {
                //输出内容
                ILog log = LogHelper.GetLogger();
                log.Caption = "删除图片失败";
                log.Content.AppendNewLine("图片编号: {0}", _imageID);
                log.Content.AppendNewLine("图片名称: {0}", _imageName);
                log.Content.AppendNewLine("图片路径: {0}", _filePath);
                log.Content.AppendNewLine("失败原因");
                log.Content.AppendNewLine(ex.Message);
                log.WriteTraceLog(LogType.Error);

                // Thrown again so the wrapper or the caller's own transaction handling can roll
                // back.
                throw ex;
            }
        }

        /// <summary>
        /// 移动图片
        /// </summary>
        public static void MoveImages()
        {
            // Each pass checks for rows with no server, fetches up to 100 of them and moves each
            // one; moved rows get a server and deleted rows disappear, so the next pass fetches
            // new rows. BaseInfo.MoveImageCount caps the total and 0 means no cap: with a cap of
            // 250, two full batches run, then the third stops after 50.
            int curCount = 0;
            while (true)//循环，直到表中没有可以移动的图片为止
            {
                try
                {
                    if (!Data_IsMoveImages())
                    {
                        ILog log = LogHelper.GetLogger();
                        log.Caption = "移动图片完成";
                        log.Content.AppendNewLine("共移动{0}个图片！", curCount);
                        log.WriteTraceLog(LogType.Debug);
                        break;
                    }

                    var sourceTable = Data_GetTop100Images();
                    foreach (DataRow dr in sourceTable.Rows)
                    {
                        if (curCount >= BaseInfo.MoveImageCount
                            && BaseInfo.MoveImageCount != 0)
                        {
                            ILog log = LogHelper.GetLogger();
                            log.Caption = "移动图片完成";
                            log.Content.AppendNewLine("共移动{0}个图片！", curCount);
                            log.WriteTraceLog(LogType.Debug);
                            return;
                        }

                        // Column values are read through ConvertHelper, with width and height as
                        // doubles for comparison with the configured sizes.
                        int imageID = ConvertHelper.ToInt32(dr["ImageID"]);
                        string filePath = ConvertHelper.ToString(dr["FilePath"]);
                        double width = ConvertHelper.ToDouble(dr["width"]);
                        double height = ConvertHelper.ToDouble(dr["height"]);
                        int originalImageID = ConvertHelper.ToInt32(dr["OriginalImageID"]);

                        MoveImage(imageID, filePath, width, height, originalImageID);
                        curCount++;
                    }
                }
                catch (Exception ex)
                {
                    ILog log = LogHelper.GetLogger();
                    log.Caption = "移动图片已中止";
                    log.Content.AppendNewLine("出错原因：");
                    log.Content.AppendNewLine(ex.Message);
                    log.Content.AppendNewLine("共移动{0}个图片！", curCount);
                    log.WriteTraceLog(LogType.Error);
                    break;
                }
            }
        }

        /// <summary>
        /// Originals, that is rows with no positive parent id, are always moved; thumbnails are
        /// moved when size filtering is off or their size matches an entry of
        /// BaseInfo.ThumbMoveSizeList, and are otherwise deleted. For example, with only 120x90 in
        /// the list, a 200x150 thumbnail is deleted.
        /// </summary>
        private static void MoveImage(int imageID, string filePath, double width, double height, int originalImageID)
        {
            try
            {
                if (originalImageID > 0)//当前图片为缩略图时
                {
                    if (!BaseInfo.EnabledThumbMoveSizeList)//无限制缩略图尺寸
                    {
                        MoveImage(imageID, filePath);
                        return;
                    }

                    foreach (Size size in BaseInfo.ThumbMoveSizeList)
                    {
                        // Width and height are compared exactly, so the stored dimensions must
                        // equal a configured size.
                        if (size.Width == width && size.Height == height)//属于限制的缩略图尺寸
                        {
                            MoveImage(imageID, filePath);
                            return;
                        }
                    }

                    //不属于限制的缩略图尺寸
                    DeleteImage(imageID, filePath);//删除对应的图片
                }
                else
                {
                    MoveImage(imageID, filePath);
                }
            }
            catch (Exception ex)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "移动图片出错";
                log.Content.AppendNewLine("出错原因：");
                log.Content.AppendNewLine(ex.Message);
                log.Content.AppendNewLine("图片编号: {0}", imageID);
                log.Content.AppendNewLine("图片相对路径: {0}", filePath);
                log.Content.AppendNewLine("宽度: {0}", width);
                log.Content.AppendNewLine("高度: {0}", height);
                log.Content.AppendNewLine("原始图片编号: {0}", originalImageID);
                log.WriteTraceLog(LogType.Error);

                throw ex;
            }
        }

        private static void MoveImage(int imageID, string filePath)
        {
            // The source uses the stored path; when pinyin conversion is on, only the target path
            // and the path saved in the row use the converted form.
            string sourcePath = BaseInfo.WebSitePathByMove + filePath;
            if (BaseInfo.IsTranslationToPinYin)
            {
                filePath = StringHelper.ResolvePinYin(filePath);
            }
            string targetPath = BaseInfo.ImageSitePathByMove + filePath;
            // The file is moved before the row is updated; an exception from either step reaches
            // MoveImages and ends the run.
            FileHelper.Move(sourcePath, targetPath); //移动图片
            Data_UpdateImage(imageID, BaseInfo.ImageSiteServerByMove, filePath); //修改图片的图片服务器和相对路径

            ILog log = LogHelper.GetLogger();
            log.Caption = "移动图片成功";
            log.Content.AppendNewLine("图片编号: {0}", imageID);
            log.Content.AppendNewLine("源图片绝对路径: ");
            log.Content.AppendNewLine(sourcePath);
            log.Content.AppendNewLine("目标图片绝对路径: ");
            log.Content.AppendNewLine(targetPath);
            log.WriteTraceLog(LogType.Debug);
        }

        /// <summary>
        /// Deletes the file under the move source path, then the row, each on its own without a
        /// shared transaction.
        /// </summary>
        private static void DeleteImage(int imageID, string filePath)
        {
            string path = BaseInfo.WebSitePathByMove + filePath;
            FileHelper.DeleteFile(path); //删除文件
            Data_DeleteImage(imageID); //删除数据库图片记录

            ILog log = LogHelper.GetLogger();
            log.Caption = "删除图片成功";
            log.Content.AppendNewLine("图片编号: {0}", imageID);
            log.Content.AppendNewLine("图片绝对路径:");
            log.Content.AppendNewLine(path);
            log.WriteTraceLog(LogType.Debug);
        }

        /// <summary>
        /// 清理已删除图片
        /// </summary>
        public static void ClearDeletedImages()
        {
            // Works like MoveImages, filtered by BaseInfo.ImageServerByClear and without a count
            // cap; each cleared record is removed from T_DeletedImage, so each pass fetches the
            // next rows, and the first exception ends the run.
            int curCount = 0;
            while (true)//循环，直到表中没有可以清理的图片为止
            {
                try
                {
                    if (!Data_IsClearImages(BaseInfo.ImageServerByClear))
                    {
                        ILog log = LogHelper.GetLogger();
                        log.Caption = "清理已删除图片完成";
                        log.Content.AppendNewLine("共清理{0}个图片！", curCount);
                        log.WriteTraceLog(LogType.Debug);
                        break;
                    }

                    var sourceTable = Data_GetTop100DeletedImages(BaseInfo.ImageServerByClear);
                    foreach (DataRow dr in sourceTable.Rows)
                    {
                        int imageID = ConvertHelper.ToInt32(dr["DeletedImageID"]);
                        string filePath = ConvertHelper.ToString(dr["FilePath"]);
                        ClearDeletedImage(imageID, filePath);
                        curCount++;
                    }
                }
                catch (Exception ex)
                {
                    ILog log = LogHelper.GetLogger();
                    log.Caption = "清理已删除图片已中止!";
                    log.Content.AppendNewLine("出错原因：");
                    log.Content.AppendNewLine(ex.Message);
                    log.Content.AppendNewLine("共清理{0}个图片！", curCount);
                    log.WriteTraceLog(LogType.Error);
                    break;
                }
            }
        }

        /// <summary>
        /// SysHelper.GetPhysicalPath turns the stored path into a file path; the file is deleted
        /// before its record, and a failure is logged and thrown again to stop the batch.
        /// </summary>
        private static void ClearDeletedImage(int imageID, string filePath)
        {
            try
            {
                string physicalPath = SysHelper.GetPhysicalPath(filePath);
                FileHelper.DeleteFile(physicalPath); //删除文件
                Data_ClearDeletedImage(imageID); //删除待删除图片表对应的记录

                ILog log = LogHelper.GetLogger();
                log.Caption = "清理已删除的单个图片成功";
                log.Content.AppendNewLine("图片编号: {0}", imageID);
                log.Content.AppendNewLine("图片绝对路径:");
                log.Content.AppendNewLine(physicalPath);
                log.WriteTraceLog(LogType.Debug);
            }
            catch (Exception ex)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "清理已删除的单个图片出错!";
                log.Content.AppendNewLine("出错原因：");
                log.Content.AppendNewLine(ex.Message);
                log.Content.AppendNewLine("图片编号: {0}", imageID);
                log.Content.AppendNewLine("图片相对路径: {0}", filePath);
                log.WriteTraceLog(LogType.Error);

                throw ex;
            }
        }

        /// <summary>
        /// 添加待删除图片表记录
        /// </summary>
        public static void AddDeletedImage(string imageServer, string filePath)
        {
            // An empty path queues nothing; forward slashes become backslashes, so "/images/a.jpg"
            // is stored as "\images\a.jpg", and the record is written at once outside any
            // transaction.
            if (ValidationHelper.IsNullOrEmpty(filePath))
            {
                return;
            }
            Data_AddDeletedImage(imageServer, filePath.Replace("/", "\\"));
        }

        /// <summary>
        /// 获取图片实体
        /// </summary>
        /// <param name="imageID">图片编号</param>
        /// <returns>图片实体</returns>
        public static ImageInfo GetImageInfo(int imageID)
        {
            // An exception during loading is logged and gives null; an id of zero or less, or one
            // with no row, still gives a non-null ImageInfo with empty fields.
            try
            {
                var image = new SmartImage(imageID);
                return image.ToImageInfo();
            }
            catch (Exception ex)
            {
                ILog log = LogHelper.GetLogger();
                log.Caption = "获取图片实体失败";
                log.WriteTraceLog(ex);
                return null;
            }
        }

        /// <summary>
        /// 获取图片的完整URL地址
        /// </summary>
        /// <param name="imageID">图片编号</param>
        /// <returns>图片的完整URL地址</returns>
        public static string GetImageURL(int imageID)
        {
            // The URL comes from the ImageInfo's own ImageURL, and null from GetImageInfo gives an
            // empty string.
            var image = GetImageInfo(imageID);
            if (!ValidationHelper.IsNullOrEmpty(image))
            {
                return image.ImageURL;
            }
            return string.Empty;
        }

        #endregion

        #region 数据访问

        private static bool Data_Exists(int imageID)
        {
            // The id is bound as a parameter, and HasData reports whether the query returns any
            // row.
            var db = DataFactory.CreateDataBase();
            StringHelper sqlText = new StringHelper();
            sqlText.Append(" select * from T_Image ");
            sqlText.Append(" where ImageID=@ImageID");
            db.AddInParam("ImageID", DbType.Int32, imageID);
            return db.HasData(sqlText);
        }

        /// <summary>
        /// Only the first matching row is mapped; with no row the result is null.
        /// </summary>
        private static ImageInfo Data_Load(int imageID)
        {
            var db = DataFactory.CreateDataBase();
            StringHelper sqlText = new StringHelper();
            sqlText.Append(" select * from T_Image ");
            sqlText.Append(" where ImageID=@ImageID");
            db.AddInParam("ImageID", DbType.Int32, imageID);
            using (SafeDataReader reader = db.GetSafeReader(sqlText))
            {
                if (reader.Read())
                {
                    return Data_LoadParams(reader);
                }
                return null;
            }
        }

        /// <summary>
        /// Loads every row whose OriginalImageID is this image's id and keys it by the stored width
        /// and height, so a key matches a size from AddThumbImageSize only when those values equal
        /// the requested pair. Two thumbnails with the same dimensions make Dictionary.Add throw.
        /// </summary>
        private void Data_LoadThumbImage()
        {
            var db = DataFactory.CreateDataBase();
            StringHelper sqlText = new StringHelper();
            sqlText.Append(" select * from T_Image ");
            sqlText.Append(" where OriginalImageID=@OriginalImageID");
            db.AddInParam("OriginalImageID", DbType.Int32, _imageID);
            using (SafeDataReader reader = db.GetSafeReader(sqlText))
            {
                while (reader.Read())
                {
                    ImageInfo thumbImage = Data_LoadParams(reader);
                    string key = thumbImage.Width.ToString() + "*" + thumbImage.Height.ToString();
                    _thumbImages.Add(key, thumbImage);
                }
            }
        }

        private void Data_AddImage(IDataBase db, ImageInfo image, out int imageID)
        {
            StringHelper sqlText = new StringHelper();
            sqlText.Append(" declare @id int, @maxSortID int;");
            sqlText.Append(" select @maxSortID = isnull(max(SortID),0) from T_Image;");
            sqlText.Append(" insert into T_Image( ");
            sqlText.Append(" ImageName,ImageServer,FilePath,Extension,FileSize,");
            sqlText.Append(" Width,Height,OriginalImageID,Note,SortID ) ");
            sqlText.Append(" values( ");
            sqlText.Append(" @ImageName,@ImageServer,@FilePath,@Extension,@FileSize,");
            sqlText.Append(" @Width,@Height,@OriginalImageID,@Note,@maxSortID + 1 ); ");
            sqlText.Append(" set @id=@@identity;");
            sqlText.Append(" select @id; ");

            Data_AddParams(db, image);
            imageID = db.GetInt32(sqlText);
        }

        /// <summary>
        /// Updates every column of the row whose ImageID matches, on the caller's database so it
        /// takes part in its transaction.
        /// </summary>
        private void Data_UpdateImage(IDataBase db, ImageInfo image)
        {
            StringHelper sqlText = new StringHelper();
            sqlText.Append(" update T_Image set ");
            sqlText.Append(" ImageName=@ImageName,ImageServer=@ImageServer,FilePath=@FilePath,");
            sqlText.Append(" Extension=@Extension,FileSize=@FileSize,Width=@Width,Height=@Height, ");
            sqlText.Append(" OriginalImageID=@OriginalImageID,Note=@Note,SortID=@SortID ");
            sqlText.Append(" where ImageID=@ImageID ");

            Data_AddParams(db, image);
            db.ExecSQL(sqlText);
        }

        /// <summary>
        /// Changes only server and path, on a new database object outside any transaction.
        /// </summary>
        private static void Data_UpdateImage(int imageID, string imgServer, string filePath)
        {
            var db = DataFactory.CreateDataBase();
            StringHelper sqlText = new StringHelper();
            sqlText.Append(" update T_Image set ");
            sqlText.Append(" ImageServer=@ImageServer,FilePath=@FilePath");
            sqlText.Append(" where ImageID=@ImageID ");
            db.AddInParam("ImageID", DbType.Int32, imageID);
            db.AddInParam("ImageServer", DbType.String, imgServer);
            db.AddInParam("FilePath", DbType.String, filePath);
            db.ExecSQL(sqlText);
        }

        /// <summary>
        /// Runs on the passed database, so queued records disappear again if the caller's
        /// transaction rolls back.
        /// </summary>
        private void Data_AddDeletedImage(IDataBase db, string imageName, string imageServer, string filePath)
        {
            StringHelper sqlText = new StringHelper();
            sqlText.Append(" insert into T_DeletedImage( ImageName,ImageServer,FilePath ) ");
            sqlText.Append(" values( @ImageName,@ImageServer,@FilePath ) ");
            db.AddInParam("ImageName", DbType.String, imageName);
            db.AddInParam("ImageServer", DbType.String, imageServer);
            db.AddInParam("FilePath", DbType.String, filePath);
            db.ExecSQL(sqlText);
        }

        /// <summary>
        /// Derives the name from the path and writes on a new database object.
        /// </summary>
        private static void Data_AddDeletedImage(string imageServer, string filePath)
        {
            var db = DataFactory.CreateDataBase();
            StringHelper sqlText = new StringHelper();
            sqlText.Append(" insert into T_DeletedImage( ImageName,ImageServer,FilePath ) ");
            sqlText.Append(" values( @ImageName,@ImageServer,@FilePath ) ");
            db.AddInParam("ImageName", DbType.String, FileHelper.GetFileNameNoExtension(filePath));
            db.AddInParam("ImageServer", DbType.String, imageServer);
            db.AddInParam("FilePath", DbType.String, filePath);
            db.ExecSQL(sqlText);
        }


        /// <summary>
        /// Runs on the passed database and shares its transaction.
        /// </summary>
        private void Data_DeleteImage(IDataBase db, int imageID)
        {
            StringHelper sqlText = new StringHelper();
            sqlText.Append(" delete from T_Image ");
            sqlText.Append(" where ImageID=@ImageID ");
            db.AddInParam("ImageID", DbType.Int32, imageID);
            db.ExecSQL(sqlText);
        }

        /// <summary>
        /// Used by the batch delete and runs on its own database object.
        /// </summary>
        private static void Data_DeleteImage(int imageID)
        {
            var db = DataFactory.CreateDataBase();
            StringHelper sqlText = new StringHelper();
            sqlText.Append(" delete from T_Image ");
            sqlText.Append(" where ImageID=@ImageID ");
            db.AddInParam("ImageID", DbType.Int32, imageID);
            db.ExecSQL(sqlText);
        }

        /// <summary>
        /// Only NULL counts as no server here; an empty string does not.
        /// </summary>
        private static bool Data_IsMoveImages()
        {
            IDataBase db = DataFactory.CreateDataBase();
            StringHelper sqlText = new StringHelper();
            sqlText.Append(" select * from T_Image ");
            sqlText.Append(" where ImageServer is null");
            return db.HasData(sqlText);
        }

        /// <summary>
        /// There is no order by, so which 100 rows come back is left to the database.
        /// </summary>
        private static DataTable Data_GetTop100Images()
        {
            IDataBase db = DataFactory.CreateDataBase();
            StringHelper sqlText = new StringHelper();
            sqlText.Append(" select top 100 * from T_Image ");
            sqlText.Append(" where ImageServer is null");
            return db.GetDataTable(sqlText);
        }

        private static bool Data_IsClearImages(string imgServer)
        {
            IDataBase db = DataFactory.CreateDataBase();

            StringHelper sqlText = new StringHelper();
            sqlText.Append(" select * from T_DeletedImage ");
            if (ValidationHelper.IsNullOrEmpty(imgServer))
            {
                sqlText.Append(" where ImageServer is null or ImageServer='' ");
            }
            else
            {
                string[] servers = imgServer.Split(',');
                List<string> paramNames = new List<string>();
                for (int i = 0; i < servers.Length; i++)
                {
                    paramNames.Add("@ImageServer" + i);
                    db.AddInParam("ImageServer" + i, DbType.String, servers[i]);
                }
                sqlText.Append(" where ImageServer in ( {0} ) ", string.Join(",", paramNames.ToArray()));
            }

            return db.HasData(sqlText);
        }

        /// <summary>
        /// Uses the same filter as Data_IsClearImages; both must match or the existence check and
        /// the fetch in ClearDeletedImages disagree.
        /// </summary>
        private static DataTable Data_GetTop100DeletedImages(string imgServer)
        {
            IDataBase db = DataFactory.CreateDataBase();

            StringHelper sqlText = new StringHelper();
            sqlText.Append(" select top 100 * from T_DeletedImage ");
            if (ValidationHelper.IsNullOrEmpty(imgServer))
            {
                sqlText.Append(" where ImageServer is null or ImageServer='' ");
            }
            else
            {
                string[] servers = imgServer.Split(',');
                List<string> paramNames = new List<string>();
                for (int i = 0; i < servers.Length; i++)
                {
                    paramNames.Add("@ImageServer" + i);
                    db.AddInParam("ImageServer" + i, DbType.String, servers[i]);
                }
                sqlText.Append(" where ImageServer in ( {0} ) ", string.Join(",", paramNames.ToArray()));
            }

            return db.GetDataTable(sqlText);
        }

        /// <summary>
        /// Deletes one queued record by its DeletedImageID, on its own database object.
        /// </summary>
        private static void Data_ClearDeletedImage(int imageID)
        {
            var db = DataFactory.CreateDataBase();
            StringHelper sqlText = new StringHelper();
            sqlText.Append(" delete from T_DeletedImage ");
            sqlText.Append(" where DeletedImageID=@DeletedImageID ");
            db.AddInParam("DeletedImageID", DbType.Int32, imageID);
            db.ExecSQL(sqlText);
        }

        #endregion

        #region 调用辅助函数

        /// <summary>
        /// The name is checked before the path, and only the first failure adds a message.
        /// </summary>
        private bool IsValid()
        {
            if (ValidationHelper.IsNullOrEmpty(_imageName))
            {
                _errorMsg.Append("图片名称不能为空！");
                return false;
            }
            if (ValidationHelper.IsNullOrEmpty(_filePath))
            {
                _errorMsg.Append("图片相对路径不能为空！");
                return false;
            }
            return true;
        }

        private void LoadThumbImage()
        {
            this.Data_LoadThumbImage();
        }

        /// <summary>
        /// Maps one row onto an ImageInfo; FileSizeString is not filled from the database.
        /// </summary>
        private static ImageInfo Data_LoadParams(SafeDataReader reader)
        {
            return new ImageInfo()
            {
                ImageID = reader.GetInt32("ImageID"),
                ImageName = reader.GetString("ImageName"),
                ImageServer = reader.GetString("ImageServer"),
                FilePath = reader.GetString("FilePath"),
                Extension = reader.GetString("Extension"),
                FileSize = reader.GetInt64("FileSize"),
                Width = reader.GetInt32("Width"),
                Height = reader.GetInt32("Height"),
                Note = reader.GetString("Note"),
                SortID = reader.GetInt32("SortID"),
                OriginalImageID = reader.GetInt32("OriginalImageID")
            };
        }

        /// <summary>
        /// Binds the same parameter set for insert and update, including ImageID, which the insert
        /// does not use.
        /// </summary>
        private void Data_AddParams(IDataBase db, ImageInfo image)
        {
            db.AddInParam("ImageID", DbType.Int32, image.ImageID);
            db.AddInParam("ImageName", DbType.String, image.ImageName);
            db.AddInParam("ImageServer", DbType.String, image.ImageServer);
            db.AddInParam("FilePath", DbType.String, image.FilePath);
            db.AddInParam("Extension", DbType.String, image.Extension);
            db.AddInParam("FileSize", DbType.Int32, image.FileSize);
            db.AddInParam("Width", DbType.Int32, image.Width);
            db.AddInParam("Height", DbType.Int32, image.Height);
            // A non-positive parent id is bound as null, so originals are stored with no
            // OriginalImageID.
            if (image.OriginalImageID > 0)
            {
                db.AddInParam("OriginalImageID", DbType.Int32, image.OriginalImageID);
            }
            else
            {
                db.AddInParam("OriginalImageID", DbType.Int32, null);
            }
            db.AddInParam("Note", DbType.String, image.Note);
            db.AddInParam("SortID", DbType.Int32, image.SortID);
        }

        /// <summary>
        /// 强制重新加载原始图片实体
        /// </summary>
        /// <param name="imageID">图片编号</param>
        private void Load(int imageID)
        {
            // After the row and its thumbnails are loaded, their keys are recorded as the sizes an
            // update regenerates when no new sizes are requested.
            if (imageID <= 0)
            {
                return;
            }
            Load(Data_Load(imageID));
            LoadThumbImage();
            foreach (string key in _thumbImages.Keys)
            {
                _oldThumbImageSizeConfig.Add(key);//记录原有缩略图尺寸
            }
        }

        /// <summary>
        /// 强制重新加载图片实体
        /// </summary>
        /// <param name="image">图片实体</param>
        private void Load(ImageInfo image)
        {
            if (ValidationHelper.IsNullOrEmpty(image))
            {
                return;
            }

            // An id is taken only while the instance has none, so reloading with another image's
            // data never changes the identity of a loaded image.
            if (_imageID == 0 && image.ImageID > 0)
            {
                _imageID = image.ImageID;
            }
            _imageName = image.ImageName;
            _imageServer = image.ImageServer;
            _filePath = image.FilePath;
            _extension = image.Extension;
            _fileSize = image.FileSize;
            _fileSizeString = image.FileSizeString;
            _width = image.Width;
            _height = image.Height;
            _note = image.Note;
            _sortID = image.SortID;

            // The snapshot is reset on every load, so later name and path checks and the deletion
            // queue compare against the most recent load.
            _updateBeforeFilePath = _filePath;
            _updateBeforeImageName = _imageName;
            _updateBeforeImageServer = _imageServer;
        }

        private void Load(string filePath, string imageName)
        {
            // An empty path leaves the instance unchanged.
            if (ValidationHelper.IsNullOrEmpty(filePath))
            {
                return;
            }

            // The note, sort id and server are the caller's, not the file's, so they are kept.
            var image = new ImageInfo(filePath, imageName) { Note = _note, SortID = _sortID, ImageServer = _imageServer };
            this.Load(image);
        }


        #endregion
    }
}
