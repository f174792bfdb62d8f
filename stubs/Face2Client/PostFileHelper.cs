// Stand-in for PostFileHelper of the Face2Client HTTP library, which no package registry serves:
// it posts the added text fields and files as one multipart/form-data request.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace Face2Client.HttpRequestCore
{
    public class PostFileHelper
    {
        private string strUrl;
        //各部分的头和内容
        private List<KeyValuePair<string, byte[]>> listParts = new List<KeyValuePair<string, byte[]>>();

        public PostFileHelper(string strUrl)
        {
            this.strUrl = strUrl;
        }

        public void AddText(string strName, string strValue)
        {
            listParts.Add(new KeyValuePair<string, byte[]>("Content-Disposition: form-data; name=\"" + strName + "\"", Encoding.UTF8.GetBytes(strValue)));
        }

        public void AddFile(string strName, string strPath, string strContentType)
        {
            // The file name is the last part of the path, whichever separator it uses.
            string strFileName = strPath.Substring(strPath.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
            listParts.Add(new KeyValuePair<string, byte[]>("Content-Disposition: form-data; name=\"" + strName + "\"; filename=\"" + strFileName + "\"\r\nContent-Type: " + strContentType, File.ReadAllBytes(strPath)));
        }

        //发送请求，返回响应内容；网络或HTTP错误时返回错误信息
        public string Send()
        {
            string strBoundary = "----" + DateTime.Now.Ticks.ToString("x");
            MemoryStream body = new MemoryStream();
            foreach (KeyValuePair<string, byte[]> part in listParts)
            {
                byte[] head = Encoding.UTF8.GetBytes("--" + strBoundary + "\r\n" + part.Key + "\r\n\r\n");
                body.Write(head, 0, head.Length);
                body.Write(part.Value, 0, part.Value.Length);
                body.Write(new byte[] { 13, 10 }, 0, 2);
            }
            byte[] end = Encoding.UTF8.GetBytes("--" + strBoundary + "--\r\n");
            body.Write(end, 0, end.Length);

            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(strUrl);
                request.Method = "POST";
                request.ContentType = "multipart/form-data; boundary=" + strBoundary;
                request.ContentLength = body.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    body.WriteTo(stream);
                }
                using (WebResponse response = request.GetResponse())
                using (StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    return sr.ReadToEnd();
                }
            }
            catch (WebException ex)
            {
                return ex.Message;
            }
        }
    }
}
