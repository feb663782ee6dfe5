/*
 * Checks LanguageHelper.GetKey against the shipped Language.xml, copied to D:\Language.xml, and
 * checks GetMoneyStyle's format for two regions.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using SyvoRia;
using Xunit;

namespace SyvoRia.Tests
{
    /// <summary>Texts from the shipped Language.xml, and money by region.</summary>
    public class LanguageTests
    {
        [Fact]
        public void TextsAndMoney()
        {
            // Under Mono "D:\Language.xml" is a file of that name in the working directory.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Language.xml"), "D:\\Language.xml", true);
            Assert.Equal("账户或密码有错误", LanguageHelper.GetKey("login_wrong", "zh-cn"));
            Assert.Equal("Wrong account or password", LanguageHelper.GetKey("login_wrong", "en-ca"));
            // An unknown key gives an empty string.
            Assert.Equal("", LanguageHelper.GetKey("no_such_text", "en-ca"));
            // With no language given, the zh-cn text is expected.
            Assert.Equal("账户或密码有错误", LanguageHelper.GetKey("login_wrong"));
            // While the file is held open with FileShare.Read, GetKey is still expected to read
            // it.
            using (new FileStream("D:\\Language.xml", FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                Assert.Equal("Wrong account or password", LanguageHelper.GetKey("login_wrong", "en-ca"));
            }

            // The invariant culture makes the expected strings independent of the machine's
            // settings: en-ca groups thousands with two decimals, while zh-cn gives the plain
            // number.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            Assert.Equal("1,234,567.50", LanguageHelper.GetMoneyStyle(1234567.5m, "en-ca"));
            Assert.Equal("1234567.5", LanguageHelper.GetMoneyStyle(1234567.5m, "zh-cn"));
        }
    }
}
