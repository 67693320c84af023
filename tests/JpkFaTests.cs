/*
 * Imports jpk_fa.xml into a fresh session and checks the contractors and their addresses. It also
 * checks the sale, the purchase and the correction linked to the invoice it corrects, their VAT
 * rows and payments, and that importing the same file again adds nothing. The second test first
 * appends two invoices to the file by text replacement. This covers a correction of VAT alone, a
 * buyer without a NIP matched by name, and a country prefix missing from the country table.
 */
using System.Linq;
using PriveTec.ImporterJPK._dodatek._impPage;
using Soneta.Business;
using Soneta.Business.UI;
using Soneta.Core;
using Soneta.CRM;
using Soneta.EwidencjaVat;
using Soneta.Kasa;
using Xunit;

public class JpkFaTests
{
    [Fact]
    public void ImportFakturTworzyKontrahentowSprzedazZakupIKorekte()
    {
        var login = new Login();
        using var s = login.CreateSession(false, false);

        var box = Host.Importuj(s, "jpk_fa.xml");

        Assert.Equal(MessageBoxInformationType.Information, box.Type);
        Assert.Contains("Zaimportowano Podmiotów: 2.", box.Text);
        // The second test expects 5/5 once two invoices are appended to the same file.
        Assert.Contains("Zaimportowano Dokumentow: 3/3.", box.Text);

        var odbiorca = CRMModule.GetInstance(s).Kontrahenci.Single(k => k.Nazwa == "Odbiorca S.A.");
        Assert.Equal("1234563218", odbiorca.EuVAT);
        Assert.Equal(("Długa", "5", "3", "00-950", "Warszawa"), (odbiorca.Adres.Ulica, odbiorca.Adres.NrDomu, odbiorca.Adres.NrLokalu, odbiorca.Adres.KodPocztowyS, odbiorca.Adres.Miejscowosc));
        Assert.Equal(("Polska", "PL", RodzajPodmiotu.Krajowy), (odbiorca.Adres.Kraj, odbiorca.Adres.KodKraju, odbiorca.RodzajPodmiotu));

        // Kept so that all documents can be counted after the re-import below.
        var dok = CoreModule.GetInstance(s).DokEwidencja;
        var sprzedaz = (SprzedazEwidencja)Host.Dokumenty(s, "FV/1/2024").Single();
        var zakup = (ZakupEwidencja)Host.Dokumenty(s, "D/77/2024").Single();
        var korekta = (SprzedazEwidencja)Host.Dokumenty(s, "FK/1/2024").Single();
        Assert.Equal(("SPT", "ZR", "SPT"), (sprzedaz.Definicja.Symbol, zakup.Definicja.Symbol, korekta.Definicja.Symbol));
        Assert.Same(odbiorca, sprzedaz.Podmiot);
        Assert.Equal("Dostawca Sp. z o.o.", ((Kontrahent)zakup.Podmiot).Nazwa);
        Assert.Same(sprzedaz, korekta.KorektaDo);

        var wiersze = sprzedaz.NagEwidencjiVAT.Elementy.Select(e => (e.DefinicjaStawki.Stawka.Procent.Value, e.Netto.Value, e.VAT.Value, e.Brutto.Value)).ToList();
        // Each row's gross is net plus VAT at its rate: 1000 at 23% gives 230 and 1230, and 500 at
        // 8% gives 40 and 540.
        Assert.Equal(new[] { (0.23m, 1000m, 230m, 1230m), (0.08m, 500m, 40m, 540m) }, wiersze);

        var naleznosc = Assert.IsType<Naleznosc>(sprzedaz.Platnosci.GetPrev());
        // The receivable is the total of both rows' gross, 1230 + 540 = 1770, in PLN, with the
        // cash payment method.
        Assert.Equal((1770m, "PLN", SposobZaplaty.Gotówka), (naleznosc.Kwota.Value, naleznosc.Kwota.Symbol, naleznosc.SposobZaplaty.Guid));
        // The correction of a sale carries a Zobowiazanie rather than a Naleznosc, for 123.
        var zobowiazanie = Assert.IsType<Zobowiazanie>(korekta.Platnosci.GetPrev());
        Assert.Equal(123m, zobowiazanie.Kwota.Value);

        // A second import of the same file must change nothing. All three documents and both
        // contractors are reported as duplicates, and the totals stay at 3.
        var ponownie = Host.Importuj(s, "jpk_fa.xml");
        Assert.Contains(" - liczba duplikatów dokumentów: 3", ponownie.Text);
        Assert.Contains(" - liczba duplikatów Podmiotów: 2", ponownie.Text);
        Assert.Equal(3, dok.Count());
        Assert.Equal(3, CRMModule.GetInstance(s).Kontrahenci.Count());
    }

    [Fact]
    public void KorektaSamegoVatIFakturaBezNipuINieznanyKraj()
    {
        using var s = new Login().CreateSession(false, false);

        // A correction of VAT alone (zero net), an invoice to a buyer already collected with a
        // NIP, now without one, and a country prefix that the country table doesn't hold.
        var box = Host.Importuj(Host.Strona(s), "jpk_fa.xml", "</JPK>",
            "<Faktura><KodWaluty>PLN</KodWaluty><P_1>2024-01-22</P_1><P_2A>FK/2/2024</P_2A><P_3A>Kupiec</P_3A><P_3C>Firma Własna Sp. z o.o.</P_3C><P_4B>5260250274</P_4B><P_5A>EL</P_5A><P_5B>094259216</P_5B>" +
            "<P_13_1>0.00</P_13_1><P_14_1>23.00</P_14_1><P_15>23.00</P_15><RodzajFaktury>KOREKTA</RodzajFaktury><NrFaKorygowanej>FV/1/2024</NrFaKorygowanej></Faktura>" +
            "<Faktura><KodWaluty>PLN</KodWaluty><P_1>2024-01-25</P_1><P_2A>FV/4/2024</P_2A><P_3A>Odbiorca S.A.</P_3A><P_3C>Firma Własna Sp. z o.o.</P_3C><P_4B>5260250274</P_4B>" +
            "<P_13_1>100.00</P_13_1><P_14_1>23.00</P_14_1><P_15>123.00</P_15><RodzajFaktury>VAT</RodzajFaktury></Faktura></JPK>");

        // Three documents come from the file and two are appended. The correction with the EL
        // prefix is among those counted, so the unknown prefix does not stop it.
        Assert.Contains("Zaimportowano Dokumentow: 5/5.", box.Text);
        var wiersz = ((SprzedazEwidencja)Host.Dokumenty(s, "FK/2/2024").Single()).NagEwidencjiVAT.Elementy.Single();
        // A zero net with 23 of VAT still gives one row, with gross 0 + 23 = 23, so the VAT-only
        // correction keeps its row.
        Assert.Equal((0m, 23m, 23m), (wiersz.Netto.Value, wiersz.VAT.Value, wiersz.Brutto.Value));
        // FV/4/2024 has no P_5A or P_5B. It lands on the contractor created for FV/1/2024 under
        // the same name, Odbiorca S.A.
        Assert.Same(Host.Dokumenty(s, "FV/1/2024").Single().Podmiot, Host.Dokumenty(s, "FV/4/2024").Single().Podmiot);
    }
}
