/*
 * Writes one timestamped error entry to a fixed log file, making sure the file exists before each
 * write.
 */
using System;

namespace GALDAVO
{
    /// <summary>
    /// 错误日志：把错误写入网站的日志文件，路径经当前请求映射，所以需要 HttpContext.Current。
    /// </summary>
    public class Error
    {
        /// <summary>
        /// 日志文件的站点路径，目录和文件在第一次记录时创建
        /// </summary>
        public const string LogPath = "~/Log/Error.txt";

        /// <summary>
        /// 记录错误
        /// </summary>
        /// <param name="title">标题</param>
        /// <param name="detail">详细内容</param>
        public static void Record(string title, string detail)
        {
            FileControl.CreateFile(LogPath, false);
            // Each entry is a local 24-hour timestamp, a space and the title, then the detail on
            // the next line; both lines end with a newline so consecutive entries stay separate.
            FileControl.WriteFileData(LogPath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + title
                + Environment.NewLine + detail + Environment.NewLine, false);
        }
    }
}
