// Plain stand-in of the host ERP: the standard dictionaries a new database holds, in their plainest form; it is not the host.
using System;
using Soneta.Core;
using Soneta.CRM;
using Soneta.EwidencjaVat;
using Soneta.Kasa;
using Soneta.Types;
using Soneta.Waluty;

namespace Soneta.Business
{
    internal static class Slowniki
    {
        internal static void Wypelnij(Session s)
        {
            var polska = Kraj(s, "Polska", "PL", "POL", true);
            Kraj(s, "Niemcy", "DE", "DEU", true);
            Kraj(s, "Czechy", "CZ", "CZE", true);
            Kraj(s, "Francja", "FR", "FRA", true);
            Kraj(s, "Stany Zjednoczone", "US", "USA", false);

            foreach (var symbol in new[] { "SPT", "SPTUE" })
                Dodaj(s, new SprzedazEwidencja.SprzedazEwidencjaDefDok { Symbol = symbol, Typ = "Sprzedaż ewidencja" });
            foreach (var symbol in new[] { "ZR", "ZUE" })
                Dodaj(s, new ZakupEwidencja.ZakupEwidencjaDefDok { Symbol = symbol, Typ = "Zakup ewidencja" });

            Stawka(s, polska, StatusStawkiVat.Normalna, 0.23m).Guid = DefinicjaStawkiVat.Op23;
            Stawka(s, polska, StatusStawkiVat.Normalna, 0.08m);
            Stawka(s, polska, StatusStawkiVat.Normalna, 0.05m);
            Stawka(s, polska, StatusStawkiVat.ZeroKrajowa, 0m);
            Stawka(s, polska, StatusStawkiVat.Zwolniona, 0m);

            Dodaj(s, new SposobZaplaty { Typ = TypySposobowZaplaty.Gotówka }).Guid = SposobZaplaty.Gotówka;
            Dodaj(s, new SposobZaplaty { Typ = TypySposobowZaplaty.Przelew }).Guid = SposobZaplaty.Przelew;

            foreach (var symbol in new[] { "PLN", "EUR", "USD" })
                Dodaj(s, new Waluta { Symbol = symbol });
            Dodaj(s, new TabelaKursowa { Symbol = "NBP" });

            Procedury(s, TypProceduryVAT.SPRZEDAZY, "SW", "EE", "TP", "TT_WNT", "TT_D", "MR_T", "MR_UZ", "I_42", "I_63", "B_SPV", "B_SPV_DOSTAWA", "B_MPV_PROWIZJA", "MPP");
            Procedury(s, TypProceduryVAT.ZAKUPY, "MPP", "IMP");
            Procedury(s, TypProceduryVAT.GRUPYTOWAROWE, "01", "02", "03", "04", "05", "06", "07", "08", "09", "10", "11", "12", "13");
            Procedury(s, TypProceduryVAT.TypSPRZEDAZYJPK, "RO", "WEW", "FP");
            Procedury(s, TypProceduryVAT.TypZAKUPUJPK, "MK", "VAT_RR", "WEW");

            Dodaj(s, new Kontrahent { Nazwa = "Incydentalny", EuVAT = "" }).Guid = Kontrahenci.IncydentalnyGuid;
        }

        private static T Dodaj<T>(Session s, T row) where T : Row
        {
            s.Dodaj(row);
            return row;
        }

        private static KrajTbl Kraj(Session s, string nazwa, string kod2, string kod3, bool ue)
            => Dodaj(s, new KrajTbl { Nazwa = nazwa, Kod2 = kod2, Kod3 = kod3, CzyPolska = kod2 == "PL", UE = ue });

        private static DefinicjaStawkiVat Stawka(Session s, KrajTbl kraj, StatusStawkiVat status, decimal procent)
        {
            var d = Dodaj(s, new DefinicjaStawkiVat());
            d.Stawka.Procent = new Percent(procent);
            d.Stawka.Status = status;
            d.Stawka.Kraj = kraj;
            return d;
        }

        private static void Procedury(Session s, TypProceduryVAT typ, params string[] symbole)
        {
            foreach (var symbol in symbole) Dodaj(s, new ProceduraVAT { Typ = typ, Symbol = symbol });
        }
    }
}
