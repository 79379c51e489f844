/*
 * Closes running processes of the target program, then, once the form is shown, asks a server for
 * a pipe-separated reply, downloads the file it names to a temporary name, swaps it in for the
 * existing executable and starts it. The network work runs on a background thread, and later
 * progress updates and the final dispose go through Invoke to the UI thread. The bar moves 33 at
 * each of three stages, ending at 99.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;

namespace Update
{
    public partial class Form1 : Form
    {
        public Form1()
        {
            InitializeComponent();

            // Runs before the form appears and blocks until each matched process has exited; a
            // process that cannot be closed is skipped by the inner catch, so the loop goes on.
            CloseOpenWindows();

            // Waiting for Shown lets the window and the first progress step appear before the
            // network work starts.
            this.Shown += DownloadUpdate;
        }

        private void CloseOpenWindows()
        {
            try
            {
                Process[] procs = Process.GetProcesses();

                foreach (Process proc in procs)
                {
                    try
                    {
                        if (proc.ProcessName.ToLower().StartsWith("adiirc") || proc.ProcessName.ToLower() == "adiirc.vshost")
                        {
                            proc.CloseMainWindow();
                            proc.Kill();
                            proc.WaitForExit();
                        }
                    }
                    catch { }
                }
            }
            catch { }

            this.progressBar1.PerformStep();

        }
        private void DownloadUpdate(Object Sender, EventArgs e)
        {
            System.Threading.Thread tThread = new System.Threading.Thread(() => {
                try
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://downloads.example/NEW.php");

                    HttpWebResponse response = (HttpWebResponse)request.GetResponse();

                    StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.ASCII);

                    string result = reader.ReadToEnd();

                    reader.Close(); response.Close();

                    // An empty reply, or one that does not split into exactly four fields, skips
                    // the download without a message, and the form is still disposed below. For
                    // "a|b|c|d", the third field "c" is appended to the base address.
                    if (result != "")
                    {
                        string[] sp = result.Split('|');

                        if (sp.Length == 4)
                        {

                            this.Invoke(new MethodInvoker(() => {
                                this.progressBar1.PerformStep();
                            }));
                            string download_url = "http://downloads.example/" + sp[2];

                            HttpWebRequest myRequest = (HttpWebRequest)WebRequest.Create(download_url);

                            HttpWebResponse myResponse = (HttpWebResponse)myRequest.GetResponse();

                            Stream ReceiveStream = myResponse.GetResponseStream();

                            // The new version is written beside the old one, which is replaced only once
                            // the download is whole.
                            FileStream fStream = File.Create("AdiIRC.exe.new");

                            byte[] buffer = new byte[1024];

                            int bytesRead;
                            try
                            {
                                do
                                {
                                    bytesRead = ReceiveStream.Read(buffer, 0, buffer.Length);
                                    fStream.Write(buffer, 0, bytesRead);
                                } while (bytesRead > 0);

                                // ContentLength is -1 when the server sends no length, so the size
                                // check is skipped then.
                                if (myResponse.ContentLength >= 0 && fStream.Length != myResponse.ContentLength)
                                    throw new IOException("The download ended early.");
                            }
                            finally
                            {
                                ReceiveStream.Close(); fStream.Close(); myResponse.Close();
                            }

                            // File.Move throws if the destination exists, so the old executable is
                            // deleted first.
                            if (File.Exists(Environment.CurrentDirectory + @"\AdiIRC.exe"))
                            {
                                File.Delete(Environment.CurrentDirectory + @"\AdiIRC.exe");
                            }
                            File.Move("AdiIRC.exe.new", "AdiIRC.exe");

                            this.Invoke(new MethodInvoker(() => {
                                this.progressBar1.PerformStep();
                            }));

                            try
                            {
                                Process.Start(Environment.CurrentDirectory + @"\AdiIRC.exe");
                            }
                            catch { }
                        }
                    }
                }
                catch
                {
                    MessageBox.Show("Something went wrong, please manually get update from http://www.downloads.example");
                }

                // Reached after success, failure or a skipped download, so the form always closes.
                this.Invoke(new MethodInvoker(() => {
                    base.Dispose();
                }));
            });
            // As a background thread it does not keep the process alive by itself.
            tThread.IsBackground = true;
            tThread.Start();
        }
    }
}
