/*
 * Checks a remote JSON manifest for a newer version, downloads the update archive with progress
 * reporting, and later extracts and launches it. State carries across runs through a version.dat
 * file under the roaming application data folder. That file holds the pending version on its first
 * line and the downloaded archive path on its second. IsUpdateAvailable returns "install" when
 * that file holds a version, otherwise "download" for a newer remote version. DownloadUpdate
 * writes the file and sets ReadyToInstall, and InstallUpdate extracts the archive beside itself,
 * deletes the file and starts the extracted executable.
 */
using Newtonsoft.Json;
using Google.Apis.Auth.OAuth2;

using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace Tarantula_MAUI.Classes
{
    public class Updater
    {
        private string UpdateUrl { get; set; }
        public delegate void ProgressChangedHandler(double progress);
        public event ProgressChangedHandler? ProgressChanged;
        private string DownloadedFile { get; set; }
        private string Version { get; set; }
        public static double ProgressPercent { get; set; }
        public bool ReadyToInstall { get; set; }
        HttpClient _client = new HttpClient();
        public UpdateInfo Info { get; set; }
        public string NewVersion { get; set; }
        public Updater ( string updateUrl )
        {
            this.UpdateUrl = updateUrl;
            this.ReadyToInstall = false;
        }
        /// <summary>
        /// Returns "download", "install", an empty string, or an exception message, and blocks the
        /// calling thread on the request through .Result.
        /// </summary>
        public string IsUpdateAvailable ()
        {
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, Spider.RemoteHosts.Url(UpdateUrl));

                HttpResponseMessage response = this._client.SendAsync(request).Result;

                if (response.IsSuccessStatusCode)
                {
                    string json = response.Content.ReadAsStringAsync().Result;

                    UpdateInfo info = JsonConvert.DeserializeObject<UpdateInfo>(json);

                    // Versions are compared as invariant-culture doubles, so a remote "2.1"
                    // against a current "2.0" yields "download", while an unparsable string lands
                    // in the catch.
                    double currentVersion = Double.Parse(Globals.VersionString, CultureInfo.InvariantCulture);

                    // A non-empty version.dat means an earlier download finished, so "install"
                    // wins without any version comparison; CheckVersion also restores
                    // DownloadedFile for InstallUpdate.
                    String updated = this.CheckVersion();

                    this.NewVersion = info.Version;

                    if (String.IsNullOrEmpty(updated))
                    {
                        if (Double.Parse(info.Version, CultureInfo.InvariantCulture) > currentVersion)
                        {
                            // Info is set only on this path, and DownloadUpdate reads
                            // Info.DownloadURL, so it needs a prior "download" result.
                            this.Info = info;
                            return "download";
                        }
                    } else {
                        return "install";
                    }
                }

                // Reached when the status is not a success or the remote version is not newer.
                return string.Empty;
            }catch (Exception ex)
            {
                return ex.Message;
            }
        }
        private string CheckVersion ()
        {
            String dataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // CreateVersionFile and DeleteVersionFile build this same path and must stay in step
            // with it.
            string filePath = dataPath + @"\Teknikforce\Tarantula SEO Spider\data\version.dat";

            if (File.Exists(filePath))
            {
                String fileContent = File.ReadAllText(filePath);
                if (!String.IsNullOrEmpty(fileContent))
                {
                    // Content with no newline makes the [1] index throw, which IsUpdateAvailable
                    // turns into its returned message.
                    string result = fileContent.Split("\n")[0];
                    this.DownloadedFile = fileContent.Split("\n")[1];
                    return result;
                }
                return string.Empty;
            }
            return string.Empty;
        }

        public bool CreateVersionFile (string version, string downloadFilePath)
        {
            String dataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string filePath = dataPath + @"\Teknikforce\Tarantula SEO Spider\data\version.dat";
            // Two lines, version then path, in the order CheckVersion reads them back.
            string content = (version+"\n"+downloadFilePath);
            string directory = Path.GetDirectoryName(filePath);
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            File.WriteAllText (filePath, content);
            return true;
        }

        public bool DeleteVersionFile ()
        {
            String dataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string filePath = dataPath + @"\Teknikforce\Tarantula SEO Spider\data\version.dat";
            if (File.Exists (filePath))
            {
                File.Delete (filePath);
            }
            return true;
        }

        public bool DeleteExtractFile ()
        {
            String dataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // Clears an executable left by an earlier extraction; DownloadUpdate calls this before
            // recording the new download.
            string filePath = dataPath + @"\Teknikforce\TarantulaApp.exe";
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
            return true;
        }

        public async Task DownloadUpdate ( string filename )
        {
            this.ReadyToInstall = false;
            // ResponseHeadersRead streams the body instead of buffering it whole, so progress can
            // be reported per chunk.
            using (HttpResponseMessage response = await this._client.GetAsync (this.Info.DownloadURL, HttpCompletionOption.ResponseHeadersRead))
            {
                response.EnsureSuccessStatusCode();

                long? totalBytes = response.Content.Headers.ContentLength;
                this.DownloadedFile = filename;

                string updatePath = Path.GetDirectoryName(filename);
                
                using (Stream contentStream = await response.Content.ReadAsStreamAsync())
                {
                    using (FileStream fileStream = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.None, 8192, true))
                    {
                        long totalRead = 0;
                        byte[] buffer = new byte[8192];
                        bool isMoreToRead = true;

                        do
                        {
                            int read = await contentStream.ReadAsync(buffer, 0, buffer.Length);
                            // A zero-byte read marks the end of the body; the version file is
                            // written, ReadyToInstall is set, and continue leaves the loop because
                            // isMoreToRead is now false.
                            if (read == 0)
                            {
                                DeleteExtractFile();
                                CreateVersionFile(this.NewVersion, this.DownloadedFile);

                                isMoreToRead = false;
                                DownloadFinished();
                                continue;
                            }

                            await fileStream.WriteAsync(buffer, 0, read);
                            totalRead += read;

                            // For example, 4096 of 16384 bytes gives 25; a missing Content-Length
                            // makes the result null, so no event is raised.
                            double? progressPercent = ((totalRead * 1.0) / (double?) totalBytes) * 100;
                            if (progressPercent.HasValue)
                                this.ProgressChanged?.Invoke(progressPercent.Value);
                            Updater.ProgressPercent = Convert.ToDouble(progressPercent);
                        } while (isMoreToRead);
                    }
                }
            }
        }

        private void DownloadFinished ()
        {
            this.ReadyToInstall = true;
        }
        
        public void InstallUpdate ()
        {
            string updatePath = Path.GetDirectoryName(this.DownloadedFile);

            // Extracts into the folder that holds the archive, which is also where the executable
            // is then looked up.
            ZipFile.ExtractToDirectory(this.DownloadedFile, updatePath);

            this.ReadyToInstall = false;
            System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
            startInfo.FileName = updatePath + "\\TarantulaApp.exe";
            startInfo.UseShellExecute = true;

            System.Diagnostics.Process process = new System.Diagnostics.Process();
            process.StartInfo = startInfo;
            // Deleted before the launch so the next check does not report "install" again.
            this.DeleteVersionFile ();
            process.Start();
        }

        /// <summary>
        /// Shape of the remote manifest; JsonConvert fills it by matching property names.
        /// </summary>
        public class UpdateInfo
        {
            public String Name { get; set; }
            public String Version { get; set; }
            public String DownloadURL { get; set; }
        }
    }
}
