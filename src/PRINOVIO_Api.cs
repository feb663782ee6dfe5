/*
 * Wraps a few HTTP GET calls to a remote service and turns their plain-text replies into results.
 * Every public method builds a URL and hands it to TestWeb, which returns the response body, or an
 * empty string on a network or URL error. Each caller then reads that text as a count, a login
 * code or a raw value. XMLToDataTable turns XML text into its first table.
 */
using System;
using System.Text;
using System.Net;
using System.IO;
using System.Data;
using System.Web;
using System.Xml;

namespace SyvoRia
{
    public class PRINOVIO_API
    {
        public string GetNew()
        {
            string Aurl="update.vendor.example";
           
           // Returns the body of a fixed text file on the update host, or an empty string when the
           // request fails.
           string backinfo=  TestWeb("http://" + Aurl + "/AutoUpdate/prinovio-tool.txt");
            return backinfo;
        }
        /// <summary>
        /// 检查云端地址是否正确
        /// </summary>
        /// <param name="tpath"></param>
        /// <returns></returns>
        public bool API_Open(string tpath)
        {
            string backinfo = TestWeb("http://" + tpath + "/home/getcount");
            try
            {
                // The reply counts as valid only if it parses as an integer: 42 gives true, while
                // an empty body from a failed request or any non-numeric page gives false.
                Convert.ToInt32(backinfo);
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// 检查账户是否正确登录
        /// </summary>
        /// <param name="tpath"></param>
        /// <param name="username"></param>
        /// <param name="pwd"></param>
        /// <returns></returns>
        public string YzUser(string tpath, string username, string pwd)
        {
            // Both credentials are trimmed and URL-encoded into the query string; a null username
            // or pwd throws on Trim before any request is made.
            string Aurl = "/Frame/Frame.ashx?action=login&user_Account=" + HttpUtility.UrlEncode(username.Trim()) + "&userPwd=" + HttpUtility.UrlEncode(pwd.Trim());
            string backinfo = TestWeb("http://" + tpath + Aurl);
            // Reply code 3 means success and maps to go. Codes 1, 2, 4 and 6 map to specific
            // messages, and anything else, including an empty reply, maps to a generic login
            // error.
            if (backinfo == "3")
            {
                return "go";
            }
            else if (backinfo == "1")
            {
                return "验证码错误！";
            }
            else if (backinfo == "2")
            {
                return "账户被锁,联系管理员";
            }
            else if (backinfo == "4")
            {
                return "账户或密码有错误";
            }
            else if (backinfo == "6")
            {
                return "该用户已经登录";
            }
            else
            {
                return "登录错误！";
            }
        }
        //获取USERID
        public string GetUserID(string tpath,string user_Account)
        {
            string Aurl = "training.vendor.example";
            string backinfo = TestWeb("http://" + Aurl + "/Training/api.ashx?action=GetUserID&user_Account=" + HttpUtility.UrlEncode(user_Account));
            return backinfo;

        }
        /// <summary>
        /// 调用API关闭房间
        /// </summary>
        /// <param name="roomid"></param>
        /// <param name="userid"></param>
        /// <param name="lz"></param>
        /// <returns></returns>
        public string CloseRoom(string tpath,string roomid,string userid,string lz)
        {
           // No scheme is prepended here, so tpath must carry one; without it the URI cannot be
           // parsed and TestWeb answers with an empty string. The date parameter is the current
           // time on a 12-hour clock, so 14:05:09 gives 020509.
           string  CCurl = tpath + "/LiveTelecast/LiveInteractConfig.ashx?key=" + roomid + "&action=2&data=0&userid=" + userid + "&livetype=" + lz + "&date=" + System.DateTime.Now.ToString("hhmmss") + "";
           string createstream= TestWeb(CCurl);
           return createstream;
        }
        /// <summary>
        /// 调用webapi返回数据
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        private string TestWeb(string url)
        {
            string htmlStr = "";
            try
            {
                WebRequest request = WebRequest.Create(url);
                // The timeout is in milliseconds, so a server that stays silent for three seconds
                // ends in a WebException and an empty result.
                request.Timeout = 3000;
                WebResponse response = request.GetResponse();
                Stream streamReceive = response.GetResponseStream();
                StreamReader streamReader = new StreamReader(streamReceive, Encoding.UTF8);
                htmlStr = streamReader.ReadToEnd();
                //关闭资源
                streamReceive.Close();
                streamReader.Close();
            }
            catch (Exception ex) when (ex is WebException || ex is UriFormatException)
            {
                htmlStr = "";
            }
            return htmlStr;
        }
        /// <summary>
        /// 转换数据返回数据类型为datatable
        /// </summary>
        /// <param name="xmlData"></param>
        /// <returns></returns>
        private DataTable XMLToDataTable(string xmlData)
        {
            try
            {
                if (!string.IsNullOrEmpty(xmlData))
                {
                    DataSet ds = new DataSet();

                    XmlTextReader xmlReader = new XmlTextReader(new StringReader(xmlData));
                    xmlReader.XmlResolver = null;
                    ds.ReadXml(xmlReader);
                    // Only the first table is returned; XML that yields no table, is empty or
                    // fails to parse gives null.
                    if (ds.Tables.Count > 0)
                        return ds.Tables[0];
                }
                return null;
            }
            catch 
            {

                return null;
            }
            
        }
    }
}
