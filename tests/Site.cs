/*
 * Builds the hosted site on first use. It copies every assembly from the test folder into bin,
 * writes a Web.config that points SMTP at SmtpPort, and creates the host that all later calls
 * reuse. Run forwards the page delegate to that host, and Request sets a fresh HttpContext around
 * it in the site's AppDomain.
 */
using System;
using System.IO;
using System.Web;
using System.Web.Hosting;

namespace GALDAVO.Tests
{
    /// <summary>
    /// A site in a temporary folder, hosted by ASP.NET in its own AppDomain: page code passed to Run
    /// executes inside a real request, with the given Cookie header.
    /// </summary>
    public class Site : MarshalByRefObject
    {
        public const int SmtpPort = 2525;
        /// <summary>
        /// One new folder per test process. Tests also read and write files in it directly from
        /// outside the site.
        /// </summary>
        public static readonly string Dir = Path.Combine(Path.GetTempPath(), "galdavo-site-" + Guid.NewGuid().ToString("N"));
        private static Site host;

        public static string Run(Func<string> page, string cookie = null)
        {
            if (host == null)
            {
                Directory.CreateDirectory(Path.Combine(Dir, "bin"));
                foreach (string dll in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
                    File.Copy(dll, Path.Combine(Dir, "bin", Path.GetFileName(dll)));
                File.WriteAllText(Path.Combine(Dir, "Web.config"), "<configuration><system.net><mailSettings><smtp>"
                    + "<network port=\"" + SmtpPort + "\" /></smtp></mailSettings></system.net></configuration>");
                // Site derives from MarshalByRefObject, so host is a proxy to the instance created
                // in the site's AppDomain.
                host = (Site)ApplicationHost.CreateApplicationHost(typeof(Site), "/", Dir);
            }
            return host.Request(page, cookie);
        }

        public string Request(Func<string> page, string cookie)
        {
            HttpContext.Current = new HttpContext(new Worker(cookie));
            try { return page(); }
            finally { HttpContext.Current = null; }
        }

        /// <summary>
        /// Returning null gives the proxy an unlimited lease, so it does not expire during a long
        /// test run.
        /// </summary>
        public override object InitializeLifetimeService() { return null; }

        private class Worker : SimpleWorkerRequest
        {
            private readonly string cookie;
            public Worker(string cookie) : base("x.aspx", "", new StringWriter()) { this.cookie = cookie; }
            public override string GetKnownRequestHeader(int index)
            {
                // Only the Cookie header is replaced; a null cookie means the request has none.
                return index == HeaderCookie ? cookie : base.GetKnownRequestHeader(index);
            }
        }
    }
}
