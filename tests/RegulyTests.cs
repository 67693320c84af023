/*
 * Checks the importer's field rules without a whole file. It covers how NIP numbers are cleaned
 * and prefixed, and how one-line address strings split into postal code, town, street and numbers.
 * It also covers how a country name or code sets a contractor's country and kind, and how invoice
 * net, VAT and gross come from the P_13, P_14 and P_15 fields. The country test adds contractors
 * in a committed transaction before calling the method under test.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PriveTec.ImporterJPK._dodatek._config.model;
using PriveTec.ImporterJPK._dodatek.model;
using PriveTec.ImporterJPK._dodatek.model._Enova;
using PriveTec.ImporterJPK._dodatek.model._Enova.xml;
using PriveTec.ImporterJPK._dodatek.model._JednolityEPK;
using PriveTec.ImporterJPK.Utils;
using Soneta.Business;
using Soneta.Core;
using Soneta.CRM;
using Xunit;

public class RegulyTests
{
    [Fact]
    public void FormatowanieNip()
    {
        // Dashes, spaces and dots are stripped in each case. The flag true drops a PL prefix, yet
        // a DE prefix is still put in front, and a lone '-' passes through unchanged.
        Assert.Equal("1234563218", Tools.FormatujNIP(new KontrahentXML { NIP = "123-456-32-18", NIP_PREFIX = "PL" }, true));
        Assert.Equal("PL1234563218", Tools.FormatujNIP(new KontrahentXML { NIP = "123-456 32.18", NIP_PREFIX = "PL" }, false));
        Assert.Equal("PL1234563218", Tools.FormatujNIP(new KontrahentXML { NIP = "PL 123-456-32-18", NIP_PREFIX = "PL" }, false));
        Assert.Equal("DE811907980", Tools.FormatujNIP(new KontrahentXML { NIP = "811907980", NIP_PREFIX = "DE" }, true));
        Assert.Equal("-", Tools.FormatujNIP(new KontrahentXML { NIP = "-" }, true));

        // The static overload reads its flag the other way: true puts the upper-cased prefix in
        // front and false strips a prefix already present. A fourth argument of true with no
        // prefix leaves the dashes in place.
        Assert.Equal("PL1234563218", KontrahentXML.FormatujNIP("123-456 32.18", "pl", true));
        Assert.Equal("1234563218", KontrahentXML.FormatujNIP("PL1234563218", "PL", false));
        Assert.Equal("123-456-32-18", KontrahentXML.FormatujNIP("123-456-32-18", null, false, true));

        using var s = new Login().CreateSession(false, false);
        var ustawienia = new UstawieniaEnova(s);
        // GetNIP turns the placeholders BRAK and '-' into an empty string, whereas
        // Tools.FormatujNIP kept '-'.
        Assert.Equal("", new KontrahentXML { NIP = "BRAK" }.GetNIP(ustawienia));
        Assert.Equal("", new KontrahentXML { NIP = "-" }.GetNIP(ustawienia));
        // A foreign number given with the Polish prefix loses the doubled "PL".
        Assert.Equal("DE811907980", new KontrahentXML { NIP = "DE811907980", NIP_PREFIX = "PL" }.GetNIP(ustawienia));
    }

    [Fact]
    public void AdresEDzieliAdres()
    {
        // The part holding the code gives the code and the town, which fills both miastoPoczta and
        // miasto. '5/3' splits at the slash into house 5 and flat 3.
        var a = new AdresE("00-950 Warszawa, ul. Długa 5/3");
        Assert.Equal(("00-950", "Warszawa", "Warszawa", "Długa", "5", "3"), (a.kodPocztowy, a.miastoPoczta, a.miasto, a.ulica, a.nrDomu, a.nrLokalu));

        // Without a comma the code and town may follow the street. The 'UL.' marker is dropped
        // whatever its case. A letter stays with the house number, and with no slash the flat
        // number is empty.
        var b = new AdresE("UL. Róż 7A 30-001 Kraków");
        Assert.Equal(("30-001", "Kraków", "Róż", "7A", ""), (b.kodPocztowy, b.miastoPoczta, b.ulica, b.nrDomu, b.nrLokalu));

        // A five-digit code without a dash comes back as '60 - 100', with spaces around the dash,
        // unlike a code already written with one.
        var c = new AdresE("Polna 12 60100 Poznań");
        Assert.Equal(("60 - 100", "12"), (c.kodPocztowy, c.nrDomu));

        // The street before the code part, and the street after a part that starts with the code.
        var d = new AdresE("ul. Długa 5/3, 00-950 Warszawa");
        Assert.Equal(("00-950", "Warszawa", "Długa", "5", "3"), (d.kodPocztowy, d.miastoPoczta, d.ulica, d.nrDomu, d.nrLokalu));
        var e = new AdresE("00950 Warszawa, ul. Długa 5");
        Assert.Equal(("00 - 950", "Długa", "5"), (e.kodPocztowy, e.ulica, e.nrDomu));

        // A null address gives an empty postal code rather than a null.
        Assert.Equal("", new AdresE(null).kodPocztowy);

        // Empty parts leave the address as it was.
        var adres = new Adres { Ulica = "Stara", NrDomu = "1", Miejscowosc = "Gdańsk" };
        // Only code and town come from '80-001 Gdańsk', so Ulica and NrDomu keep Stara and 1 while
        // Poczta takes Gdańsk.
        KontrahentXML.CopyTo(adres, "80-001 Gdańsk");
        Assert.Equal(("Stara", "1", "80-001", "Gdańsk"), (adres.Ulica, adres.NrDomu, adres.KodPocztowyS, adres.Poczta));
    }

    [Fact]
    public void KrajIRodzajKontrahenta()
    {
        using var s = new Login().CreateSession(false, false);
        var kontrahenci = CRMModule.GetInstance(s).Kontrahenci;
        (string, string, RodzajPodmiotu) Uzupelnij(string kraj)
        {
            var k = new Kontrahent { RodzajPodmiotu = RodzajPodmiotu.Krajowy };
            // Each call adds a fresh Krajowy contractor in a committed transaction before the
            // country is set, so every case starts from the same kind.
            using (var t = s.Logout(true)) { kontrahenci.AddRow(k); t.Commit(); }
            KontrahentXML.UzupelnijKrajKontrahenta(k, kraj);
            return (k.Adres.Kraj, k.Adres.KodKraju, k.RodzajPodmiotu);
        }

        // An EU code or Polish EU name gives Wspolnotowy. USA gives Zagraniczny with the full
        // Polish name. An unknown value is kept as the name with no code, and the kind stays
        // Krajowy.
        Assert.Equal(("Niemcy", "DE", RodzajPodmiotu.Wspolnotowy), Uzupelnij("DE"));
        Assert.Equal(("Czechy", "CZ", RodzajPodmiotu.Wspolnotowy), Uzupelnij("Czechy"));
        Assert.Equal(("Stany Zjednoczone", "US", RodzajPodmiotu.Zagraniczny), Uzupelnij("USA"));
        Assert.Equal(("XX", null, RodzajPodmiotu.Krajowy), Uzupelnij("XX"));
    }

    [Fact]
    public void KwotyIStawkiFaktury()
    {
        using var s = new Login().CreateSession(false, false);
        var import = new PridarexImportXmlJPK(Host.Strona(s));
        var pl = new CultureInfo("en-US");

        // Example: rate 2 gives net 500 and VAT 40. P_13_5 70 and P_13_7 30 add to the net without
        // VAT, so net 600 = 500 + 70 + 30 and gross is P_15 640. Three lines come out in the order
        // Normalna at 8%, ZeroKrajowa and Zwolniona.
        var faktura = new FakturaJPK { RodzajFaktury = "VAT", P_13_2 = "500.00", P_14_2 = "40.00", P_13_5 = "70.00", P_13_7 = "30.00", P_15 = "640.00" };
        var pozycje = new List<PozycjeXml>();
        import.GetNettoBruttoVAT(out var netto, out var brutto, out var vat, faktura, pl, new List<FakturaJPKWiersz>(), pozycje);
        Assert.Equal((600m, 640m, 40m), (netto, brutto, vat));
        Assert.Equal(new[] { (StatusStawkiVat.Normalna, 8m), (StatusStawkiVat.ZeroKrajowa, 0m), (StatusStawkiVat.Zwolniona, 0m) },
            pozycje.Select(p => (p.STATUS_STAWKI, p.STAWKA_VAT)));

        // When the first-rate net equals the total P_15, the net is the sum of the lines' P_11.
        var p15 = new FakturaJPK { RodzajFaktury = "VAT", P_13_1 = "100.00", P_14_1 = "23.00", P_15 = "100.00" };
        var wiersze = new List<FakturaJPKWiersz> { new FakturaJPKWiersz { P_11 = "60.00" }, new FakturaJPKWiersz { P_11 = "30.00" } };
        // The list is reused, so it is cleared to make pozycje[0] the line from this call.
        pozycje.Clear();
        import.GetNettoBruttoVAT(out netto, out brutto, out vat, p15, pl, wiersze, pozycje);
        Assert.Equal((90m, 123m, 23m), (netto, brutto, vat));
        // Trace: line net 90 = 60 + 30 and VAT 23 comes from P_14_1, so line gross is 113 = 90 +
        // 23. The rate 26 is 23 / 90 = 25.6% rounded. The invoice gross stays 123 = 100 + 23.
        Assert.Equal((90m, 23m, 113m, 26m), (pozycje[0].NETTO, pozycje[0].VAT, pozycje[0].BRUTTO, pozycje[0].STAWKA_VAT));
    }
}
