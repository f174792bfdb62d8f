// Stand-in for the translators' upload server: takes the multipart/form-data POST of the send
// dialog on loopback, stores the file field lngfile in a folder and answers {"code":1} when the
// text field lngdata came with it, else {"code":0}.
using System;
using System.IO;
using System.Net;
using System.Text;

namespace UploadServer
{
    public class UploadServer
    {
        private HttpListener listener = new HttpListener();
        //上传文件的存放目录
        private string strFolder;

        public UploadServer(int nPort, string strFolder)
        {
            this.strFolder = strFolder;
            listener.Prefixes.Add("http://127.0.0.1:" + nPort + "/langmscrt/upyleuaod.php/");
            listener.Start();
        }

        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: UploadServer.exe <port> <folder>");
                return 1;
            }
            Directory.CreateDirectory(args[1]);
            new UploadServer(int.Parse(args[0]), args[1]).Serve();
            return 0;
        }

        //处理请求，直到停止
        public void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context = listener.GetContext();
                byte[] answer = Encoding.UTF8.GetBytes(Receive(context.Request) ? "{\"code\":1}" : "{\"code\":0}");
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
        }

        //解析multipart/form-data请求体，保存文件
        private bool Receive(HttpListenerRequest request)
        {
            string strType = request.ContentType ?? "";
            int nBoundary = strType.IndexOf("boundary=");
            if (request.HttpMethod != "POST" || nBoundary == -1)
            {
                return false;
            }
            // Latin-1 maps each byte to one char, so the file's bytes come back unchanged.
            Encoding latin1 = Encoding.GetEncoding(28591);
            string strBody = new StreamReader(request.InputStream, latin1).ReadToEnd();
            string strData = null;
            string strFileName = null;
            byte[] file = null;
            foreach (string strPart in strBody.Split(new string[] { "--" + strType.Substring(nBoundary + 9) }, StringSplitOptions.None))
            {
                int nHeadEnd = strPart.IndexOf("\r\n\r\n");
                if (nHeadEnd == -1 || nHeadEnd + 6 > strPart.Length)
                {
                    continue;
                }
                string strHead = strPart.Substring(0, nHeadEnd);
                byte[] content = latin1.GetBytes(strPart.Substring(nHeadEnd + 4, strPart.Length - nHeadEnd - 6));
                int nFileName = strHead.IndexOf("filename=\"");
                if (strHead.Contains("name=\"lngdata\""))
                {
                    strData = Encoding.UTF8.GetString(content);
                }
                else if (strHead.Contains("name=\"lngfile\"") && nFileName != -1)
                {
                    strFileName = strHead.Substring(nFileName + 10, strHead.IndexOf('"', nFileName + 10) - nFileName - 10);
                    strFileName = strFileName.Substring(strFileName.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
                    file = content;
                }
            }
            if (strData == null || file == null)
            {
                return false;
            }
            File.WriteAllBytes(Path.Combine(strFolder, strFileName), file);
            Console.WriteLine("{0} {1} {2}", strData, strFileName, file.Length);
            return true;
        }
    }
}
