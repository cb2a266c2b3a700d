/*
 * Downloads single files and plain directory listings from an FTP server with the credentials
 * given at construction. Both public methods build their request through CreateRequest, which
 * joins the base URL and the remote path with a slash. Both log any failure with the remote name
 * and rethrow it to the caller.
 */
using System;
using System.IO;
using System.Net;

namespace DrataLin
{
    public class ftp
    {
        string baseUrl = null;
        string user = null;
        string pass = null;

        public ftp(string url, string userName, string password)
        {
            baseUrl = url;
            user = userName;
            pass = password;
        }

        FtpWebRequest CreateRequest(string remotePath, string method)
        {
            FtpWebRequest ftpRequest = (FtpWebRequest)WebRequest.Create(baseUrl + "/" + remotePath);
            ftpRequest.Credentials = new NetworkCredential(user, pass);
            // Binary mode keeps file bytes unchanged, passive mode has the client open the data
            // connection, and KeepAlive lets later requests reuse the control connection.
            ftpRequest.UseBinary = true;
            ftpRequest.UsePassive = true;
            ftpRequest.KeepAlive = true;
            ftpRequest.Method = method;
            return ftpRequest;
        }

        public void download(string remoteFile, string localFile)
        {
            try
            {
                FtpWebRequest ftpRequest = CreateRequest(remoteFile, WebRequestMethods.Ftp.DownloadFile);
                using (FtpWebResponse ftpResponse = (FtpWebResponse)ftpRequest.GetResponse())
                using (Stream ftpStream = ftpResponse.GetResponseStream())
                using (FileStream localFileStream = new FileStream(localFile, FileMode.Create))
                {
                    ftpStream.CopyTo(localFileStream);
                }
            }
            catch (Exception ex)
            {
                SplashForm.Log.Error("ftp download " + remoteFile + " " + ex.Message);
                throw;
            }
        }

        public string[] directoryListSimple(string directory)
        {
            try
            {
                FtpWebRequest ftpRequest = CreateRequest(directory, WebRequestMethods.Ftp.ListDirectory);
                using (FtpWebResponse ftpResponse = (FtpWebResponse)ftpRequest.GetResponse())
                using (StreamReader ftpReader = new StreamReader(ftpResponse.GetResponseStream()))
                {
                    // StringSplitOptions.None keeps empty entries, so a listing that ends with a
                    // newline yields a trailing empty string among the names.
                    return ftpReader.ReadToEnd().Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                }
            }
            catch (Exception ex)
            {
                SplashForm.Log.Error("ftp directoryListSimple " + directory + " " + ex.Message);
                throw;
            }
        }
    }
}
