/*
 * Reads or writes one value by section and key, loading the whole file into a new INI on each
 * call. ReadSetting falls back to the default when the indexer gives null. WriteSetting tries
 * SetValue first, adds the key only when that returns false, then saves the whole document.
 */
namespace IniManager
{
    /// <summary>
    /// 按节和键读写ini文件中的单个设置
    /// </summary>
    public static class IniConfigHelper
    {
        /// <summary>
        /// 读取设置，文件、节或键不存在时返回默认值
        /// </summary>
        public static string ReadSetting(string strPath, string strSection, string strKey, string strDefault)
        {
            INIItem item = new INI(strPath)[strSection, strKey];
            return item == null ? strDefault : item.Value;
        }

        /// <summary>
        /// 写入设置，节或键不存在时添加
        /// </summary>
        public static bool WriteSetting(string strPath, string strSection, string strKey, string strValue)
        {
            INI ini = new INI(strPath);
            if (!ini.SetValue(strSection, strKey, strValue))
            {
                // Reuses an existing section, so a missing key does not create a second section of
                // the same name.
                ININode node = ini[strSection] ?? ini.New(strSection);
                node.New(strKey, strValue, "");
            }
            return ini.WriteDoc(strPath);
        }
    }
}
