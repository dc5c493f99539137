using System;
using Microsoft.Win32;

namespace CD2WebAudio3Lib
{
    /// <summary>
    /// Settings kept in the registry under Software\company\product\section, so they last between
    /// runs.
    /// </summary>
    public class my_settings
    {
        /// <summary>
        /// Machine settings are shared by every user of the computer.
        /// </summary>
        public enum SettingsType
        {
            Machine
        }

        RegistryKey m_Root = Registry.LocalMachine;
        String m_KeyName;

        public my_settings(SettingsType pType, String pCompany, String pProduct)
        {
            m_KeyName = @"Software\" + pCompany + @"\" + pProduct + @"\";
        }

        public String Get_String_Setting(String pSection, String pKey, String pDefault)
        {
            using (RegistryKey l_Key = m_Root.OpenSubKey(m_KeyName + pSection))
            {
                return l_Key == null ? pDefault : Convert.ToString(l_Key.GetValue(pKey, pDefault));
            }
        }

        public void Set_String_Setting(String pSection, String pKey, String pValue)
        {
            using (RegistryKey l_Key = m_Root.CreateSubKey(m_KeyName + pSection))
            {
                l_Key.SetValue(pKey, pValue);
            }
        }

        /// <summary>
        /// A value that was never set reads as 0.
        /// </summary>
        public int Get_Numeric_Setting(String pSection, String pKey)
        {
            using (RegistryKey l_Key = m_Root.OpenSubKey(m_KeyName + pSection))
            {
                return l_Key == null ? 0 : Convert.ToInt32(l_Key.GetValue(pKey, 0));
            }
        }

        public void Set_Numeric_Setting(String pSection, String pKey, int pValue)
        {
            using (RegistryKey l_Key = m_Root.CreateSubKey(m_KeyName + pSection))
            {
                l_Key.SetValue(pKey, pValue, RegistryValueKind.DWord);
            }
        }
    }
}
