/*
 * Checks two import paths. In the first, a euro invoice is converted to złoty at an NBP rate,
 * while a second invoice in an unknown currency is rejected and logged. In the second, every
 * document goes to one chosen standing contractor and the file's buyer data is kept on each
 * document.
 */
using System.Linq;
using Soneta.Business;
using Soneta.Business.UI;
using Soneta.Core;
using Soneta.CRM;
using Soneta.EwidencjaVat;
using Soneta.Handel;
using Soneta.Types;
using Xunit;

public class WalutaIStalyKontrahentTests
{
    [Fact]
    public void FakturaWEuroPrzeliczonaKursemNbp()
    {
        using var s = new Login().CreateSession(false, false);
        var waluty = HandelModule.GetInstance(s).Waluty;
        var nbp = waluty.TabeleKursowe.NBP;
        // Two EUR rates are added; the expected rate of 4.3012 shows that the earlier one is used
        // for this invoice.
        nbp.DodajKurs(waluty.Waluty.EUR, new Date(2024, 1, 12), 4.3012);
        nbp.DodajKurs(waluty.Waluty.EUR, new Date(2024, 1, 16), 5.0);

        var box = Host.Importuj(s, "jpk_fa_eur.xml");

        Assert.Contains("Zaimportowano Dokumentow: 1/2.", box.Text);
        Assert.Contains(" - liczba błędów importu Dokumenty: 1", box.Text);
        Assert.Contains("FV/3/2024\r\n\tBłąd: Brak waluty GBP w ustawieniach enova.", Log.Lines("Import"));
        Assert.Empty(Host.Dokumenty(s, "FV/3/2024"));

        var faktura = (SprzedazEwidencja)Host.Dokumenty(s, "FV/2/2024").Single();
        Assert.Equal("DE811907980", faktura.Podmiot.EuVAT);
        var wiersz = faktura.NagEwidencjiVAT.Elementy.Single();
        // Trace: 100 EUR × 4.3012 = 430.12 PLN net, and VAT 98.93 is 23% of that, rounded. Gross
        // is 529.05, while the payment stays at 123 EUR with the rate kept.
        Assert.Equal(("PLN", 430.12m, 98.93m, 529.05m), (wiersz.Netto.Symbol, wiersz.Netto.Value, wiersz.VAT.Value, wiersz.Brutto.Value));
        var platnosc = faktura.Platnosci.GetPrev();
        Assert.Equal(("EUR", 123m, "NBP", 4.3012), (platnosc.Kwota.Symbol, platnosc.Kwota.Value, platnosc.TabelaKursowa.Symbol, platnosc.Kurs));
    }

    [Fact]
    public void StalyKontrahentZDanymiZPliku()
    {
        using var s = new Login().CreateSession(false, false);
        var staly = new Kontrahent { Nazwa = "Klient stały" };
        using (var t = s.Logout(true)) { CRMModule.GetInstance(s).Kontrahenci.AddRow(staly); t.Commit(); }
        var strona = Host.Strona(s);
        strona.Params.StalyKontrahentBool = true;
        strona.Params.StalyKontrahent = staly;

        var box = Host.Importuj(strona, "jpk_fa.xml");

        Assert.Contains("Nie zaimportowano żadnych Podmiotów.", box.Text);
        Assert.Contains("Zaimportowano Dokumentow: 3/3.", box.Text);
        // The count of two takes in the standing contractor added above, so the file's buyers add
        // no contractors.
        Assert.Equal(2, CRMModule.GetInstance(s).Kontrahenci.Count());
        var dokumenty = CoreModule.GetInstance(s).DokEwidencja.Cast<HandlowyEwidencja>().ToList();
        Assert.All(dokumenty, d => Assert.Same(staly, d.Podmiot));
        var dane = dokumenty.Single(d => d.NumerDokumentu == "FV/1/2024").DaneKontrahenta;
        // The buyer's name, the NIP without PL, and the address from the file land in
        // DaneKontrahenta while Podmiot stays the standing contractor.
        Assert.Equal(("Odbiorca S.A.", "1234563218", "00-950", "Warszawa"), (dane.Nazwa, dane.NIP, dane.Adres.KodPocztowyS, dane.Adres.Miejscowosc));
    }
}
