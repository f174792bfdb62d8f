/*
 * A dialog that submits the current translation file. It asks for a name, an optional email and a
 * comment, writes a copy of the translation with a metadata header to a temp folder, and posts it
 * with a JSON summary to an upload address read from config.ini. The header, the JSON and the
 * copy's file name all read strPName, strEnglish and strRealLngPath, so these must be set before
 * sending. On load, the saved name and email are filled in from config.ini, and every send writes
 * them back. If the upload is not confirmed, the user is offered an Explorer window with the
 * original file selected.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Text;
using System.Web;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Reflection;
using IniManager;

namespace PelsaTix
{
    public class SendToPrinotor : Form
    {
        /// <summary>
        /// These values match the Win32 SW_ show-window constants passed to ShellExecute as
        /// nShowCmd.
        /// </summary>
        public enum ShowCommands : int
        {
            SW_HIDE = 0,
            SW_SHOWNORMAL = 1,
            SW_NORMAL = 1,
            SW_SHOWMINIMIZED = 2,
            SW_SHOWMAXIMIZED = 3,
            SW_MAXIMIZE = 3,
            SW_SHOWNOACTIVATE = 4,
            SW_SHOW = 5,
            SW_MINIMIZE = 6,
            SW_SHOWMINNOACTIVE = 7,
            SW_SHOWNA = 8,
            SW_RESTORE = 9,
            SW_SHOWDEFAULT = 10,
            SW_FORCEMINIMIZE = 11,
            SW_MAX = 11
        }

        [DllImport("shell32.dll", EntryPoint = "ShellExecute")]
        private static extern IntPtr ShellExecute(
        IntPtr hwnd,
        string lpOperation,
        string lpFile,
        string lpParameters,
        string lpDirectory,
        ShowCommands nShowCmd);

        //用来存放当前程序名
        public string strPName { get; set; }
        //存放加载的英语语言文件路径
        public string strEnglish { get; set; }
        //配置文件ini路径
        public string strIniConfigFilePath { get; set; }
        //要发送的语言文件
        public string strRealLngPath;

        /// <summary>
        /// SendFile writes this object's contents through SaveToFile. The constructor creates a
        /// new, separate instance.
        /// </summary>
        public TranslationManager translationManager { get; set; }

        public string strVer { get; set; }

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox textBox_username;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox textBox_email;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox textBox_comment;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.LinkLabel linkLabel1;

        public SendToPrinotor()
        {
            InitializeComponent();
            translationManager = new TranslationManager();
            // The config path is built from the working directory, not from the executable's
            // folder.
            strIniConfigFilePath = Directory.GetCurrentDirectory() + @"\config.ini";
            Version res = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            strVer = string.Format("{0}.{1}.{2}.{3}", new object[] { res.Major, res.Minor, res.Build, res.Revision.ToString() });
        }


        //获取发送数据
        private string GetFormatData()
        {
            // The JSON is built by concatenation. The three typed fields go through
            // JavaScriptStringEncode so quotes and line breaks are escaped, and only the file-name
            // part of strRealLngPath is sent.
            return "{\"pname\":\"" + strPName + "\",\"lngname\":\"" + Path.GetFileName(strRealLngPath) + "\",\"username\":\"" + HttpUtility.JavaScriptStringEncode(textBox_username.Text) + "\",\"email\":\"" + HttpUtility.JavaScriptStringEncode(textBox_email.Text) + "\",\"comment\":\"" + HttpUtility.JavaScriptStringEncode(textBox_comment.Text) + "\"}";
        }

        /// <summary> 
        /// 获取md5 
        /// </summary> 
        public static string getMD5ByMD5CryptoService(string path)
        {
            // A missing file gives an empty hash string instead of an exception.
            if (!File.Exists(path))
            {
                return "";
            }

            using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                var service = new System.Security.Cryptography.MD5CryptoServiceProvider();

                Byte[] buffer = service.ComputeHash(fileStream);
                // BitConverter.ToString renders the digest as uppercase hex pairs joined by
                // hyphens.
                string result = BitConverter.ToString(buffer);
                service.Clear();
                fileStream.Close();
                return result;
            }
        }

        //获取文件头数据
        private string GetFileHead()
        {
            StreamReader sr = new StreamReader(strRealLngPath, Encoding.Default);
            string line = sr.ReadLine() ?? "";
            // When the first line is a ;ModuleName: line, the second line is the one checked
            // instead.
            if (line.IndexOf(";ModuleName:") != -1)
            {
                line = sr.ReadLine() ?? "";
            }
            sr.Close();
            string strFirstLine = "";
            //第一行包含必要数据，做一层验证
            if (line.IndexOf("by PelsaTix") != -1 && line.IndexOf(";") == 0)
            {
                // That line is carried over only if it starts with ';' and contains the expected
                // marker text. Otherwise the header begins directly with ;ModuleName:.
                strFirstLine = line;
                strFirstLine += "\r\n";
            }

            // Each metadata line starts with ';'. The send time uses the current culture's date
            // format, and either MD5 value is empty when its file is missing.
            return strFirstLine + ";ModuleName:" + strPName +
                                    "\r\n;EnglishMD5:" + getMD5ByMD5CryptoService(strEnglish) +
                                    "\r\n;SendTime:" + DateTime.Now.ToString() +
                                    "\r\n;ClientVersion:" + strVer +
                                    "\r\n;ClientMD5:" + getMD5ByMD5CryptoService(Application.ExecutablePath) +
                                    "\r\n;UserName:" + textBox_username.Text +
                                    "\r\n;Email:" + textBox_email.Text +
                                    "\r\n";
        }

        //发送文件
        private bool SendFile()
        {
            bool bRes = false;

            // The copy goes to a temp folder under the working directory, keeps the original file
            // name, and is deleted after the send.
            string strSave = System.Environment.CurrentDirectory + "\\temp";
            if (!System.IO.File.Exists(strSave))
            {
                System.IO.Directory.CreateDirectory(strSave);
            }
            strSave = strSave + @"\" + Path.GetFileName(strRealLngPath);

            //写入文件头数据
            translationManager.SaveToFile(strSave, true, GetFileHead());

            // The upload URL comes from the UploadUrl key of the config section, with the literal
            // given here as the default value.
            Face2Client.HttpRequestCore.PostFileHelper request = new Face2Client.HttpRequestCore.PostFileHelper(IniConfigHelper.ReadSetting(strIniConfigFilePath, "config", "UploadUrl", "https://www.translations.example/langmscrt/upyleuaod.php"));
            //添加数据文本
            request.AddText("lngdata", GetFormatData());
            //添加发送文件
            request.AddFile("lngfile", strSave, "text/plain");

            //发送数据
            string Response = request.Send();
            //返回带有code的数据
            if (Response.IndexOf("\"code\":1") != -1)
            {
                // Success is decided only by finding the text "code":1 in the response; any other
                // reply counts as failure.
                bRes = true;
            }
            else
            {
                bRes = false;
            }

            //保存email和用户名
            IniConfigHelper.WriteSetting(strIniConfigFilePath, "config", "Email", textBox_email.Text);
            // Name and email are saved whether or not the upload succeeded.
            IniConfigHelper.WriteSetting(strIniConfigFilePath, "config", "UserName", textBox_username.Text);

            // The temporary copy is removed in both outcomes; the original file stays in place.
            File.Delete(strSave);
            return bRes;
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // On failure, the message offers to reveal the original strRealLngPath, because the
            // temporary copy has already been deleted.
            if ( SendFile() )
            {
                string strPreText = string.Format( "{0} has been successfully sent to us. Thank you very much for your contribution to improve our products.", Path.GetFileName( strRealLngPath) );
                MessageBox.Show(strPreText, "Tips", MessageBoxButtons.OK, MessageBoxIcon.Information);
                Close();
            }
            else
            {
                DialogResult result = MessageBox.Show( "We apologize for any inconvenience caused, but the language file could not be sent to us due to a network error. Please send the file to support@translations.example instead, and clicking 'OK' will open the folder where the file is located.", "Tips", MessageBoxButtons.OKCancel, MessageBoxIcon.Information);
                if( result == DialogResult.OK)
                {
                    //找到并定位文件所处位置
                    string arg = @"/select," + strRealLngPath;
                    // The "/select,<path>" argument makes Explorer open the containing folder with
                    // the file highlighted.
                    SendToPrinotor.ShellExecute(IntPtr.Zero, "open", "explorer.exe", arg, "", ShowCommands.SW_SHOWNORMAL);
                }
            }





        }

        private void SendToPrinotor_Load(object sender, EventArgs e)
        {
            //获取用户名和email
            textBox_username.Text = IniManager.IniConfigHelper.ReadSetting(strIniConfigFilePath, "config", "UserName", "");
            // The fields are filled on Load rather than in the constructor, so a
            // strIniConfigFilePath set after construction is still used.
            textBox_email.Text = IniManager.IniConfigHelper.ReadSetting(strIniConfigFilePath, "config", "Email", "");
        }

        private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            //找到并定位文件所处位置
            string arg = @"/select," + strRealLngPath;
            SendToPrinotor.ShellExecute(IntPtr.Zero, "open", "explorer.exe", arg, "", ShowCommands.SW_SHOWNORMAL);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The layout sets the tab order to name, email, comments, then the send button. The link
        /// label's text comes from the form's resources, and only its characters 174 to 184 are
        /// clickable.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SendToPrinotor));
            this.label1 = new System.Windows.Forms.Label();
            this.textBox_username = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.textBox_email = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.textBox_comment = new System.Windows.Forms.TextBox();
            this.button1 = new System.Windows.Forms.Button();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(11, 9);
            this.label1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(68, 14);
            this.label1.TabIndex = 4;
            this.label1.Text = "Your Name";
            // 
            // textBox_username
            // 
            this.textBox_username.Location = new System.Drawing.Point(14, 27);
            this.textBox_username.Name = "textBox_username";
            this.textBox_username.Size = new System.Drawing.Size(344, 22);
            this.textBox_username.TabIndex = 0;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(11, 64);
            this.label2.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(117, 14);
            this.label2.TabIndex = 5;
            this.label2.Text = "Your Email(optional)";
            // 
            // textBox_email
            // 
            this.textBox_email.Location = new System.Drawing.Point(12, 81);
            this.textBox_email.Name = "textBox_email";
            this.textBox_email.Size = new System.Drawing.Size(344, 22);
            this.textBox_email.TabIndex = 1;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(11, 117);
            this.label3.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(65, 14);
            this.label3.TabIndex = 6;
            this.label3.Text = "Comments";
            // 
            // textBox_comment
            // 
            this.textBox_comment.Location = new System.Drawing.Point(12, 134);
            this.textBox_comment.Multiline = true;
            this.textBox_comment.Name = "textBox_comment";
            this.textBox_comment.Size = new System.Drawing.Size(344, 173);
            this.textBox_comment.TabIndex = 2;
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(120, 324);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(130, 23);
            this.button1.TabIndex = 3;
            this.button1.Text = "Send to Prinotor";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // linkLabel1
            // 
            this.linkLabel1.AutoEllipsis = true;
            this.linkLabel1.ForeColor = System.Drawing.Color.Gray;
            this.linkLabel1.LinkArea = new System.Windows.Forms.LinkArea(174, 11);
            this.linkLabel1.Location = new System.Drawing.Point(12, 367);
            this.linkLabel1.Name = "linkLabel1";
            this.linkLabel1.Size = new System.Drawing.Size(344, 69);
            this.linkLabel1.TabIndex = 7;
            this.linkLabel1.TabStop = true;
            this.linkLabel1.Text = resources.GetString("linkLabel1.Text");
            this.linkLabel1.UseCompatibleTextRendering = true;
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // SendToPrinotor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 14F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(370, 445);
            this.Controls.Add(this.linkLabel1);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.textBox_comment);
            this.Controls.Add(this.textBox_email);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.textBox_username);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SendToPrinotor";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Send to Prinotor";
            this.Load += new System.EventHandler(this.SendToPrinotor_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

    }
}
