/*
 * Reads, writes and expires cookies on the current HTTP request and response. setCookie and
 * delCookie catch any exception and return false instead of throwing, while getCookie returns null
 * when the request has no cookie of that name.
 */
using System;
using System.Web;

namespace GALDAVO
{
    public class Cookie
    {
        /// <summary>
        /// 写入Cookie
        /// </summary>
        /// <param name="strName">名称</param>
        /// <param name="strValue">值</param>
        /// <param name="strDay">周期时间</param>
        public static bool setCookie(string strName, string strValue, double strDay)
        {
            try
            {
                HttpCookie Cookie = new HttpCookie(strName);
                // strDay counts days from now and may be fractional: 0.5 expires the cookie in
                // twelve hours.
                Cookie.Expires = DateTime.Now.AddDays(strDay);
                Cookie.Value = strValue;
                HttpContext.Current.Response.Cookies.Add(Cookie);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 得到Cookie的值
        /// </summary>
        /// <param name="strName">名称</param>
        /// <returns></returns>
        public static string getCookie(string strName)
        {
            HttpCookie Cookie = HttpContext.Current.Request.Cookies[strName];
            if (Cookie != null)
            {
                return Cookie.Value.ToString();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 清除指定Cookie
        /// </summary>
        /// <param name="strName">Cookie名称</param>
        public static bool delCookie(string strName)
        {
            try
            {
                HttpCookie Cookie = new HttpCookie(strName);
                // A cookie of the same name with an expiry in the past tells the browser to drop
                // it; the current request still carries the old cookie.
                Cookie.Expires = DateTime.Now.AddDays(-1);
                HttpContext.Current.Response.Cookies.Add(Cookie);
                return true;
            }
            catch
            {
                return false;
            }
        }

    }
}
