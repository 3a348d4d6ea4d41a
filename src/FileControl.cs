using System;
using System.Text;
using System.IO;
using System.Web;
using System.Data.SqlClient;
using System.Data.OleDb;

namespace GALDAVO
{
    /// <summary>
    /// Static helpers that map site-relative paths through the current request, so every method
    /// needs HttpContext.Current to be set.
    /// </summary>
    public class FileControl
    {
        public FileControl()
        {
        }

        /// <summary>
        /// 创建目录
        /// </summary>
        /// <param name="FolderPathName">目录路径</param>
        public static void CreateFolder(string FolderPathName)
        {
            // A blank or whitespace-only path does nothing; a null path throws at Trim.
            if (FolderPathName.Trim().Length > 0)
            {
                try
                {
                    string path = HttpContext.Current.Server.MapPath(FolderPathName);
                    // Creating an existing folder is skipped, so calling this twice is harmless.
                    if (!Directory.Exists(path))
                    { Directory.CreateDirectory(path); }
                }
                catch
                { throw; }
            }
        }
        /// <summary>
        /// 删除目录
        /// </summary>
        /// <param name="FolderPathName">目录路径</param>
        public static void DeleteFolder(string FolderPathName)
        {
            if (FolderPathName.Trim().Length > 0)
            {
                try
                {
                    string path = HttpContext.Current.Server.MapPath(FolderPathName);
                    // Deletes recursively with all contents; a missing folder is silently ignored.
                    if (Directory.Exists(path))
                    { Directory.Delete(path, true); }
                }
                catch
                { throw; }
            }
        }
        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="FilePathName">文件路径</param>
        public static void DeleteFile(string FilePathName)
        {
            try
            {
                System.IO.FileInfo NDeleteFile = new System.IO.FileInfo(HttpContext.Current.Server.MapPath(FilePathName));
                // FileInfo.Delete does not throw when the file is absent, so deleting twice is
                // harmless.
                NDeleteFile.Delete();
            }
            catch
            {
                throw;
            }
        }



        /// <summary>
        /// 创建文件
        /// </summary>
        /// <param name="FilePathName">文件路径</param>
        /// <param name="Cover">创建方式 True覆盖 False不覆盖</param>
        public static void CreateFile(string FilePathName, bool Cover)
        {
            try
            {
                //取文件名称用于得到文件所在目录
                string[] f1 = FilePathName.Split('/');
             

                //创建文件存放目录
                CreateFolder(FilePathName.Substring(0, FilePathName.Length - f1[f1.Length - 1].Length));
                // The folder is taken as everything up to the last "/", e.g. "~/a/b/c.txt" gives
                // "~/a/b/"; a path with no "/" gives "", so no folder is made.
                System.IO.FileInfo file1 = new System.IO.FileInfo(HttpContext.Current.Server.MapPath(FilePathName));
                if (!file1.Exists)
                { 
                    System.IO.FileStream fs1 = file1.Create();
                    fs1.Close();


                }
                else
                {
                    // When the file exists and Cover is false it is left untouched.
                    if (Cover)
                    {
                        DeleteFile(FilePathName);
                        System.IO.FileStream fs1 = file1.Create();
                        fs1.Close();

                    
                    }
                }

               

            }
            catch
            { throw; }
        }

        /// <summary>
        /// 创建文件并写入数据
        /// </summary>
        /// <param name="FilePathName">文件目录</param>
        /// <param name="WriteWord">写入的数据</param>
        /// <param name="Cover">是创建方式 True覆盖 False不覆盖</param>
        public static void WriteFileData(string FilePathName, string WriteWord, bool Cover)
        {
            try
            {
                if (Cover)
                { CreateFile(FilePathName, true); }

                string strFileData = WriteWord;
                // Opens the file as it stands; without Cover the file must already exist, and any
                // failure in this method is thrown to the caller.
                System.IO.FileStream file = new System.IO.FileStream(HttpContext.Current.Server.MapPath(FilePathName), FileMode.Open, FileAccess.ReadWrite);

                StreamReader sr = new StreamReader(file, System.Text.Encoding.Unicode);
                // The existing text is read first so that in append mode it can be written back
                // ahead of the new text.
                string CuStreamData = sr.ReadToEnd();
                // Rewinds to offset 0 before the writer is made, so it writes the byte-order mark
                // again; the combined text is never shorter than what was there, so no old bytes
                // are left behind.
                file.Seek(0, SeekOrigin.Begin);
                StreamWriter sw = new StreamWriter(file, System.Text.Encoding.Unicode);
                if (!Cover)
                { strFileData = CuStreamData + strFileData; }
                sw.Write(strFileData);
                sw.Close();
                sr.Close();
                file.Close();

            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 读取文件里面的数据
        /// </summary>
        /// <param name="FilePathName">文件目录</param>
        /// <returns>数据字符串</returns>
        public static string ReaderFileData(string FilePathName)
        {
            try
            {
                System.IO.FileStream file = new System.IO.FileStream(HttpContext.Current.Server.MapPath(FilePathName), FileMode.Open, FileAccess.Read);
                // Reads UTF-16 (Unicode), as WriteFileData writes.
                StreamReader sr = new StreamReader(file, System.Text.Encoding.Unicode);
                string CuStreamData = sr.ReadToEnd();
                sr.Close();
                file.Close();
                return CuStreamData;
            }
            catch
            {
                throw;
            }
        }


        /// <summary>
        /// 返回 DirectoryInfo 对象
        /// </summary>
        /// <param name="FilePathName">路径</param>
        /// <returns></returns>
        public static DirectoryInfo checkValidSessionPath(string FilePathName){
            try
            {
                DirectoryInfo dir = new DirectoryInfo(HttpContext.Current.Server.MapPath(FilePathName));
                return dir;
            }
            catch
            {
                throw;
            }
        }
    }
}
