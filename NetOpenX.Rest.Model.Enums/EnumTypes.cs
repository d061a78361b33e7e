namespace NetOpenX.Rest.Model.Enums
{
    public enum JTUskDurumu
    {
        uskYeni = 0,
        uskBasladi = 1,
        uskDurduruldu = 2,
        uskTamamlandi = 3,
        uskIptalEdildi = 4
    }

    public enum JTUskSonucDurum
    {
        usdHicbiri = 0,
        usdOnceHata = 1,
        usdUretim = 2,
        usdUretimHata = 3,
        usdOnemsizHata = 4
    }

    public enum JTVTTipi
    {
        vtMSSQL = 0,
        /// <summary>
        /// Holds value 1 so vtOracle and vtAS400 keep their numbers 2 and 3.
        /// </summary>
        vtReserved = 1,
        vtOracle = 2,
        vtAS400 = 3
    }
}
