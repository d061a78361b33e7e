using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Dorlevel.EFatura.DataObjects;
using NetOpenX.Rest.Model.Enums;
using Xunit;

public class PartsTests
{
    [Fact]
    public void EnumsKeepTheNumbersCallersSend()
    {
        // These numbers are pinned because callers send the integer value, not the name.
        Assert.Equal(new[] { 0, 1, 2, 3 }, new[] { JTVTTipi.vtMSSQL, JTVTTipi.vtReserved, JTVTTipi.vtOracle, JTVTTipi.vtAS400 }.Select(v => (int)v));
        Assert.Equal(new[] { 0, 1, 2, 3, 4 }, new[] { JTUskDurumu.uskYeni, JTUskDurumu.uskBasladi, JTUskDurumu.uskDurduruldu, JTUskDurumu.uskTamamlandi, JTUskDurumu.uskIptalEdildi }.Select(v => (int)v));
        Assert.Equal(new[] { 0, 1, 2, 3, 4 }, new[] { JTUskSonucDurum.usdHicbiri, JTUskSonucDurum.usdOnceHata, JTUskSonucDurum.usdUretim, JTUskSonucDurum.usdUretimHata, JTUskSonucDurum.usdOnemsizHata }.Select(v => (int)v));
    }

    [Fact]
    public void InsertsListParametersInColumnOrderAndTakeTheTablePrefix()
    {
        // Collects every public static string on SqlStrings that starts with INSERT; 23 are
        // expected.
        var inserts = typeof(SqlStrings).GetFields(BindingFlags.Public | BindingFlags.Static)
            .Select(f => (string)f.GetValue(null)).Where(s => s.TrimStart().StartsWith("INSERT")).ToList();
        Assert.Equal(23, inserts.Count);
        foreach (string sql in inserts)
        {
            // Groups hold table, column list and value list. The parameter names, stripped of @ or
            // :, must equal the columns in the same order.
            Match m = Regex.Match(sql, @"INSERT INTO (\S+?)\s*\(([^)]*)\)\s*VALUES\s*\(([^)]*)\)");
            Assert.True(m.Success, sql);
            var columns = m.Groups[2].Value.Split(',').Select(c => c.Trim());
            var parameters = m.Groups[3].Value.Split(',').Select(p => p.Trim().TrimStart('@', ':'));
            Assert.Equal(columns, parameters);
        }
        Assert.StartsWith("INSERT INTO dbo.TBLEFATURALOG(", string.Format(SqlStrings.InsertEFaturaLog, "dbo."));
    }
}
