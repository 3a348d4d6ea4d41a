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
        public void WebConfig_ReadsAppSettingAndConnectionString()
        {
            Assert.Equal("GALDAVO test", WebConfig.getAppSettingKey("SiteName"));
            Assert.StartsWith("Data Source=127.0.0.1", WebConfig.getConnectionString("SqlConnString"));
            Assert.Throws<NullReferenceException>(() => WebConfig.getAppSettingKey("NoSuchKey"));
        }

        [Fact]
        public void Cookie_SetGetDelete()
        {
            string set = Site.Run(() =>
            {
                Cookie.setCookie("user", "tom", 0.5);
                HttpCookie c = HttpContext.Current.Response.Cookies["user"];
                return c.Value + " " + Math.Round((c.Expires - DateTime.Now).TotalHours);
            });
            Assert.Equal("tom 12", set);
            Assert.Equal("tom|", Site.Run(() => Cookie.getCookie("user") + "|" + Cookie.getCookie("none"), "user=tom"));
            string del = Site.Run(() =>
            {
                Cookie.delCookie("user");
                return (HttpContext.Current.Response.Cookies["user"].Expires < DateTime.Now).ToString();
            });
            Assert.Equal("True", del);
        }

        [Fact]
        public void FileControl_FoldersAndFiles()
        {
            Site.Run(() =>
            {
                FileControl.CreateFolder("  ");
                FileControl.CreateFolder("~/f/a");
                FileControl.CreateFolder("~/f/a");
                FileControl.CreateFile("~/f/b/c.txt", false);
                return "";
            });
            Assert.True(Directory.Exists(Path.Combine(Site.Dir, "f/a")));
            Assert.True(File.Exists(Path.Combine(Site.Dir, "f/b/c.txt")));
            Assert.Equal(Path.Combine(Site.Dir, "f", "b"), Site.Run(() => FileControl.checkValidSessionPath("~/f/b").FullName).TrimEnd('/'));

            Assert.Equal("hello world|keep|new", Site.Run(() =>
            {
                FileControl.WriteFileData("~/f/b/c.txt", "hello", true);
                FileControl.WriteFileData("~/f/b/c.txt", " world", false);
                string first = FileControl.ReaderFileData("~/f/b/c.txt");
                FileControl.WriteFileData("~/f/b/d.txt", "keep", true);
                FileControl.CreateFile("~/f/b/d.txt", false);
                string kept = FileControl.ReaderFileData("~/f/b/d.txt");
                FileControl.WriteFileData("~/f/b/d.txt", "new", true);
                return first + "|" + kept + "|" + FileControl.ReaderFileData("~/f/b/d.txt");
            }));
            Site.Run(() => { FileControl.CreateFile("~/f/b/d.txt", true); return ""; });
            Assert.Equal(0, new FileInfo(Path.Combine(Site.Dir, "f/b/d.txt")).Length);

            Site.Run(() =>
            {
                FileControl.DeleteFile("~/f/b/c.txt");
                FileControl.DeleteFolder("~/f/a");
                FileControl.DeleteFolder("~/f/missing");
                return "";
            });
            Assert.False(File.Exists(Path.Combine(Site.Dir, "f/b/c.txt")));
            Assert.False(Directory.Exists(Path.Combine(Site.Dir, "f/a")));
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
            Assert.Matches(@"\d{4}-\d\d-\d\d \d\d:\d\d:\d\d first\s+detail one\s+.*second\s+detail two", log);
        }
    }
}
