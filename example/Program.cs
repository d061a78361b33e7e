// Plays the caller's part for the three libraries. The first argument is the download address.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Dorlevel.EFatura.DataObjects;
using LUpdateClass;
using NetOpenX.Rest.Model.Enums;

static class Program
{
    static void Main(string[] args)
    {
        // The placeholder takes the table prefix; with "dbo." the statement targets
        // dbo.TBLEFATURALOG.
        Console.WriteLine(string.Format(SqlStrings.InsertEFaturaLog, "dbo."));
        foreach (JTVTTipi tip in Enum.GetValues(typeof(JTVTTipi)))
            Console.WriteLine(tip + " = " + (int)tip);

        // The constructor still reads the registry, ephesus.exe and the licence before the address
        // is replaced. The address must end with "/" because file names are appended to it.
        FtpController controller = new FtpController { ftpAdd = args[0] };
        List<PackageFile> rows = controller.ListFiles();
        if (rows == null)
            Console.WriteLine("No package is newer than the installed version.");
        else
            foreach (PackageFile row in rows)
                Console.WriteLine(row.FileVersion + " " + row.FileTypeStr + " " + row.FileSizeKB + " KB " + string.Join(" ", row.Files) + " Disabled=" + row.Disabled + " " + row.DocumentURLMessage);
        UpdateResult result = controller.UpdateDorlevel(false);
        Console.WriteLine("UpdateDorlevel(false): " + result._Result + " " + result.FileVersion + " " + result.Mesaj);

        // The form is shown so the bar and label have handles for Invoke.
        using (Form form = new Form())
        {
            controller.pb = new ProgressBar { Dock = DockStyle.Top };
            controller.lbl = new Label { Dock = DockStyle.Bottom };
            form.Controls.Add(controller.pb);
            form.Controls.Add(controller.lbl);
            form.Show();
            result = controller.UpdateDorlevel(true);
            Console.WriteLine("UpdateDorlevel(true): " + result._Result + " " + result.FileVersion + " " + result.Mesaj);
            Console.WriteLine("Label: " + controller.lbl.Text);
        }
    }
}
