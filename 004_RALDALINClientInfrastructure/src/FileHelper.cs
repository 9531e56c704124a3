/*
 * Static helpers built on System.IO that check, create, read, write, copy, move and delete files
 * and folders, and add entries to folder and file permission lists. The methods call one another.
 * Existence checks gate most operations, and GetDirectoryFromFilePath feeds CreateDirectory so
 * that writes, copies and moves build missing parent folders first. GetFileName supplies
 * destination names. Error handling differs by method: CreateFile, CopyTo and MoveToDirectory
 * swallow exceptions, while others pass them on. Text methods default to BaseInfo.DefaultEncoding.
 * One static lock serializes creating an empty file and appending text within the process.
 */
using System;
using System.Collections.Generic;
using System.Security.AccessControl;
using System.Text;
using System.IO;

namespace RALDALIN.Client.Infrastructure
{
    public class FileHelper
    {
        /// <summary>
        /// Shared by CreateFile(string) and AppendText so that, inside one process, creating an
        /// empty file and appending never run at the same time. The other writers in the class take
        /// no lock.
        /// </summary>
        private static readonly object _sync = new object();

        public static bool ExistDirectory(string directoryPath)
        {
            return Directory.Exists(directoryPath);
        }

        public static bool ExistFile(string filePath)
        {
            return File.Exists(filePath);
        }

        /// <summary>
        /// Checks files first, then subfolders, and returns false as soon as either exists. Any
        /// exception gives true, including the FileNotFoundException that GetFileNames raises for a
        /// missing folder. So a missing or unreadable folder counts as empty.
        /// </summary>
        public static bool IsEmptyDirectory(string directoryPath)
        {
            try
            {
                if (GetFileNames(directoryPath).Length > 0)
                {
                    return false;
                }
                if (GetDirectories(directoryPath).Length > 0)
                {
                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                return true;
            }
        }

        /// <summary>
        /// Searches the top folder only and returns true when at least one file matches
        /// searchPattern. A missing folder does not give false: GetFileNames throws
        /// FileNotFoundException, which reaches the caller.
        /// </summary>
        public static bool Contains(string directoryPath, string searchPattern)
        {
            try
            {
                string[] names = GetFileNames(directoryPath, searchPattern, false);
                if (names.Length == 0)
                {
                    return false;
                }
                return true;
            }
            catch (Exception objException)
            {
                throw objException;
            }
        }

        /// <summary>
        /// Works like the two-argument form, but isSearchChild true also searches every subfolder.
        /// For example, pattern *.log finds C:\a\x\y.log when searching C:\a.
        /// </summary>
        public static bool Contains(string directoryPath, string searchPattern, bool isSearchChild)
        {
            try
            {
                string[] names = GetFileNames(directoryPath, searchPattern, isSearchChild);
                if (names.Length == 0)
                {
                    return false;
                }
                return true;
            }
            catch (Exception objException)
            {
                throw objException;
            }
        }

        /// <summary>
        /// Null or empty paths are ignored. This matters because GetDirectoryFromFilePath returns
        /// an empty string for a bare file name. Existing folders are left alone.
        /// </summary>
        public static void CreateDirectory(string directoryPath)
        {
            if (ValidationHelper.IsNullOrEmpty(directoryPath))
            {
                return;
            }
            if (!ExistDirectory(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }
        }

        /// <summary>
        /// Creates an empty file after building missing parent folders. An existing file is not
        /// touched, and any failure is swallowed, so the caller never sees an error.
        /// </summary>
        public static void CreateFile(string filePath)
        {
            if (ValidationHelper.IsNullOrEmpty(filePath))
            {
                return;
            }
            try
            {
                if (!ExistFile(filePath))
                {
                    CreateDirectory(GetDirectoryFromFilePath(filePath));
                    // OpenOrCreate with an empty using block only creates the file and closes the
                    // handle at once. The lock keeps this from overlapping with AppendText.
                    lock (_sync) { using (FileStream objFile = new FileStream(filePath, FileMode.OpenOrCreate)) { } }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes buffer only when the file does not exist yet, so an existing file keeps its
        /// contents. Parent folders are not created here. Any exception, including one from a null
        /// buffer, is swallowed.
        /// </summary>
        public static void CreateFile(string filePath, byte[] buffer)
        {
            if (ValidationHelper.IsNullOrEmpty(filePath))
            {
                return;
            }
            try
            {
                if (!ExistFile(filePath))
                {
                    FileInfo objFileInfo = new FileInfo(filePath);
                    using (FileStream objFileStream = objFileInfo.Create())
                    {
                        objFileStream.Write(buffer, 0, buffer.Length);
                    }
                }
            }
            catch
            {
            }
        }

        public static void CreateFile(string filePath, string text)
        {
            CreateFile(filePath, text, BaseInfo.DefaultEncoding);
        }

        /// <summary>
        /// Writes text only when the path is new. An existing file is left unchanged rather than
        /// overwritten, because the truncating FileInfo.Create runs only for a missing file.
        /// Failures are swallowed.
        /// </summary>
        public static void CreateFile(string filePath, string text, Encoding encoding)
        {
            if (ValidationHelper.IsNullOrEmpty(filePath))
            {
                return;
            }
            try
            {
                if (!ExistFile(filePath))
                {
                    CreateDirectory(GetDirectoryFromFilePath(filePath));
                    FileInfo objFileInfo = new FileInfo(filePath);
                    using (FileStream objFileStream = objFileInfo.Create())
                    {
                        using (StreamWriter objStreamWriter = new StreamWriter(objFileStream, encoding))
                        {
                            objStreamWriter.Write(text);
                            objStreamWriter.Flush();
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Only an existing folder is handed to SysHelper.StartProcess; a missing one is ignored
        /// without error.
        /// </summary>
        public static void OpenDirectory(string directoryPath)
        {
            if(!ExistDirectory(directoryPath))
            {
                return;
            }
            SysHelper.StartProcess(directoryPath);
        }

        /// <summary>
        /// Only an existing file is handed to SysHelper.StartProcess; a missing one is ignored
        /// without error.
        /// </summary>
        public static void OpenFile(string filePath)
        {
            if (!ExistFile(filePath))
            {
                return;
            }
            SysHelper.StartProcess(filePath);
        }

        /// <summary>
        /// Returns everything up to and including the last separator. C:\a\b.txt gives C:\a\ and
        /// a/b.txt gives a/. A bare b.txt gives an empty string, because index -1 plus 1 is 0.
        /// </summary>
        public static string GetDirectoryFromFilePath(string filePath)
        {
            if (ValidationHelper.IsNullOrEmpty(filePath))
            {
                return string.Empty;
            }
            // A forward slash is looked for only when no backslash exists, so C:\a/b.txt gives C:\
            // rather than C:\a/.
            int index = filePath.LastIndexOf("\\");
            if (index < 0)
            {
                index = filePath.LastIndexOf("/");
            }
            return filePath.Substring(0, index + 1);
        }

        /// <summary>
        /// Counts lines by reading until ReadLine returns null, so text ending in a newline gains
        /// no extra empty line: "a\nb\n" counts 2. There is no existence check, so a missing file
        /// throws from the StreamReader constructor.
        /// </summary>
        public static int GetLineCount(string filePath)
        {
            using (StreamReader reader = new StreamReader(filePath))
            {
                int count = 0;
                while (true)
                {
                    string line = reader.ReadLine();
                    if (line == null)
                    {
                        break;
                    }
                    count++;
                }
                return count;
            }
        }

        /// <summary>
        /// A missing file gives an empty array. Empty lines are kept, and reading stops at the end
        /// of the file.
        /// </summary>
        public static string[] GetLines(string filePath, Encoding encoding)
        {
            if (!ExistFile(filePath))
            {
                return new string[] { };
            }
            List<string> items = new List<string>();
            try
            {
                using (StreamReader reader = new StreamReader(filePath, encoding))
                {
                    while (true)
                    {
                        string item = reader.ReadLine();
                        if (item == null)
                        {
                            break;
                        }
                        items.Add(item);
                    }
                    return items.ToArray();
                }
            }
            catch (Exception objException)
            {
                throw objException;
            }
        }

        /// <summary>
        /// 只读取文件内容为字符串
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static string GetString(string filePath, bool isReadLine = true)
        {
            // A missing file gives an empty string instead of an exception.
            if (!ExistFile(filePath))
            {
                return "";
            }
                        
            StringBuilder builder = new StringBuilder();
            try
            {
                using (StreamReader reader = new StreamReader(filePath,BaseInfo.DefaultEncoding))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // With isReadLine, each line is followed by Environment.NewLine, so
                        // "a\r\nb" becomes a, newline, b, newline, adding a trailing break the
                        // file may not have had. Without it, lines are joined directly, giving
                        // "ab".
                        if (isReadLine)
                            builder.AppendLine(line.ToString());
                        else
                            builder.Append(line.ToString());
                    }
                    return builder.ToString();
                }
            }
            catch (Exception objException)
            {
                throw objException;
            }

        }

        /// <summary>
        /// Reads the same way as the overload above, but with a caller-chosen encoding. A null
        /// encoding falls back to UTF-8, not to BaseInfo.DefaultEncoding.
        /// </summary>
        public static string GetString(string filePath, Encoding encoding, bool isReadLine = true)
        {
            if (!ExistFile(filePath))
            {
                return "";
            }

            StringBuilder builder = new StringBuilder();
            encoding = encoding == null ? Encoding.UTF8 : encoding;
            try
            {
                using (StreamReader reader = new StreamReader(filePath, encoding))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (isReadLine)
                            builder.AppendLine(line.ToString());
                        else
                            builder.Append(line.ToString());
                    }
                    return builder.ToString();
                }
            }
            catch (Exception objException)
            {
                throw objException;
            }

        }

        public static string[] GetLines(string filePath)
        {
            return GetLines(filePath, BaseInfo.DefaultEncoding);
        }

        /// <summary>
        /// Returns the length in bytes, or 0 for a missing file, so an empty file and a missing one
        /// look the same.
        /// </summary>
        public static long GetFileSize(string filePath)
        {
            if (!ExistFile(filePath))
            {
                return 0;
            }
            FileInfo objFileInfo = new FileInfo(filePath);
            return objFileInfo.Length;
        }

        public static string GetFileSizeString(string filePath)
        {           
            return GetFileSizeString(GetFileSize(filePath));
        }

        public static string GetFileSizeString(long fileSize)
        {
            string str = string.Empty;
            if (fileSize > 1024 * 1024 * 1024)
            {
                str = ConvertHelper.ToDouble(fileSize / 1024.0 / 1024 / 1024, 2) + " G";
            }
            else if (fileSize > 1024 * 1024)
            {
                str = ConvertHelper.ToDouble(fileSize / 1024.0 / 1024, 2) + " M";
            }
            else if (fileSize > 1024)
            {
                str = ConvertHelper.ToDouble(fileSize / 1024.0, 2) + " K";
            }
            else
            {
                str = fileSize.ToString();
            }
            return str;
        }

        /// <summary>
        /// 文件的大小变成KB这个单位的值
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static double GetFileSizeByKB(string filePath)
        {
            return ConvertHelper.ToDouble(ConvertHelper.ToDouble(GetFileSize(filePath)) / 1024, 1);
        }

        /// <summary>
        /// 文件的大小变成MB这个单位的值
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static double GetFileSizeByMB(string filePath)
        {
            // Divides the byte count by 1024 twice, so 3145728 bytes gives 3.
            return ConvertHelper.ToDouble(ConvertHelper.ToDouble(GetFileSize(filePath)) / 1024 / 1024, 1);
        }

        /// <summary>
        /// Returns the full paths of files in the top folder only. A missing folder raises
        /// FileNotFoundException, not DirectoryNotFoundException.
        /// </summary>
        public static string[] GetFileNames(string directoryPath)
        {
            if (!ExistDirectory(directoryPath))
            {
                throw new FileNotFoundException();
            }
            return Directory.GetFiles(directoryPath);
        }

        /// <summary>
        /// The missing-folder check runs first, so this overload raises the same
        /// FileNotFoundException as the one-argument form. isSearchChild then chooses between
        /// AllDirectories and TopDirectoryOnly.
        /// </summary>
        public static string[] GetFileNames(string directoryPath, string searchPattern, bool isSearchChild)
        {
            if (!ExistDirectory(directoryPath))
            {
                throw new FileNotFoundException();
            }
            try
            {
                if (isSearchChild)
                {
                    return Directory.GetFiles(directoryPath, searchPattern, SearchOption.AllDirectories);
                }
                return Directory.GetFiles(directoryPath, searchPattern, SearchOption.TopDirectoryOnly);
            }
            catch (IOException ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns the full paths of immediate subfolders. There is no existence check, so a
        /// missing folder raises whatever Directory.GetDirectories throws.
        /// </summary>
        public static string[] GetDirectories(string directoryPath)
        {
            try
            {
                return Directory.GetDirectories(directoryPath);
            }
            catch (IOException ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Matches subfolder names against searchPattern and descends through every level when
        /// isSearchChild is true.
        /// </summary>
        public static string[] GetDirectories(string directoryPath, string searchPattern, bool isSearchChild)
        {
            try
            {
                if (isSearchChild)
                {
                    return Directory.GetDirectories(directoryPath, searchPattern, SearchOption.AllDirectories);
                }
                return Directory.GetDirectories(directoryPath, searchPattern, SearchOption.TopDirectoryOnly);
            }
            catch (IOException ex)
            {
                throw ex;
            }
        }

        public static void WriteText(string filePath, string text)
        {
            WriteText(filePath, text, BaseInfo.DefaultEncoding);
        }

        /// <summary>
        /// File.WriteAllText creates or overwrites the file but does not create parent folders.
        /// </summary>
        public static void WriteText(string filePath, string text, Encoding encoding)
        {
            File.WriteAllText(filePath, text, encoding);
        }

        /// <summary>
        /// Appends text encoded with the default encoding. FileMode.Append creates a missing file,
        /// and GetBytes adds no byte order mark, so repeated appends join without extra bytes.
        /// Errors reach the caller.
        /// </summary>
        public static void AppendText(string filePath, string text)
        {
            try
            {
             
                // Uses the same lock object as CreateFile, so appends from several threads of this
                // process are written one at a time.
                lock (_sync)
                {
                    using (FileStream fs = new FileStream(filePath, FileMode.Append, FileAccess.Write))
                    {
                        var bytes = BaseInfo.DefaultEncoding.GetBytes(text);
                        fs.Write(bytes, 0, bytes.Length);
                    }
                }
            }
            catch (Exception e)
            {

                throw e;
            }
        }

        /// <summary>
        /// Copies over any existing destination after creating its parent folders. A missing source
        /// or any copy error is ignored.
        /// </summary>
        public static void CopyTo(string sourceFilePath, string destFilePath)
        {
            if (!ExistFile(sourceFilePath))
            {
                return;
            }
            try
            {
                CreateDirectory(GetDirectoryFromFilePath(destFilePath));
                FileInfo sourceFile = new FileInfo(sourceFilePath);
                sourceFile.CopyTo(destFilePath, true);
            }
            catch
            {
            }
        }

        /// <summary>
        /// 返回路径下子目录个数,不包含子目录下的目录
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static int GetDirectoryCount(string path)
        {
            // Creates only the parent part of path. For C:\a\b that is C:\a\, so a missing b still
            // makes GetDirectories throw. C:\a\b\ with a trailing separator is itself created and
            // counts 0.
            CreateDirectory(GetDirectoryFromFilePath(path));
            DirectoryInfo dirInfo = new DirectoryInfo(path);
            return dirInfo.GetDirectories().Length;
        }

        /// <summary>
        /// Moves the file into the folder under its own name, replacing any file of that name. The
        /// existing file is deleted first because File.Move fails when the target exists. A missing
        /// source or any error leaves things as they are.
        /// </summary>
        public static void MoveToDirectory(string sourceFilePath, string descDirectoryPath)
        {
            if (!ExistFile(sourceFilePath))
            {
                return;
            }
            try
            {
                string destName = GetFileName(sourceFilePath);
                CreateDirectory(descDirectoryPath);
                if (ExistFile(descDirectoryPath + @"\" + destName))
                {
                    DeleteFile(descDirectoryPath + @"\" + destName);
                }
                string newDestDirectoryPath;
                // Adds a backslash only when the folder path lacks one, so C:\d and C:\d\ both
                // give C:\d\x.txt.
                if(!descDirectoryPath.EndsWith("\\"))
                {
                    newDestDirectoryPath = descDirectoryPath + @"\" + destName;
                }
                else
                {
                    newDestDirectoryPath = descDirectoryPath +  destName;
                }
                File.Move(sourceFilePath, newDestDirectoryPath);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Unlike MoveToDirectory, this removes no existing destination and passes failures on.
        /// File.Move therefore raises an IOException when descFilePath already exists.
        /// </summary>
        public static void Move(string sourceFilePath, string descFilePath)
        {
            if (!ExistFile(sourceFilePath))
            {
                return;
            }
            try
            {
                CreateDirectory(GetDirectoryFromFilePath(descFilePath));
                File.Move(sourceFilePath, descFilePath);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Copies the file into the folder under its own name, creating the folder as needed.
        /// Errors reach the caller, and with overwrite false an existing target raises an
        /// IOException.
        /// </summary>
        public static void CopyToDirectory(string sourceFilePath, string descDirectoryPath, bool overwrite = true)
        {
            if (!ExistFile(sourceFilePath))
            {
                return;
            }
            try
            {
                string destName = GetFileName(sourceFilePath);
                CreateDirectory(descDirectoryPath);
                string newDestDirectoryPath;
                if (!descDirectoryPath.EndsWith("\\"))
                {
                    newDestDirectoryPath = descDirectoryPath + @"\" + destName;
                }
                else
                {
                    newDestDirectoryPath = descDirectoryPath  + destName;
                }
                File.Copy(sourceFilePath, newDestDirectoryPath, overwrite);
            }
            catch
            {
                throw;
            }
        }

        //拷贝整个目录到另一个目录下
        public static void CopyAllToDirectory(string sourceDirectoryPath, string descDirectoryPath, bool overwrite = true)
        {
            // A missing source folder copies nothing.
            if (!ExistDirectory(sourceDirectoryPath))
            {
                return;
            }
            try
            {
                //拷贝文件
                DirectoryInfo dir = new DirectoryInfo(sourceDirectoryPath);
                // Files at this level go straight into descDirectoryPath. CopyToDirectory creates
                // that folder only on first use, so a source branch with no files below it
                // produces no destination folder.
                foreach (FileInfo item in dir.GetFiles())
                {
                    CopyToDirectory(item.FullName, descDirectoryPath, true);
                }

                //递归拷贝子目录下的文件

                DirectoryInfo[] dirs = dir.GetDirectories();
                for (int i = 0; i < dirs.Length; i++)
                {
                    // Each subfolder maps to descDirectoryPath\name and is copied by recursion, so
                    // src\x\y.txt lands in dest\x\y.txt.
                    string tempFile = descDirectoryPath + "\\" + dirs[i].Name;
                    CopyAllToDirectory(dirs[i].FullName, tempFile, true);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Reads from the current position into a buffer sized by Length, so the stream must
        /// support seeking. The stream is closed in every case, and the caller cannot use it
        /// afterwards.
        /// </summary>
        public static byte[] StreamToBytes(Stream stream)
        {            
            try
            {
                byte[] buffer = new byte[stream.Length];
                stream.Read(buffer, 0, ConvertHelper.ToInt32(stream.Length));
                return buffer;
            }
            catch (Exception objException)
            {
                throw objException;
            }
            finally
            {
                stream.Close();
            }                       
        }

        public static byte[] FileToBytes(string filePath)
        {
            // The size comes from GetFileSize and is cast to int. A missing file gives length 0,
            // and FileMode.Open below then throws FileNotFoundException.
            int length = (int)GetFileSize(filePath);
            byte[] buffer = new byte[length];
            FileInfo objFileInfo = new FileInfo(filePath);
            using (FileStream objFileStream = objFileInfo.Open(FileMode.Open))
            {
                objFileStream.Read(buffer, 0, length);
                return buffer;
            }
        }

        public static string FileToString(string filePath)
        {
            return FileToString(filePath, BaseInfo.DefaultEncoding);
        }

        public static string FileToString(string filePath, Encoding encoding)
        {
            // A missing file gives an empty string. Otherwise the whole file is read, and the
            // reader is closed even when reading fails.
            if (!ExistFile(filePath))
            {
                return string.Empty;
            }
            StreamReader objReader = new StreamReader(filePath, encoding);
            try
            {
                return objReader.ReadToEnd();
            }
            catch (Exception objException)
            {
                throw objException;
            }
            finally
            {
                objReader.Close();
            }
        }

        /// <summary>
        /// Turns forward slashes into backslashes and returns the text after the last one, so
        /// C:/a/b.txt gives b.txt. A separator only at index 0 does not count, so \b.txt is
        /// returned unchanged.
        /// </summary>
        public static string GetFileName(string filePath)
        {
            if (ValidationHelper.IsNullOrEmpty(filePath))
            {
                return string.Empty;
            }
            filePath = filePath.Replace("/", "\\");
            if (filePath.LastIndexOf("\\") > 0)
            {
                int index = filePath.LastIndexOf("\\");
                return filePath.Substring(index + 1, filePath.Length - index - 1);
            }
            return filePath;
        }

        /// <summary>
        /// Strips the last extension, so a.tar.gz gives a.tar. A name with no dot, or one that
        /// starts with a dot such as .gitignore, gives an empty string rather than the name.
        /// </summary>
        public static string GetFileNameNoExtension(string filePath)
        {
            string str = GetFileName(filePath);
            if (str.IndexOf(".") > 0)
            {
                return str.Substring(0, str.LastIndexOf('.'));
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the text after the last dot, without the dot, so a.tar.gz gives gz. Names with
        /// no dot or a leading dot give an empty string, as in GetFileNameNoExtension.
        /// </summary>
        public static string GetExtension(string filePath)
        {
            string str = GetFileName(filePath);
            if (str.IndexOf(".") > 0)
            {
                return str.Substring(str.LastIndexOf('.') + 1);
            }
            return string.Empty;
        }

        /// <summary>
        /// Deletes every file, then every subfolder with its contents, but keeps directoryPath
        /// itself. A missing folder is ignored.
        /// </summary>
        public static void ClearDirectory(string directoryPath)
        {
            if (ExistDirectory(directoryPath))
            {
                string[] fileNames = GetFileNames(directoryPath);
                string tempFileName = string.Empty;
                for (int iLoop = 0; iLoop <= fileNames.Length - 1; iLoop++)
                {
                    tempFileName = fileNames[iLoop];
                    DeleteFile(tempFileName);
                }
                string[] names = GetDirectories(directoryPath);
                string tempName = string.Empty;
                for (int iLoop = 0; iLoop <= names.Length - 1; iLoop++)
                {
                    tempName = names[iLoop];
                    DeleteDirectory(tempName);
                }
            }
        }

        /// <summary>
        /// Empties a file by deleting and recreating it. File.Delete does not throw for a missing
        /// file in an existing folder, so this also creates a file that was not there.
        /// </summary>
        public static void ClearFile(string filePath)
        {
            File.Delete(filePath);
            CreateFile(filePath);
        }

        public static void DeleteFile(string filePath)
        {
            if (ExistFile(filePath))
            {
                File.Delete(filePath);
            }
        }

        /// <summary>
        /// Deletes the folder with all its contents; a missing folder is ignored.
        /// </summary>
        public static void DeleteDirectory(string directoryPath)
        {
            if (ExistDirectory(directoryPath))
            {
                Directory.Delete(directoryPath, true);
            }
        }

        public static Stream GetStream(string filePath)
        {
            if (ExistFile(filePath))
            {
                // FileMode.Open with default read-write access. The caller owns the returned
                // stream and must dispose it. A missing file gives null.
                return new FileStream(filePath, FileMode.Open);
            }
            return null;
        }

        public static List<string> GetUserList()
        {
            // For a base directory C:\app\bin\ with its trailing separator, GetParent yields
            // C:\app\bin and Parent yields C:\app. Users are then read from C:\app\App_Data\User.
            string UserDirectory = System.IO.Path.Combine(System.IO.Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName, "App_Data", "User");
            List<string> userList = new List<string>();
            if (ExistDirectory(UserDirectory))
            {
                var dirList = GetDirectories(UserDirectory);
                for (int i = 0; i < dirList.Length; i++)
                {
                    // GetFileName keeps the last path segment, so each subfolder name becomes one
                    // entry.
                    userList.Add(GetFileName(dirList[i]));
                }
            }
            return userList;
        }


        /// <summary>
        /// Adds Allow Modify (read, write and delete, not permission or owner changes) entries for
        /// Everyone and Users to the file's existing ACL, keeping the entries already there. The
        /// caller needs the right to change the file's permissions.
        /// </summary>
        public static void AddSecurityControll2File(string filePath)
        {
            //获取文件信息
            FileInfo fileInfo = new FileInfo(filePath);
            //获得该文件的访问权限
            System.Security.AccessControl.FileSecurity fileSecurity = fileInfo.GetAccessControl();
            //添加ereryone用户组的访问权限规则 修改权限
            fileSecurity.AddAccessRule(new FileSystemAccessRule("Everyone", FileSystemRights.Modify, AccessControlType.Allow));

            //添加Users用户组的访问权限规则 修改权限
            fileSecurity.AddAccessRule(new FileSystemAccessRule("Users", FileSystemRights.Modify, AccessControlType.Allow));
            //设置访问权限
            fileInfo.SetAccessControl(fileSecurity);
        }

        /// <summary>
        /// Adds Allow Modify entries for Everyone and Users to the folder's existing ACL, then
        /// writes the ACL back. The caller needs the right to change the folder's permissions.
        /// </summary>
        public static void AddSecurityControll2Folder(string dirPath)
        {
            //文件夹
            DirectoryInfo dir1 = new DirectoryInfo(dirPath);
            System.Security.AccessControl.DirectorySecurity dirSecurity = dir1.GetAccessControl(AccessControlSections.All);

            // With no inheritance flags the rules apply to the folder itself only.
            InheritanceFlags iFlags = InheritanceFlags.None;

            //添加ereryone用户组的访问权限规则 修改权限
            FileSystemAccessRule rule = new FileSystemAccessRule("Everyone", FileSystemRights.Modify, iFlags, PropagationFlags.None, AccessControlType.Allow);

            //添加Users用户组的访问权限规则 修改权限
            FileSystemAccessRule rule2 = new FileSystemAccessRule("Users", FileSystemRights.Modify, iFlags, PropagationFlags.None, AccessControlType.Allow);
            bool rval;
            // Add merges the rule into existing entries for the same identity instead of replacing
            // them. rval reports success and is overwritten by the second call.
            dirSecurity.ModifyAccessRule(AccessControlModification.Add, rule, out rval);
            dirSecurity.ModifyAccessRule(AccessControlModification.Add, rule2, out rval);

            //设置访问权限
            dir1.SetAccessControl(dirSecurity);
        }

        /// <summary>
        /// Reads the folder's ACL and writes it back unchanged.
        /// </summary>
        public static void AddSecurityControllFolder(string dirPath)
        {
            //文件夹
            DirectoryInfo dir1 = new DirectoryInfo(dirPath);
            System.Security.AccessControl.DirectorySecurity dirSecurity = dir1.GetAccessControl();

            //设置访问权限
            dir1.SetAccessControl(dirSecurity);
        }
    }
}
