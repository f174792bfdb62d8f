/*
 * Tests the send dialog built by Program.CreateDialog. Each test runs in its own current folder,
 * which holds German.lng (starting with a comment line) and English.lng. The SendFile helper
 * points the upload address in config.ini at a loopback port, fills the text boxes and calls the
 * dialog's private SendFile by reflection. The upload test puts an UploadServer on that port in a
 * background thread and then inspects the file it stored. Private members are reached by
 * reflection, so their names must match the dialog's.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using IniManager;
using Xunit;

namespace PelsaTix.Tests
{
    /// <summary>
    /// The dialog as Program builds it, run in a fresh current folder: config.ini, temp and
    /// shell32.log are all resolved from there.
    /// </summary>
    public class SendToPrinotorTests
    {
        private string strDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        private string strLngPath;
        private SendToPrinotor dialog;

        public SendToPrinotorTests()
        {
            // The current folder is shared by the whole process, so each test's constructor sets
            // it before any file is touched.
            Directory.SetCurrentDirectory(strDir);
            strLngPath = Path.Combine(strDir, "German.lng");
            // The upload test expects this comment line to come back as the first line of the
            // stored file, ahead of the header added on send.
            File.WriteAllText(strLngPath, "; Translated by PelsaTix\r\n[Main]\r\nTitle=Titel\r\n");
            File.WriteAllText(Path.Combine(strDir, "English.lng"), "[Main]\r\nTitle=Title\r\n");
        }

        private void Open()
        {
            dialog = Program.CreateDialog("Demo", Path.Combine(strDir, "English.lng"), strLngPath);
        }

        private static int FreePort()
        {
            // Port 0 lets the system pick an unused port. Stopping the listener at once frees that
            // port for the server, or leaves nothing listening on it in the failure test.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int nPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return nPort;
        }

        private bool SendFile(int nPort)
        {
            // config.ini is resolved from the current folder, and this key supplies the address
            // the send goes to.
            IniConfigHelper.WriteSetting("config.ini", "config", "UploadUrl", "http://127.0.0.1:" + nPort + "/langmscrt/upyleuaod.php");
            Open();
            // Controls are found by name, so these keys must match the dialog's control names.
            dialog.Controls["textBox_username"].Text = "Anna";
            dialog.Controls["textBox_email"].Text = "anna@mail.test";
            dialog.Controls["textBox_comment"].Text = "checked";
            // The boolean returned by the private SendFile is the test's verdict.
            return (bool)typeof(SendToPrinotor).GetMethod("SendFile", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dialog, null);
        }

        [Fact]
        public void StartFillsNameAndEmailFromConfig()
        {
            Open();
            dialog.Show();
            // With no config.ini yet, both boxes are still empty after Show.
            Assert.Equal("", dialog.Controls["textBox_username"].Text);
            Assert.Equal("", dialog.Controls["textBox_email"].Text);
            dialog.Close();

            // A dialog opened after config.ini exists fills both boxes from the config section.
            File.WriteAllText("config.ini", "[config]\r\nUserName=Anna\r\nEmail=anna@mail.test\r\n");
            Open();
            dialog.Show();
            Assert.Equal("Anna", dialog.Controls["textBox_username"].Text);
            Assert.Equal("anna@mail.test", dialog.Controls["textBox_email"].Text);
            dialog.Close();
        }

        [Fact]
        public void SendUploadsFileWithFreshHeader()
        {
            int nPort = FreePort();
            string strUploads = Directory.CreateDirectory(Path.Combine(strDir, "uploads")).FullName;
            // Serve blocks in GetContext forever, so it runs on a background thread that cannot
            // keep the test process alive.
            new Thread(new UploadServer.UploadServer(nPort, strUploads).Serve) { IsBackground = true }.Start();

            Assert.True(SendFile(nPort));

            // The server saves the upload under the file name it received, which is the language
            // file's own name.
            string[] lines = File.ReadAllLines(Path.Combine(strUploads, "German.lng"));
            Assert.Equal("; Translated by PelsaTix", lines[0]);
            Assert.Equal(";ModuleName:Demo", lines[1]);
            string[] heads = { ";EnglishMD5:", ";SendTime:", ";ClientVersion:", ";ClientMD5:", ";UserName:Anna", ";Email:anna@mail.test" };
            for (int i = 0; i < heads.Length; i++)
            {
                Assert.StartsWith(heads[i], lines[i + 2]);
            }
            Assert.Equal(new[] { "[Main]", "Title=Titel" }, new[] { lines[9], lines[10] });
            // After a successful send, the user name is stored in config.ini.
            Assert.Equal("Anna", IniConfigHelper.ReadSetting("config.ini", "config", "UserName", ""));
            // No copy of the language file is left in the temp folder after the send.
            Assert.False(File.Exists(Path.Combine(strDir, "temp", "German.lng")));
        }

        [Fact]
        public void SentDataEscapesQuotesBackslashesAndLineBreaks()
        {
            Open();
            dialog.Controls["textBox_username"].Text = "Anna \"A\"";
            dialog.Controls["textBox_comment"].Text = "line 1\r\nC:\\lng";
            // Quotes, backslashes and CR LF are escaped as \", \\ and \r\n. lngname is only the
            // file name, and the email, empty because no config.ini exists, is sent as an empty
            // string.
            string strData = (string)typeof(SendToPrinotor).GetMethod("GetFormatData", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dialog, null);
            Assert.Equal("{\"pname\":\"Demo\",\"lngname\":\"German.lng\",\"username\":\"Anna \\\"A\\\"\",\"email\":\"\",\"comment\":\"line 1\\r\\nC:\\\\lng\"}", strData);
        }

        [Fact]
        public void SendFailureStillStoresNameAndEmail()
        {
            // Nothing listens on the freed port, so the send fails, yet name and email are still
            // written to config.ini.
            Assert.False(SendFile(FreePort()));
            Assert.Equal("Anna", IniConfigHelper.ReadSetting("config.ini", "config", "UserName", ""));
            Assert.Equal("anna@mail.test", IniConfigHelper.ReadSetting("config.ini", "config", "Email", ""));
        }

        [Fact]
        public void LinkOpensFolderOfLanguageFile()
        {
            Open();
            // The handler is called with null sender and arguments. The assert expects shell32.log
            // in the current folder to record explorer.exe being opened with the language file
            // selected.
            typeof(SendToPrinotor).GetMethod("linkLabel1_LinkClicked", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dialog, new object[] { null, null });
            Assert.Contains("open explorer.exe /select," + strLngPath, File.ReadAllText("shell32.log"));
        }
    }
}
