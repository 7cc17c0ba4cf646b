using System;
using System.Collections.Generic;
using System.Resources;
namespace ResourceMgr
{
    public class KResourceMgr
    {
        private String m_strCultureName;
        private ResourceManager m_objResourceMgr;

        public KResourceMgr(string strApplicationName, string strCultureName = "en_GB",string strDir = "Resources")
        {
            m_strApplicationName = strApplicationName;
            try
            {
                if ("" != strCultureName.Trim())
                {
                    this.m_strCultureName = strCultureName;
                }
                else
                {
                    this.m_strCultureName = "en_GB";
                }
                this.m_strResourceDir = strDir;
                this.fnUpdateCulture();
            }
            catch (Exception) // this should never fail - if it does, there is a terrible bug
            {
                throw;
            }
        }
        public String fnGetResourceString(String strKey, List<String> lstArguments)
        {
            String strRetVal = "";
            try
            {
                strRetVal = m_objResourceMgr.GetString(strKey);
                if (null == strRetVal)
                {
                    strRetVal = strKey;
                }
                if ((null != lstArguments) && (lstArguments.Count > 0))
                {
                    for (int nIndex = lstArguments.Count - 1; nIndex >= 0; --nIndex)
                    { // Cause finger style substitution %1 %2 %3 e.g. file not found
                        // Placeholders are replaced from the highest number down, so "%10" is
                        // replaced before "%1" could match its start.
                        strRetVal = strRetVal.Replace("%" + (nIndex + 1), lstArguments[nIndex]);
                    }
                }
            }
            catch (Exception) { }
            // A missing key returns the key itself, as in the single-key overload.
            return strRetVal;
        }
        public String fnGetResourceString(String strKey)
        {
            String strRetVal = "";
            try
            {
                strRetVal = m_objResourceMgr.GetString(strKey);
            }
            catch 
            {
                strRetVal = strKey;
            }
            // A missing key, a null result, or an empty string all return the key itself.
            if (null == strRetVal)
            {
                strRetVal = strKey;
            }
            if ("" == strRetVal)
            {
                strRetVal = strKey;
            }
            return strRetVal;
        }
        private String m_strApplicationName = "";
        private String m_strResourceDir = "Resources";
        public String CultureName
        {
            get
            {
                return this.m_strCultureName;
            }
            set
            {
                this.m_strCultureName = value;
                this.fnUpdateCulture();
            }
        }
        private void fnUpdateCulture()
        {
            if (null != m_objResourceMgr)
            {
                m_objResourceMgr = null;
            }
            // Any German culture, such as "de-AT", is pinned to the de_DE file and also overwrites
            // the stored culture name.
            if (this.m_strCultureName.StartsWith("de-", StringComparison.OrdinalIgnoreCase))
            {	// Something wrong in .NET 4 - can't find de-de
                this.m_strCultureName = "de_DE";
            }
            // Builds a base name such as "App.en_GB". A culture "fr-FR" gives "App.fr-FR", then
            // "App.fr_FR" after the replace.
            String strResMgrName = m_strApplicationName + "." + m_strCultureName;
            strResMgrName = strResMgrName.Replace("-","_");
            // This is because the C# compiler wants a _ in resource names
            try
            {
                m_objResourceMgr = ResourceManager.CreateFileBasedResourceManager(strResMgrName,
                    m_strResourceDir, null);

                // The lookup forces the resource file to load now, so a missing culture file
                // throws here and the catch falls back to en_GB instead of failing on the first
                // real lookup.
                m_objResourceMgr.GetString("VERIFY");
            }
            catch  // Use uk as default
            {
				{
					// The fallback uses the configured directory.
					// If this also fails, the exception leaves the constructor or setter.
					strResMgrName = m_strApplicationName + ".en_GB";
					m_objResourceMgr = ResourceManager.CreateFileBasedResourceManager(strResMgrName,
						m_strResourceDir, null);
				}
            }
        }
    }
}
