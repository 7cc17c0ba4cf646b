/*
 * Writes two .resources files, App.en_GB and App.de_DE, into a fresh temporary directory before
 * each test and deletes the directory in Dispose. The tests then check key lookup, numbered
 * placeholder replacement and culture fallback against that directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Resources;
using ResourceMgr;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// KResourceMgr over .resources files written into a temporary directory other than Resources.
    /// </summary>
    public class KResourceMgrTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own uniquely named
        /// directory.
        /// </summary>
        private string m_strDir = Path.Combine(Path.GetTempPath(), "ResourceMgrTests" + Guid.NewGuid().ToString("N"));

        public KResourceMgrTests()
        {
            Directory.CreateDirectory(m_strDir);
            // Eleven placeholders check that %10 and %11 are replaced as whole numbers. With the
            // arguments a to k, "%10" must give "j", not "a0".
            fnWriteResources("App.en_GB", "Hello", "Args", "%1 %2 %3 %4 %5 %6 %7 %8 %9 %10 %11");
            fnWriteResources("App.de_DE", "Hallo", "Args", "");
        }

        public void Dispose()
        {
            Directory.Delete(m_strDir, true);
        }

        private void fnWriteResources(string strName, string strGreeting, string strKey, string strValue)
        {
            using (ResourceWriter objWriter = new ResourceWriter(Path.Combine(m_strDir, strName + ".resources")))
            {
                objWriter.AddResource("GREETING", strGreeting);
                objWriter.AddResource(strKey, strValue);
            }
        }

        [Fact]
        public void fnGetResourceString_LooksUpKeysAndReplacesArguments()
        {
            KResourceMgr objMgr = new KResourceMgr("App", "en_GB", m_strDir);
            Assert.Equal("Hello", objMgr.fnGetResourceString("GREETING"));
            // A key with no entry returns the key itself.
            Assert.Equal("MISSING", objMgr.fnGetResourceString("MISSING"));

            List<string> lstArguments = new List<string> { "a", "b", "c", "d", "e", "f", "g", "h", "i", "j", "k" };
            Assert.Equal("a b c d e f g h i j k", objMgr.fnGetResourceString("Args", lstArguments));
        }

        [Fact]
        public void CultureName_PinsGermanAndFallsBackToEnglishInSameDirectory()
        {
            KResourceMgr objMgr = new KResourceMgr("App", "en_GB", m_strDir);
            // "de-AT" reads back as "de_DE", the culture whose file exists.
            objMgr.CultureName = "de-AT";
            Assert.Equal("de_DE", objMgr.CultureName);
            Assert.Equal("Hallo", objMgr.fnGetResourceString("GREETING"));

            // With no French file, the lookup falls back to en_GB in the given directory, not in
            // Resources.
            objMgr.CultureName = "fr-FR";
            Assert.Equal("Hello", objMgr.fnGetResourceString("GREETING"));
        }
    }
}
