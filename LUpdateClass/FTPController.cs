/*
 * Finds, downloads and unpacks product updates. The constructor reads the install folder, the
 * installed executable's version and the licensed version. ListFiles fetches a JSON package list
 * over HTTP and keeps packages that are newer than the installed version and not yet unpacked. It
 * flags packages above the licence as disabled and merges a full set with its patches into one
 * entry. UpdateDorlevel picks the newest entry and, when asked, InnerDownload fetches each of its
 * archives over FTP and then extracts them. Optional ProgressBar and Label fields are updated
 * through Control.Invoke, so downloads can run off the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Linq;
using System.Diagnostics;
using Newtonsoft.Json;
using System.Windows.Forms;
using Microsoft.Win32;
using FluentFTP;
using SharpCompress.Archives;
using SharpCompress.Archives.Rar;
using SharpCompress.Common;

namespace LUpdateClass
{
    /// <summary>
    /// Ordinals 0 to 2 index PackageFile.FileTypesStr.
    /// </summary>
    public enum FileTypes { ftSet, ftPatch, ftSetPatch }
    public enum Result { Available = 0, Downloaded = 1, NotAvailable = 2, Fail = 3 }
    

    public class FtpController
    {
        #region Sınıf Değişkenleri
        /// <summary>
        /// Serves two roles: the JSON list is read from this URL over HTTP, and DownloadFile reuses
        /// only its host and path for the FTP connection.
        /// </summary>
        public string ftpAdd = "https://download.logo.com.tr/Windows/NETSISERP/";
        string jsonFile = "files.json";
        string ftpUserName = "";
        string ftpPass = "";
        /// <summary>
        /// Relative to the install folder; the constructor combines the two, so downloads and
        /// extraction land in the install folder's parent.
        /// </summary>
        string localPath = "../";
        string EphesusVersion = "";
        public string OnayliLisans = "";
        string FileRootPath = "";
        public Version EphesusVersionInfo;
        public Version OnayliLisansInfo;
        public ProgressBar pb;
        public Label lbl;
        #endregion

        #region Ctor
        public FtpController()
        {
           
            // Order matters: localPath, the installed version and the licensed version must all be
            // set before ListFiles compares packages against them.
            string val = GetDorlevelProgramDizin();
            this.localPath = Path.Combine(val, this.localPath);
            val += "/ephesus.exe";
            // Version of the installed executable, used as the baseline every package must exceed.
            this.EphesusVersion = FileVersionInfo.GetVersionInfo(val).FileVersion;
            this.EphesusVersionInfo = Version.Parse(this.EphesusVersion);
            this.OnayliLisansInfo = this.GetOnayliVersiyon();
        }
        #endregion

        #region Metotlar
        /// <summary>
        /// Reads the install folder from the 32-bit registry view under HKLM; a missing key or
        /// value, a non-string value or any exception yields an empty string.
        /// </summary>
        public static string GetDorlevelProgramDizin()
        {
            string result = string.Empty;
            try
            {
                using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\WOW6432Node\\Dorlevel\\9.0\\Ticari"))
                {
                    if (registryKey != null)
                    {
                        object value = registryKey.GetValue("ProgramDizini");
                        if (value != null)
                        {
                            result = value as string;
                        }
                    }
                }
            }
            catch
            {
                result = "";
            }
            return result;
        }

        /// <summary>
        /// Asks the local licence service for licence summaries and takes the first one's version
        /// as the highest version the user may install.
        /// </summary>
        public Version GetOnayliVersiyon()
        {
            SsoClientV2 ssoClient = new SsoClientV2();
            ssoClient.Connect(@"//localhost:2023/DorlevelSsoService");
            string v = ssoClient.GetLicenses(0.ToString()).LicenseSummaries[0].Version;
            this.OnayliLisans = v;
            Version version = Version.Parse(v);
            // Version.Parse leaves Revision at -1 for a three-part string, so "8.0.6" becomes
            // 8.0.6.9999 and every revision of that build stays within the licence.
            if (version.Revision < 0)
            {
                version = Version.Parse(v + ".9999");
            }
            return version;

        }
        private bool CheckVersion(PackageFile file)
        {
            return Version.Parse(file.FileVersion).CompareTo(this.EphesusVersionInfo) > 0;
        }
        /// <summary>
        /// A package counts as already present when a folder named after its version with dots
        /// turned into underscores, e.g. 8_0_6_0, exists under localPath.
        /// </summary>
        private bool IfExists(PackageFile file)
        {
            string text = file.FileVersion.Replace('.', '_');
            return Directory.Exists(this.localPath + text);
        }
        /// <summary>
        /// Sorts ascending, folds each package into the next one that shares its major.minor.build,
        /// then re-sorts newest first.
        /// </summary>
        private void MergeFiles(List<PackageFile> list)
        {
            list.Sort((PackageFile emp1, PackageFile emp2) => emp1.VersionInfo.CompareTo(emp2.VersionInfo));
            for (int i = 0; i < list.Count - 1; i++)
            {
                if (list[i].VersionInfo.Major == list[i + 1].VersionInfo.Major && list[i].VersionInfo.Minor == list[i + 1].VersionInfo.Minor && list[i].VersionInfo.Build == list[i + 1].VersionInfo.Build && (list[i].VersionInfo.Major != this.EphesusVersionInfo.Major || list[i].VersionInfo.Minor != this.EphesusVersionInfo.Minor || list[i].VersionInfo.Build != this.EphesusVersionInfo.Build))
                {
                    // The earlier entry's files go first, so during extraction later files
                    // overwrite earlier ones with the same path; the merged size is the sum of
                    // both entries.
                    list[i + 1].Files.InsertRange(0, list[i].Files);
                    list[i + 1].FileType = FileTypes.ftSetPatch;
                    list[i + 1].DocumentURL = list[i].DocumentURL;
                    if (list[i + 1].DocumentURL != null)
                    {
                        list[i + 1].DocumentURLMessage = "Tıklayın...";
                    }
                    list[i + 1].FileSizeKB = list[i + 1].FileSizeKB + list[i].FileSizeKB;
                    list.RemoveAt(i);
                    // Steps back so the merged entry is compared with the following one, letting a
                    // chain like .0, .2, .3 collapse into the .3 entry.
                    i--;
                }
            }
            list.Sort((PackageFile emp1, PackageFile emp2) => emp2.VersionInfo.CompareTo(emp1.VersionInfo));
        }
        /// <summary>
        /// Downloads the package list, filters and fills in the entries, merges them and returns
        /// them newest first, or null when nothing qualifies.
        /// </summary>
        public List<PackageFile> ListFiles()
        {
            using (WebClient client = new WebClient())
            using (StreamReader reader = new StreamReader(client.OpenRead(ftpAdd + this.jsonFile)))
            {

                // Release dates in the JSON are read as day/month/year.
                JSONFileStructure jsonFile = JsonConvert.DeserializeObject<JSONFileStructure>(reader.ReadToEnd(), new JsonSerializerSettings
                {
                    DateFormatString = "dd/MM/yyyy"
                });
                FileRootPath = jsonFile.FileRootPath;
                List<PackageFile> list = new List<PackageFile>();
                foreach (PackageFile emp in jsonFile.Files)
                {
                    if (CheckVersion(emp) && !this.IfExists(emp))
                    {
                        emp.VersionInfo = Version.Parse(emp.FileVersion);
                        emp.Files = new List<string>();
                        emp.Files.Add(emp.FilePath);
                        // Revision 0 marks a full set; any other revision is a patch.
                        if (emp.VersionInfo.Revision == 0)
                        {
                            emp.FileType = FileTypes.ftSet;
                        }
                        else
                        {
                            emp.FileType = FileTypes.ftPatch;
                        }
                        // The size from the JSON is divided by 1024, e.g. 2097152 becomes 2048.
                        emp.FileSizeKB /= 1024f; //binary dosya boyut hesapları
                        if (emp.DocumentURL != null)
                        {
                            emp.DocumentURLMessage = "Tıklayın...";
                        }
                        // Packages above the licensed version are still listed but flagged
                        // Disabled.
                        if(emp.VersionInfo.CompareTo(OnayliLisansInfo) > 0)
                        {
                            emp.Disabled = true;
                        }
                        list.Add(emp);
                    }
                }
                this.MergeFiles(list);
                if (list.Count > 0)
                {
                    return list;
                }
                return null;
            }//client
        }
        /// <summary>
        /// Downloads one remote archive into localPath over FTP and reports progress through pb and
        /// lbl; any exception or a Failed status returns false.
        /// </summary>
        public bool DownloadFile(string FileName)
        {

            try
            {
                // Strips the "Archive" part so the file is saved without that remote folder
                // prefix.
                string LocalFileName = FileName.Replace("Archive", "");
                if (lbl != null)
                {
                    lbl.Invoke(new MethodInvoker(delegate
                    {
                        lbl.Text = "İndiriliyor : " + FileName;
                    }));
                }
                // Connects to the first DNS address of the URL's host and uses the URL's path as
                // the working directory.
                IPHostEntry hostEntry = Dns.GetHostEntry(new Uri(ftpAdd).Host);
                using (var client = new FtpClient())
                {
                    client.Host = hostEntry.AddressList[0].ToString();
                    if (ftpUserName != "") client.Credentials = new NetworkCredential(ftpUserName, ftpPass);
                    client.Connect();
                    client.SetWorkingDirectory(new Uri(ftpAdd).AbsolutePath);

                    Int64 size = client.GetFileSize(FileName);
                    if (pb != null)
                    {
                        pb.Invoke(new MethodInvoker(delegate
                        {
                            // Ten million matches Progres.Report, which scales a 0 to 100
                            // percentage by 100000.
                            pb.Maximum = 10000000;
                            pb.Value = 0;
                        }));
                    }
                    LocalFileName = this.localPath + LocalFileName;
                    Progres<FtpProgress> p = new Progres<FtpProgress>();
                    p.pb = this.pb;
                    p.lbl = this.lbl;
                    p.Filename = FileName;
                    p.FileSize = (int)size;
                    // Overwrites any existing local file and skips verification after the
                    // transfer; p.Report receives the progress callbacks.
                    if (client.DownloadFile(LocalFileName, FileName,FtpLocalExists.Overwrite, FtpVerify.None, p.Report) == FtpStatus.Failed)
                        return false;

                    client.Disconnect();
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Extracts every file entry of a RAR archive into localPath, keeping relative folders,
        /// overwriting existing files and preserving timestamps, then deletes the archive; any
        /// exception returns false and leaves the archive in place.
        /// </summary>
        public bool DecompressFile(string Filename)
        {
            string LocalFileName = Filename.Replace("Archive/", "");
            try
            {
                if (lbl != null)
                {
                    lbl.Invoke(new MethodInvoker(delegate
                    {
                        lbl.Text = "Açılıyor : " + LocalFileName;
                    }));
                }
                if (pb != null)
                {
                    pb.Invoke(new MethodInvoker(delegate
                    {
                        // Extraction reports no percentage, so the bar switches to marquee.
                        pb.Style = ProgressBarStyle.Marquee;
                    }));

                }
                LocalFileName = this.localPath + LocalFileName;

                FileInfo fileInfo = new FileInfo(LocalFileName);
                using (var archive = RarArchive.Open(LocalFileName))
                {
                    foreach (var entry in archive.Entries.Where(entry => !entry.IsDirectory))
                    {
                        entry.WriteToDirectory(this.localPath, new ExtractionOptions()
                        {
                            ExtractFullPath = true,
                            Overwrite = true,
                            PreserveFileTime = true
                        });
                    }
                }
                fileInfo.Delete();
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// With Download false it only reports the newest available version; otherwise it downloads
        /// and extracts that entry. Exceptions, including network errors from ListFiles, become a
        /// Fail result carrying the exception message.
        /// </summary>
        public UpdateResult UpdateDorlevel(bool Download)
        {
            try
            {
                List<PackageFile> list = ListFiles();
                // isAssigned resolves to the object overload here, catching the null that
                // ListFiles returns when nothing qualifies.
                if (!list.isAssigned() || list.Count == 0)
                {
                    return new UpdateResult { _Result = Result.NotAvailable, Mesaj = "Güncelleme bulunamadı.", FileVersion = "" };
                }
                int ni = FindNewestFile(list);
                PackageFile pf = list[ni];
                if (Download == false)
                {
                    return new UpdateResult { _Result = Result.Available, Mesaj = "", FileVersion = pf.FileVersion };
                }else
                return InnerDownload(list[ni]);

            }
            catch (Exception ex)
            {
                return new UpdateResult { _Result = Result.Fail, Mesaj = "Dosya indirilemedi. İndirme işlemine kaldığı yerden devam etmek için ilgili görevi tekrar çalıştırabilirsiniz veya NetUpdate uygulamasını kullanabilirsiniz. " + ex.Message };
            }
        }
        /// <summary>
        /// Downloads all files first and extracts only after every download has succeeded, stopping
        /// at the first failure; the order of Files keeps a merged set extracted before its patch.
        /// </summary>
        private UpdateResult InnerDownload(PackageFile pf)
        {
            for (int i = 0; i < pf.Files.Count; i++)
            {
                if (DownloadFile(pf.Files[i]) == false)
                {
                    return new UpdateResult { _Result = Result.Fail, Mesaj = "Dosya indirilemedi. İndirme işlemine kaldığı yerden devam etmek için ilgili görevi tekrar çalıştırabilirsiniz veya NetUpdate uygulamasını kullanabilirsiniz. ", FileVersion=pf.FileVersion };
                }
            }

            for (int i = 0; i < pf.Files.Count; i++)
            {
                if (DecompressFile(pf.Files[i]) == false)
                {
                    return new UpdateResult { _Result = Result.Fail, Mesaj = "Rar dosya açılamadı.",FileVersion=pf.FileVersion };
                }
            }
            return new UpdateResult { _Result = Result.Downloaded, Mesaj = "", FileVersion = pf.FileVersion };
        }

        int FindNewestFile(List<PackageFile> liste)
        {
            int nw = 0;
            Version newestVersion = new Version(0, 0, 0, 0);
            foreach (PackageFile pf in liste)
            {
                if (pf.VersionInfo.CompareTo(newestVersion) > 0)
                {
                    newestVersion = pf.VersionInfo;
                    nw = liste.IndexOf(pf);
                }
            }
            return nw;

        }
        #endregion
        /// <summary>
        /// Turns FluentFTP progress callbacks into progress bar and label updates on the controls'
        /// threads.
        /// </summary>
        public class Progres<T> : IProgress<FtpProgress>
        {
            public ProgressBar pb;
            public Label lbl;
            public string Filename;
            public int FileSize;
            public void Report(FtpProgress value)
            {
                // Bytes received so far: FileSize 52428800 at 50 percent gives 26214400 bytes,
                // shown as 25.00 MB, with the bar at 5000000 of 10000000.
                double downloaded = FileSize * value.Progress / 100;
                if (pb != null)
                {
                    pb.Invoke(new MethodInvoker(delegate
                    {
                        pb.Value = (int)(value.Progress * 100000);
                    }));
                }
                if (lbl != null)
                {
                    lbl.Invoke(new MethodInvoker(delegate
                    {
                        lbl.Text = "İndiriliyor : " + Filename + "      " + (downloaded/1024/1024).ToString("F2") + " MB      % " + value.Progress.ToString("F2") + "      " + value.TransferSpeedToString();
                    }));
                }
            }
        }
    }
}
