/*
 * Tests the configuration, cookie, file and error-log helpers. Most of them run their code through
 * Site.Run, so that ~ paths map into Site.Dir and a Response exists, then check either the
 * returned string or the files on disk. The attribute below turns off parallel test runs, which
 * the single shared host, its one folder and the fixed SMTP port rely on.
 */
using System;
using System.IO;
using System.Web;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GALDAVO.Tests
{
    public class WebTests
    {
        [Fact]
        public void WebConfig_ReadsAppSetting_MissingKeyThrows()
        {
            // SiteName is not in the Web.config that Site writes, and this read runs outside
            // Site.Run, so the value is expected from the test project's own configuration. A
            // missing key is expected to throw rather than return null.
            Assert.Equal("GALDAVO test", WebConfig.getAppSettingKey("SiteName"));
            Assert.Throws<NullReferenceException>(() => WebConfig.getAppSettingKey("NoSuchKey"));
        }

        [Fact]
        public void WebConfig_ReadsConnectionString()
        {
            Assert.StartsWith("Data Source=127.0.0.1", WebConfig.getConnectionString("SqlConnString"));
        }

        [Fact]
        public void Cookie_Set_LastsFractionalDays()
        {
            // Half a day should put the expiry about 12 hours ahead, after rounding to whole
            // hours.
            Assert.Equal("True tom 12", Site.Run(() =>
            {
                bool set = Cookie.setCookie("user", "tom", 0.5);
                HttpCookie c = HttpContext.Current.Response.Cookies["user"];
                return set + " " + c.Value + " " + Math.Round((c.Expires - DateTime.Now).TotalHours);
            }));
        }

        [Fact]
        public void Cookie_Get_SentValueOrNullWhenAbsent()
        {
            // The cookie arrives as the request's Cookie header. A name that is not sent is
            // expected to give null.
            Assert.Equal("tom|True", Site.Run(() => Cookie.getCookie("user") + "|" + (Cookie.getCookie("none") == null), "user=tom"));
        }

        [Fact]
        public void Cookie_Delete_SendsItExpired()
        {
            Assert.Equal("True", Site.Run(() =>
            {
                Cookie.delCookie("user");
                // Deleting is expected to add a response cookie whose expiry is already past.
                return (HttpContext.Current.Response.Cookies["user"].Expires < DateTime.Now).ToString();
            }));
        }

        [Fact]
        public void FileControl_CreateFolder_BlankDoesNothingExistingIsNoError()
        {
            Site.Run(() =>
            {
                // A blank path is expected to be ignored, and creating the same folder twice must
                // not throw.
                FileControl.CreateFolder("  ");
                FileControl.CreateFolder("~/cf/a");
                FileControl.CreateFolder("~/cf/a");
                return "";
            });
            Assert.True(Directory.Exists(Path.Combine(Site.Dir, "cf/a")));
        }

        [Fact]
        public void FileControl_DeleteFolder_WithContents_MissingIsNoError()
        {
            Directory.CreateDirectory(Path.Combine(Site.Dir, "df/a/b"));
            File.WriteAllText(Path.Combine(Site.Dir, "df/a/b/c.txt"), "x");
            Site.Run(() =>
            {
                FileControl.DeleteFolder("~/df/a");
                // Deleting a folder that does not exist must not throw.
                FileControl.DeleteFolder("~/df/missing");
                return "";
            });
            Assert.False(Directory.Exists(Path.Combine(Site.Dir, "df/a")));
        }

        [Fact]
        public void FileControl_CreateFile_MakesFolder_CoverOrKeep()
        {
            string file = Path.Combine(Site.Dir, "cr/a/b.txt");
            // The first call creates both the folder and the file. With false, an existing file
            // keeps its content; with true it is emptied.
            Site.Run(() => { FileControl.CreateFile("~/cr/a/b.txt", false); return ""; });
            File.WriteAllText(file, "kept");
            Site.Run(() => { FileControl.CreateFile("~/cr/a/b.txt", false); return ""; });
            Assert.Equal("kept", File.ReadAllText(file));
            Site.Run(() => { FileControl.CreateFile("~/cr/a/b.txt", true); return ""; });
            Assert.Equal(0, new FileInfo(file).Length);
            // The folder cr already exists, so "~/cr/cr" becomes a file inside it. A path without
            // ~/ is also expected to resolve to the site root.
            Site.Run(() => { FileControl.CreateFile("~/cr/cr", false); FileControl.CreateFile("top.txt", false); return ""; });
            Assert.True(File.Exists(Path.Combine(Site.Dir, "cr/cr")) && File.Exists(Path.Combine(Site.Dir, "top.txt")));
        }

        [Fact]
        public void FileControl_DeleteFile()
        {
            Directory.CreateDirectory(Path.Combine(Site.Dir, "dl"));
            File.WriteAllText(Path.Combine(Site.Dir, "dl/a.txt"), "x");
            Site.Run(() => { FileControl.DeleteFile("~/dl/a.txt"); return ""; });
            Assert.False(File.Exists(Path.Combine(Site.Dir, "dl/a.txt")));
        }

        [Fact]
        public void FileControl_WriteFileData_OverwriteOrAppend()
        {
            Site.Run(() =>
            {
                // true overwrites, so "old" is replaced; false appends.
                FileControl.WriteFileData("~/wr/a.txt", "old", true);
                FileControl.WriteFileData("~/wr/a.txt", "hello", true);
                FileControl.WriteFileData("~/wr/a.txt", " world", false);
                return "";
            });
            Assert.Equal("hello world", File.ReadAllText(Path.Combine(Site.Dir, "wr/a.txt")));
            // Appending to a file that does not exist is expected to throw rather than create it.
            // The exception crosses back from the site's AppDomain.
            Assert.Throws<FileNotFoundException>(() => Site.Run(() => { FileControl.WriteFileData("~/wr/missing.txt", "lost", false); return ""; }));
        }

        [Fact]
        public void FileControl_ReaderFileData_ReadsBackWhatWriteFileDataWrote()
        {
            Assert.Equal("你好 world", Site.Run(() =>
            {
                // Chinese text must survive the write-then-read round trip, so both helpers must
                // agree on the encoding.
                FileControl.WriteFileData("~/rd/a/b.txt", "你好", true);
                FileControl.WriteFileData("~/rd/a/b.txt", " world", false);
                return FileControl.ReaderFileData("~/rd/a/b.txt");
            }));
        }

        [Fact]
        public void FileControl_checkValidSessionPath_GivesTheSiteFolder()
        {
            // FullName may end with a separator, so that is trimmed before the comparison.
            Assert.Equal(Path.Combine(Site.Dir, "f7"), Site.Run(() => FileControl.checkValidSessionPath("~/f7").FullName).TrimEnd('/'));
        }

        [Fact]
        public void Error_Record_AppendsDatedEntriesToTheSiteLog()
        {
            string log = Site.Run(() =>
            {
                Error.Record("first", "detail one");
                Error.Record("second", "detail two");
                return FileControl.ReaderFileData(Error.LogPath);
            });
            // Each entry is expected as a yyyy-MM-dd HH:mm:ss stamp, then the title and the
            // detail, with the second entry after the first.
            Assert.Matches(@"\d{4}-\d\d-\d\d \d\d:\d\d:\d\d first\s+detail one\s+.*second\s+detail two", log);
        }
    }
}
