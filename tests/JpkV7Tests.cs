/*
 * Imports the V7 files in both variants and checks the documents, the VAT procedures linked to
 * them and their JPK document types. Then each optional flag of the page (WNT, VAT split, WDT) is
 * turned on in turn, and each test checks how the flag changes the same import. The theory also
 * runs the XML reader alone to check the declared period.
 */
using System.IO;
using System.Linq;
using PriveTec.ImporterJPK._dodatek._impPage;
using PriveTec.ImporterJPK._dodatek.model._Enova;
using Soneta.Business;
using Soneta.Business.UI;
using Soneta.Core;
using Soneta.EwidencjaVat;
using Xunit;

public class JpkV7Tests
{
    /// <summary>
    /// Filters by type because one number can belong to two documents, as WNT/1/2024 and PV/1/2024
    /// do. Single throws when the type has no document or more than one.
    /// </summary>
    private static T Dokument<T>(Session s, string numer) where T : DokEwidencji
        => Host.Dokumenty(s, numer).OfType<T>().Single();

    /// <summary>
    /// Joins each linked procedure's type and symbol as "Type:Symbol" and sorts them, so the
    /// expected arrays don't depend on the order the links were created in.
    /// </summary>
    private static string[] Procedury(Session s, HandlowyEwidencja dok)
        => CoreModule.GetInstance(s).RelProceduryVAT.Where(r => r.Dokument == dok).Select(r => r.Procedura.Typ + ":" + r.Procedura.Symbol).OrderBy(x => x).ToArray();

    [Theory]
    [InlineData("jpk_v7m.xml")]
    [InlineData("jpk_v7k.xml")]
    public void ImportV7ZProcedurami(string plik)
    {
        using var s = new Login().CreateSession(false, false);

        var box = Host.Importuj(s, plik);

        Assert.Equal(MessageBoxInformationType.Information, box.Type);
        // Both variants must give the same seven documents, the same procedure links and the same
        // JPK types.
        Assert.Contains("Zaimportowano Dokumentow: 7/7.", box.Text);
        var sprzedaz = Dokument<SprzedazEwidencja>(s, "FV/20/2024");
        Assert.Equal(new[] { "GRUPYTOWAROWE:01", "SPRZEDAZY:MPP", "SPRZEDAZY:SW" }, Procedury(s, sprzedaz));
        Assert.Equal("FP", sprzedaz.TypDokumentuJPK.Symbol);
        var zakup = Dokument<ZakupEwidencja>(s, "D/90/2024");
        Assert.Equal(new[] { "ZAKUPY:IMP" }, Procedury(s, zakup));
        Assert.Equal("MK", zakup.TypDokumentuJPK.Symbol);
        // Without the procedure flags, each of these numbers yields two documents. The WNT test
        // below expects no sale among them once its flag is set, and the split test expects a
        // single purchase for PV/1/2024.
        Assert.Equal(2, Host.Dokumenty(s, "WNT/1/2024").Length);
        Assert.Equal(2, Host.Dokumenty(s, "PV/1/2024").Length);
        // Without ProceduraWDT, the WDT sale stays on SPT; compare
        // ProceduraWdtZapisujeSprzedazNaDefinicjiUnijnej.
        Assert.Equal("SPT", Dokument<SprzedazEwidencja>(s, "WDT/1/2024").Definicja.Symbol);

        // Reads the same bytes with WczytajXml and then ReadXml to reach the parsed header. The
        // period comes back as strings, with the month as "3" and no leading zero.
        var import = new PridarexImportXmlJPK(Host.Strona(s));
        var jpk = new NamedStream(plik, File.ReadAllBytes(Path.Combine("data", plik)));
        import.WczytajXml(jpk);
        import.ReadXml(jpk);
        Assert.Equal(("2024", "3"), (import.jednolityEPK.Naglowek.Rok, import.jednolityEPK.Naglowek.Miesiac));
    }

    [Fact]
    public void DokumentyBezNipuIdaDoKontrahentaOTejSamejNazwie()
    {
        using var s = new Login().CreateSession(false, false);

        // A sale and a purchase under names already collected with a NIP, now without one.
        var box = Host.Importuj(Host.Strona(s), "jpk_v7m.xml", "</Ewidencja>",
            "<SprzedazWiersz><NazwaKontrahenta>Odbiorca S.A.</NazwaKontrahenta><DowodSprzedazy>FV/21/2024</DowodSprzedazy><DataWystawienia>2024-03-06</DataWystawienia><K_19>100.00</K_19><K_20>23.00</K_20></SprzedazWiersz>" +
            "<ZakupWiersz><NazwaDostawcy>Dostawca Sp. z o.o.</NazwaDostawcy><DowodZakupu>D/91/2024</DowodZakupu><DataZakupu>2024-03-04</DataZakupu><K_42>100.00</K_42><K_43>23.00</K_43></ZakupWiersz></Ewidencja>");

        // Seven documents come from the file and two are appended.
        Assert.Contains("Zaimportowano Dokumentow: 9/9.", box.Text);
        // The NIP-less sale and purchase reuse the contractors already created from the file under
        // the same names, so no new contractor appears.
        Assert.Same(Dokument<SprzedazEwidencja>(s, "FV/20/2024").Podmiot, Dokument<SprzedazEwidencja>(s, "FV/21/2024").Podmiot);
        Assert.Same(Dokument<ZakupEwidencja>(s, "D/90/2024").Podmiot, Dokument<ZakupEwidencja>(s, "D/91/2024").Podmiot);
    }

    [Fact]
    public void ProceduraWntGenerujeVatNaleznyINaliczony()
    {
        using var s = new Login().CreateSession(false, false);
        var strona = Host.Strona(s);
        strona.Params.ProceduraWNT = true;

        Host.Importuj(strona, "jpk_v7m.xml");

        var zakup = Dokument<ZakupEwidencja>(s, "WNT/1/2024");
        Assert.Empty(Host.Dokumenty(s, "WNT/1/2024").OfType<SprzedazEwidencja>());
        // The purchase moves to ZUE, is not subject to VAT, keeps its value of 500 and has no VAT
        // rows of its own.
        Assert.Equal(("ZUE", false, 500m), (zakup.Definicja.Symbol, zakup.PodlegaVAT, zakup.Wartosc.Value));
        Assert.Empty(zakup.NagEwidencjiVAT.Elementy);
        foreach (var wygenerowany in new VATEwidencja[] { Dokument<FWUENabyciaNależnyEwidencja>(s, "WNT/1/2024"), Dokument<FWUENabyciaNaliczonyEwidencja>(s, "WNT/1/2024") })
        {
            var wiersz = wygenerowany.NagEwidencjiVAT.Elementy.Single();
            // Each of the two generated documents has one 23% row, 500 × 0.23 = 115: one document
            // is output VAT and the other input VAT.
            Assert.Equal((0.23m, 500m, 115m), (wiersz.DefinicjaStawki.Stawka.Procent.Value, wiersz.Netto.Value, wiersz.VAT.Value));
        }
        // Assert.Contains on the list of log lines needs a whole line to be equal, not a
        // substring, unlike the checks on box.Text.
        Assert.Contains("Dokumentów VAT należny/naliczony: 1", Log.Lines("Import"));
    }

    [Fact]
    public void PodzialVatDzieliPierwszyWierszZakupu()
    {
        using var s = new Login().CreateSession(false, false);
        var strona = Host.Strona(s);
        strona.Params.ProceduraPodzielVAT = true;

        Host.Importuj(strona, "jpk_v7m.xml");

        var zakup = Assert.IsType<ZakupEwidencja>(Assert.Single(Host.Dokumenty(s, "PV/1/2024")));
        var wiersze = zakup.NagEwidencjiVAT.Elementy.Select(e => (e.Netto.Value, e.VAT.Value, e.Brutto.Value)).ToArray();
        // With the split, PV/1/2024 becomes one purchase with two identical rows, each 500 + 115 =
        // 615.
        Assert.Equal(new[] { (500m, 115m, 615m), (500m, 115m, 615m) }, wiersze);
        // As in the WNT test, this must equal a whole log line.
        Assert.Contains("Dokumentów do procedur VAT podzial: 1", Log.Lines("Import"));
    }

    [Fact]
    public void ProceduraWdtZapisujeSprzedazNaDefinicjiUnijnej()
    {
        using var s = new Login().CreateSession(false, false);
        var strona = Host.Strona(s);
        strona.Params.ProceduraWDT = true;

        Host.Importuj(strona, "jpk_v7m.xml");

        // With ProceduraWDT, the WDT sale moves to SPTUE and gets the description "sprzedaż WDT".
        var wdt = Dokument<SprzedazEwidencja>(s, "WDT/1/2024");
        Assert.Equal(("SPTUE", "sprzedaż WDT"), (wdt.Definicja.Symbol, wdt.Opis));
        // FV/20/2024 is checked to stay on SPT, so the flag does not move every sale to SPTUE.
        Assert.Equal("SPT", Dokument<SprzedazEwidencja>(s, "FV/20/2024").Definicja.Symbol);
    }

    [Fact]
    public void StawkaZKwotNettoIVat()
    {
        using var s = new Login().CreateSession(false, false);

        Host.Importuj(s, "stawki.xml");

        // Within a grosz of a whole rate gives that rate; a VAT of 3 or less (and no match) gives the ratio.
        var stawki = new[] { "S/1", "S/2", "S/3" }
            .Select(n => ((HandlowyEwidencja)Host.Dokumenty(s, n).Single()).NagEwidencjiVAT.Elementy.Single().DefinicjaStawki.Stawka.Procent.Value);
        // S/1 and S/2 both give 8% and S/3 gives 23%, each read from the single VAT row of its
        // document.
        Assert.Equal(new[] { 0.08m, 0.08m, 0.23m }, stawki);
    }
}
