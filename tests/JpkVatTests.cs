/*
 * Imports jpk_vat.xml and checks the definitions, VAT rows and contractors of its sale, purchase,
 * retail and correction documents. It also checks how FK/10/2024 changes when cKorektaUjemnaKwota
 * is set. The last test appends rows without a NIP and checks that they go to existing contractors
 * of the same name.
 */
using System.Linq;
using Soneta.Business;
using Soneta.Business.UI;
using Soneta.Core;
using Soneta.CRM;
using Soneta.EwidencjaVat;
using Xunit;

public class JpkVatTests
{
    /// <summary>
    /// Single throws when the number gives no document or more than one, and the cast throws for a
    /// document that is not a HandlowyEwidencja.
    /// </summary>
    private static HandlowyEwidencja Dokument(Session s, string numer)
        => (HandlowyEwidencja)Host.Dokumenty(s, numer).Single();

    [Fact]
    public void ImportRejestruVatZeSprzedazaDetalicznaNaIncydentalnego()
    {
        using var s = new Login().CreateSession(false, false);

        var box = Host.Importuj(s, "jpk_vat.xml");

        Assert.Equal(MessageBoxInformationType.Information, box.Type);
        Assert.Contains("Zaimportowano Podmiotów: 2.", box.Text);
        Assert.Contains("Zaimportowano Dokumentow: 4/4.", box.Text);

        var sprzedaz = Dokument(s, "FV/10/2024");
        Assert.Equal("SPT", sprzedaz.Definicja.Symbol);
        var wiersz = sprzedaz.NagEwidencjiVAT.Elementy.Single();
        Assert.Equal((0.23m, 1000m, 230m), (wiersz.DefinicjaStawki.Stawka.Procent.Value, wiersz.Netto.Value, wiersz.VAT.Value));

        var detal = Dokument(s, "RO/02/2024");
        // The retail document RO/02/2024 goes to the contractor Kontrahenci.Incydentalny rather
        // than to one created by the import.
        Assert.Same(CRMModule.GetInstance(s).Kontrahenci.Incydentalny, detal.Podmiot);
        var wiersze = detal.NagEwidencjiVAT.Elementy.Select(e => (e.DefinicjaStawki.Stawka.Status, e.Netto.Value, e.VAT.Value, e.Rodzaj)).ToList();
        // The rows are kept apart by rate status: 150 exempt goods and 50 zero-rate services, both
        // with 0 VAT.
        Assert.Equal(new[] { (StatusStawkiVat.Zwolniona, 150m, 0m, RodzajZakupuVAT.Towary), (StatusStawkiVat.ZeroKrajowa, 50m, 0m, RodzajZakupuVAT.Usługi) }, wiersze);

        var zakup = Dokument(s, "D/80/2024");
        Assert.IsType<ZakupEwidencja>(zakup);
        Assert.Equal("ZR", zakup.Definicja.Symbol);

        // Without cKorektaUjemnaKwota, FK/10/2024 is described as a plain sale; the next test sets
        // the flag.
        Assert.Equal("sprzedaż", Dokument(s, "FK/10/2024").Opis);
    }

    [Fact]
    public void UjemnaSprzedazJestKorektaGdyUstawionoKorekteUjemnejKwoty()
    {
        using var s = new Login().CreateSession(false, false);
        var strona = Host.Strona(s);
        strona.Params.cKorektaUjemnaKwota = true;

        Host.Importuj(strona, "jpk_vat.xml");

        var korekta = Dokument(s, "FK/10/2024");
        // With the flag, FK/10/2024 stays on SPT but is described as "korekta sprzedaży".
        // FV/10/2024 is still described as a sale, so the flag does not relabel every sale.
        Assert.Equal(("SPT", "korekta sprzedaży"), (korekta.Definicja.Symbol, korekta.Opis));
        Assert.Equal("sprzedaż", Dokument(s, "FV/10/2024").Opis);
    }

    [Fact]
    public void DokumentyBezNipuIdaDoKontrahentaOTejSamejNazwie()
    {
        using var s = new Login().CreateSession(false, false);

        // A sale and a purchase under names already collected with a NIP, now without one.
        var box = Host.Importuj(Host.Strona(s), "jpk_vat.xml", "</JPK>",
            "<SprzedazWiersz><NazwaKontrahenta>Odbiorca S.A.</NazwaKontrahenta><DowodSprzedazy>FV/11/2024</DowodSprzedazy><DataWystawienia>2024-02-06</DataWystawienia><K_19>100.00</K_19><K_20>23.00</K_20></SprzedazWiersz>" +
            "<ZakupWiersz><NazwaDostawcy>Dostawca Sp. z o.o.</NazwaDostawcy><DowodZakupu>D/81/2024</DowodZakupu><DataZakupu>2024-02-11</DataZakupu><K_45>100.00</K_45><K_46>23.00</K_46></ZakupWiersz></JPK>");

        // Four documents come from the file and two are appended. The appended purchase carries
        // its amounts in K_45 and K_46, where the V7 variant of this test uses K_42 and K_43.
        Assert.Contains("Zaimportowano Dokumentow: 6/6.", box.Text);
        // Both NIP-less documents reuse the contractors already created from the file under the
        // same names.
        Assert.Same(Dokument(s, "FV/10/2024").Podmiot, Dokument(s, "FV/11/2024").Podmiot);
        Assert.Same(Dokument(s, "D/80/2024").Podmiot, Dokument(s, "D/81/2024").Podmiot);
    }
}
