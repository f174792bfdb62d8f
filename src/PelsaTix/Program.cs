/*
 * Starts the send dialog. Main needs three arguments (product name, English file, file to send),
 * ignores any extra ones, and returns 1 with a usage line when fewer are given. CreateDialog
 * builds the dialog from those arguments.
 */
using System;
using System.Windows.Forms;

namespace PelsaTix
{
    public static class Program
    {
        //按启动参数建立发送对话框
        public static SendToPrinotor CreateDialog(string strPName, string strEnglish, string strRealLngPath)
        {
            SendToPrinotor dialog = new SendToPrinotor();
            dialog.strPName = strPName;
            dialog.strEnglish = strEnglish;
            dialog.strRealLngPath = strRealLngPath;
            // The result of LoadFromFile is not checked, so the dialog opens even when the file
            // cannot be read.
            dialog.translationManager.LoadFromFile(strRealLngPath);
            return dialog;
        }

        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("Usage: PelsaTix.exe <product name> <English language file> <language file to send>");
                return 1;
            }
            Application.Run(CreateDialog(args[0], args[1], args[2]));
            return 0;
        }
    }
}
