/*
 * Reads named values from the application's configuration: getAppSettingKey returns an appSettings
 * entry and getConnectionString returns a connection string.
 */
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace GALDAVO
{
    public class WebConfig
    {
        public static string getAppSettingKey(string Key)
        {
            // A missing key makes the indexer return null, so ToString throws
            // NullReferenceException.
            return System.Configuration.ConfigurationManager.AppSettings[Key].ToString();
        }

        public static string getConnectionString(string Name)
        {
            return System.Configuration.ConfigurationManager.ConnectionStrings[Name].ConnectionString ;
        }
    }
}
