/*
 * Looks up translated strings in an XML language table and formats money amounts by region. GetKey
 * reads the whole XML file on every call through CXmlToDataSet, which loads it into a DataSet. It
 * then filters the first table by the name column and returns the cell in the chosen language
 * column. Any failure on that path, such as a missing file, row or column, ends as an empty
 * string.
 */
using System;
using System.Linq;
using System.IO;
using System.Data;
using System.Xml;
using Microsoft.Win32;

namespace SyvoRia
{
    public class LanguageHelper
    {
        static int lvv = 0;//判断有没有在操作
        /// <summary>
        /// 获取某语言中的某个值
        /// </summary>
        /// <param name="keyname">语言中的键名称</param>
        /// <param name="lgname">语言名称</param>
        /// <returns>键名称返回的值</returns>
        public static string GetKey(string keyname, string lgname = "")
        {
            try
            {
                DataSet dslg = CXmlToDataSet();
                string data = "";
                if (dslg != null)
                {
                    // Single quotes are doubled so the key stays one literal in the filter
                    // expression; a key O'Neil becomes name='O''Neil'.
                    DataRow[] dr = dslg.Tables[0].Select("name='" + (keyname ?? "").Replace("'", "''") + "'");
                    if (dr != null && dr.Length > 0)
                    {
                        // An empty lgname picks the zh-cn column; a language with no such column
                        // throws, and the catch returns an empty string. Appending an empty string
                        // turns a DBNull cell into an empty string.
                        data = dr[0][lgname == "" ? "zh-cn" : lgname] + "";
                    }
                    else
                    {
                        data = "";
                    }
                }
                lvv = 0;
                return data;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// 获取要显示的钱式格式
        /// </summary>
        /// <param name="money">钱数</param>
        /// <param name="lgname">地区平台名称</param>
        /// <returns></returns>
        public static string GetMoneyStyle(decimal money, string lgname = "")
        {
            string backmoney = "";
            try
            {
                if (lgname == "en-ca")
                {
                    // The N format groups thousands and uses the current culture's default
                    // decimals, so 1234.5 gives 1,234.50 under an English culture; every other
                    // region gets the plain ToString form.
                    backmoney = money.ToString("N");
                }
                else
                {
                    backmoney = money.ToString();
                }
            }
            catch
            {
                backmoney = "0";
            }
            return backmoney;
        }

        #region ***XML转DataSet
        /// <summary>
        /// XML转DataSet
        /// </summary>
        /// <returns></returns>
        public static DataSet CXmlToDataSet()
        {
            string path =  "D:\\Language.xml";
            FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            StreamReader FileToRead = new StreamReader(fs);
            FileToRead.BaseStream.Seek(0, System.IO.SeekOrigin.Begin);
            string FileContent = FileToRead.ReadToEnd();
            FileToRead.Close();
            FileToRead.Dispose();
            fs.Close();
            fs.Dispose();
            return CXmlToDataSet(FileContent);
        }
        private static DataSet CXmlToDataSet(string xmlStr)
        {
            // Empty content yields null, which GetKey treats as no data and answers with an empty
            // string.
            if (!string.IsNullOrEmpty(xmlStr))
            {
                StringReader strSR = null;
                XmlTextReader xmlSR = null;
                try
                {
                    DataSet ds = new DataSet();
                    strSR = new StringReader(xmlStr);
                    xmlSR = new XmlTextReader(strSR);
                    // Clearing the resolver stops the reader from fetching external resources that
                    // the XML refers to.
                    xmlSR.XmlResolver = null;
                    ds.ReadXml(xmlSR);
                    return ds;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    if (xmlSR != null)
                    {
                        xmlSR.Close();
                        strSR.Close();
                        strSR.Dispose();
                    }
                }
            }
            return null;
        }
        #endregion

    }
}
