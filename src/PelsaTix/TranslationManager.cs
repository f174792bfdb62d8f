using System;
using System.IO;
using System.Text;
using IniManager;

namespace PelsaTix
{
    /// <summary>
    /// Holds the language file being translated and writes it out again with a header.
    /// </summary>
    public class TranslationManager
    {
        //加载的语言文件
        private INI iniLng = new INI();

        //加载语言文件
        public bool LoadFromFile(string strPath)
        {
            iniLng = new INI();
            return iniLng.ReadDoc(strPath);
        }

        //保存语言文件，bHead为true时先写入文件头
        public bool SaveToFile(string strPath, bool bHead, string strHead)
        {
            try
            {
                File.WriteAllText(strPath, (bHead ? strHead : "") + iniLng.ToString(), Encoding.UTF8);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return false;
            }
            return true;
        }
    }
}
