using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using LUpdateClass;
using SharpCompress.Crypto;
using Xunit;

// Lays out a program folder holding the ephesus.exe stand-in and a download folder, and starts the
// stand-in (registry value and SSO service) and Debian's python3 HTTP and FTP servers on that folder.
public class UpdateHost : IDisposable
{
    /// <summary>
    /// A fresh folder per fixture keeps runs apart.
    /// </summary>
    public readonly string Root = Path.Combine(Path.GetTempPath(), "lupdate-" + Guid.NewGuid().ToString("N"));
    public readonly string ProgramFolder, Www, Address;
    readonly List<Process> servers = new List<Process>();

    public UpdateHost()
    {
        // The program folder sits in Root, so localPath "prog/../" resolves to Root and downloads
        // and version folders land there.
        ProgramFolder = Path.Combine(Root, "prog");
        Www = Path.Combine(Root, "www");
        Directory.CreateDirectory(ProgramFolder);
        Directory.CreateDirectory(Path.Combine(Www, "Archive"));
        foreach (string file in new[] { "ephesus.exe", "Dorlevel.Framework.dll" })
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(ProgramFolder, file));
        // Port 0 lets the system pick a free port; its number is reused for the HTTP server.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        Address = "http://localhost:" + port + "/";
        // Port 2023 matches the SSO address GetOnayliVersiyon connects to.
        Start("mono", Path.Combine(ProgramFolder, "ephesus.exe"), 2023);
        Start("/usr/bin/python3", "-m http.server " + port + " --bind 127.0.0.1 -d " + Www, port);
        // Port 21 because DownloadFile sets only the host. FTP and HTTP serve the same Www folder.
        Start("/usr/bin/python3", "-m pyftpdlib -i 127.0.0.1 -p 21 -d " + Www, 21);
    }

    void Start(string file, string arguments, int port)
    {
        var process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        servers.Add(process);
        // Polls every 100 ms; after about 300 failed tries the SocketException escapes.
        for (int i = 0; ; i++)
        {
            try { using (new TcpClient("127.0.0.1", port)) return; }
            catch (SocketException) when (i < 300) { System.Threading.Thread.Sleep(100); }
        }
    }

    public FtpController Controller()
    {
        return new FtpController { ftpAdd = Address };
    }

    public void Serve(params string[] packages)
    {
        // Rewrites files.json, so each test replaces the previous package list.
        File.WriteAllText(Path.Combine(Www, "files.json"), "{\"FileRootPath\":\"\",\"Files\":[" + string.Join(",", packages) + "]}");
    }

    // A stored RAR 4 archive in Archive/ holding one file.
    public void Rar(string archive, string name, string text)
    {
        // Packed and unpacked sizes are both the text length because the data is stored
        // uncompressed.
        byte[] data = Encoding.UTF8.GetBytes(text), nameBytes = Encoding.ASCII.GetBytes(name);
        var header = new BinaryWriter(new MemoryStream());
        header.Write(data.Length); header.Write(data.Length); header.Write((byte)0); header.Write(Crc32Stream.Compute(data));
        header.Write(0x50210000); header.Write((byte)20); header.Write((byte)0x30); header.Write((ushort)nameBytes.Length); header.Write(0x20); header.Write(nameBytes);
        using (var w = new BinaryWriter(File.Create(Path.Combine(Www, "Archive", archive + ".rar"))))
        {
            w.Write(new byte[] { 0x52, 0x61, 0x72, 0x21, 0x1A, 0x07, 0x00 });
            Block(w, 0x73, 0, new byte[6]);
            Block(w, 0x74, 0x8000, ((MemoryStream)header.BaseStream).ToArray());
            w.Write(data);
            Block(w, 0x7B, 0x4000, new byte[0]);
        }
    }

    static void Block(BinaryWriter w, byte type, ushort flags, byte[] rest)
    {
        var head = new List<byte> { type };
        head.AddRange(BitConverter.GetBytes(flags));
        head.AddRange(BitConverter.GetBytes((ushort)(7 + rest.Length)));
        head.AddRange(rest);
        w.Write((ushort)Crc32Stream.Compute(head.ToArray()));
        w.Write(head.ToArray());
    }

    public void Dispose()
    {
        // Servers are killed before the folder is deleted so none holds files in it.
        foreach (Process process in servers)
            process.Kill();
        Directory.Delete(Root, true);
    }
}

public class UpdateTests : IClassFixture<UpdateHost>
{
    readonly UpdateHost host;

    public UpdateTests(UpdateHost host)
    {
        this.host = host;
    }

    static string Package(string version, int bytes, string document = null)
    {
        return "{\"FilePath\":\"Archive/" + version.Replace('.', '_') + ".rar\",\"FileSizeKB\":" + bytes + ",\"ReleaseDate\":\"01/12/2026\",\"FileVersion\":\"" + version + "\""
            + (document == null ? "" : ",\"DocumentURL\":\"" + document + "\"") + "}";
    }

    [Fact]
    public void ConstructorReadsProgramFolderInstalledVersionAndLicence()
    {
        var controller = new FtpController();
        Assert.Equal(host.ProgramFolder, FtpController.GetDorlevelProgramDizin());
        Assert.Equal(new Version(9, 0, 1, 0), controller.EphesusVersionInfo);
        Assert.Equal("0.0.0", controller.OnayliLisans);
        Assert.Equal(new Version(0, 0, 0, 9999), controller.OnayliLisansInfo);
    }

    [Fact]
    public void ListFilesMergesANewerBuildsSetAndPatchNewestFirst()
    {
        host.Serve(Package("9.0.0.5", 1024), Package("9.0.1.3", 1024), Package("9.0.2.0", 1024),
            Package("9.0.3.0", 2048, "http://localhost/notes"), Package("9.0.3.1", 1024));
        Directory.CreateDirectory(Path.Combine(host.Root, "9_0_2_0"));
        FtpController controller = host.Controller();

        List<PackageFile> rows = controller.ListFiles();
        Assert.Equal(new[] { "9.0.3.1", "9.0.1.3" }, rows.Select(r => r.FileVersion));
        Assert.Equal("Set+Patch", rows[0].FileTypeStr);
        Assert.Equal(new[] { "Archive/9_0_3_0.rar", "Archive/9_0_3_1.rar" }, rows[0].Files);
        Assert.Equal(3f, rows[0].FileSizeKB);
        Assert.Equal("Tıklayın...", rows[0].DocumentURLMessage);
        Assert.Equal("Patch", rows[1].FileTypeStr);
        Assert.Null(rows[1].DocumentURLMessage);
        // Every entry is above licence 0.0.0.9999.
        Assert.All(rows, r => Assert.True(r.Disabled));

        controller.OnayliLisansInfo = new Version(9, 0, 1, 9999);
        Assert.Equal(new[] { true, false }, controller.ListFiles().Select(r => r.Disabled));

        host.Serve(Package("9.0.0.5", 1024));
        Assert.Null(controller.ListFiles());
    }

    [Fact]
    public void UpdateWithoutDownloadTellsWhetherANewerVersionIsThere()
    {
        FtpController controller = host.Controller();
        host.Serve(Package("9.0.1.3", 1024), Package("9.0.4.0", 1024));
        UpdateResult result = controller.UpdateDorlevel(false);
        Assert.Equal(Result.Available, result._Result);
        Assert.Equal("9.0.4.0", result.FileVersion);

        host.Serve(Package("9.0.0.5", 1024));
        result = controller.UpdateDorlevel(false);
        Assert.Equal(Result.NotAvailable, result._Result);
        Assert.Equal("Güncelleme bulunamadı.", result.Mesaj);
    }

    [Fact]
    public void UpdateWithDownloadUnpacksEveryArchiveOfTheNewestPackage()
    {
        host.Serve(Package("9.0.5.0", 2048), Package("9.0.5.1", 1024));
        // Both archives write the same path; the patch is extracted second, so its text wins.
        host.Rar("9_0_5_0", "9_0_5_0\\app.txt", "set");
        host.Rar("9_0_5_1", "9_0_5_0\\app.txt", "patch");
        using (var form = new Form())
        {
            FtpController controller = host.Controller();
            controller.pb = new ProgressBar();
            controller.lbl = new Label();
            form.Controls.Add(controller.pb);
            form.Controls.Add(controller.lbl);
            form.Show();

            UpdateResult result = controller.UpdateDorlevel(true);
            Assert.Equal(Result.Downloaded, result._Result);
            Assert.Equal("9.0.5.1", result.FileVersion);
            Assert.Equal("patch", File.ReadAllText(Path.Combine(host.Root, "9_0_5_0", "app.txt")));
            Assert.False(File.Exists(Path.Combine(host.Root, "9_0_5_0.rar")) || File.Exists(Path.Combine(host.Root, "9_0_5_1.rar")));
            // The last status is the second archive being opened.
            Assert.Equal("Açılıyor : 9_0_5_1.rar", controller.lbl.Text);
            // The final progress report reaches 100%, which fills the bar.
            Assert.Equal(controller.pb.Maximum, controller.pb.Value);
            Assert.Equal(ProgressBarStyle.Marquee, controller.pb.Style);
        }
    }

    [Fact]
    public void UpdateFailsWhenAnArchiveIsMissingOrNoRarOrTheAddressFails()
    {
        FtpController controller = host.Controller();
        // No archive is served, so the FTP download fails.
        host.Serve(Package("9.0.6.0", 1024));
        UpdateResult result = controller.UpdateDorlevel(true);
        Assert.Equal(Result.Fail, result._Result);
        Assert.StartsWith("Dosya indirilemedi.", result.Mesaj);

        host.Serve(Package("9.0.7.0", 1024));
        // The file downloads but cannot be opened as RAR.
        File.WriteAllText(Path.Combine(host.Www, "Archive", "9_0_7_0.rar"), "no rar");
        result = controller.UpdateDorlevel(true);
        Assert.Equal(Result.Fail, result._Result);
        Assert.Equal("Rar dosya açılamadı.", result.Mesaj);

        // Port 1 refuses the connection, so ListFiles throws and the exception message follows the
        // fixed text.
        controller.ftpAdd = "http://localhost:1/";
        result = controller.UpdateDorlevel(false);
        Assert.Equal(Result.Fail, result._Result);
        Assert.False(result.Mesaj.EndsWith("kullanabilirsiniz. "), result.Mesaj);
    }
}
