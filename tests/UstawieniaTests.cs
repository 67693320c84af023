/*
 * Checks the importer's settings. Without a licence, neither the settings object nor the import
 * parameters can be built. Values set through a licensed settings object are written under
 * PridarexImportJPK/Ustawienia in the configuration tree. UstawieniaEnova reads them back in a new
 * session, and they are applied to imported sales documents. The static GetValue and SetValue pair
 * returns the default for an absent key and the latest value once written.
 */
using System;
using System.Linq;
using PriveTec.ImporterJPK._dodatek._config;
using PriveTec.ImporterJPK._dodatek._config.model;
using PriveTec.ImporterJPK._dodatek._impPage;
using PriveTec.ImporterJPK.Utils;
using Soneta.Business;
using Soneta.Config;
using Soneta.Core;
using Soneta.EwidencjaVat;
using Soneta.Kasa;
using Soneta.Types;
using Xunit;

public class UstawieniaTests
{
    [Fact]
    public void BezLicencjiUstawieniaIParametryImportuSaOdrzucone()
    {
        using var s = new Login().CreateSession(false, false);
        var ctx = Context.Empty.Clone(s);

        // A bare session's cloned empty context carries no licence, so both constructors throw a
        // message starting with 'Brak licencji'.
        Assert.StartsWith("Brak licencji", Assert.Throws<Exception>(() => new _configEJPK(ctx)).Message);
        Assert.StartsWith("Brak licencji", Assert.Throws<Exception>(() => new PridarexImportJPK.ImportParams(ctx)).Message);
    }

    [Fact]
    public void UstawieniaZapisaneSaCzytaneIUzyteWImporcie()
    {
        var login = new Login();
        using var s = login.CreateSession(false, false);
        var cfg = Host.ZaLicencja<_configEJPK>(s);

        // The sales choices are SPT and SPTUE and the purchase choices are ZR and ZUE, in that
        // order.
        Assert.Equal(new[] { "SPT", "SPTUE" }, ((System.Collections.Generic.IEnumerable<DefinicjaDokumentu>)cfg.GetListDefinicjaSprzedaz()).Select(d => d.Symbol));
        Assert.Equal(new[] { "ZR", "ZUE" }, ((System.Collections.Generic.IEnumerable<DefinicjaDokumentu>)cfg.ListDefinicjaZakup()).Select(d => d.Symbol));

        cfg.DefinicjaSprzedaz = CoreModule.GetInstance(s).DefDokumentow.WgSymbolu["SPTUE"];
        cfg.OpisSprzedaz = "sprzedaż hurtowa";
        cfg.cDataDokumentu = Tools.DataOperacjiEnum.DataOperacji;
        cfg.DomyslnySposobZaplaty = KasaModule.GetInstance(s).SposobyZaplaty.Przelew;
        cfg.WlaczPlatnosciBool = true;

        // Setting the properties writes straight to the configuration. The definition is stored by
        // its symbol in defDokSPT and the payment method in nazwaDomyslnaPlatnosc.
        var lisc = new CfgManager(s).Root.FindSubNode("PridarexImportJPK", false).FindSubNode("Ustawienia", false);
        Assert.Equal("SPTUE", lisc.FindAttribute("defDokSPT", false).Value);
        Assert.Equal(SposobZaplaty.Przelew, lisc.FindAttribute("nazwaDomyslnaPlatnosc", false).Value);

        // A second session from the same login shows that the values outlast the session that set
        // them.
        using var nowa = login.CreateSession(false, false);
        var ustawienia = new UstawieniaEnova(nowa);
        Assert.Equal(("SPTUE", "sprzedaż hurtowa", Tools.DataOperacjiEnum.DataOperacji, SposobZaplaty.Przelew),
            (ustawienia.DefinicjaSprzedaz.Symbol, ustawienia.OpisSprzedaz, ustawienia.DOEcbDataDokumentu, ustawienia.DomyslnySposobZaplaty.Guid));

        Host.Importuj(nowa, "jpk_fa.xml");

        var sprzedaz = (SprzedazEwidencja)Host.Dokumenty(nowa, "FV/1/2024").Single();
        // The document takes the chosen definition and description, and with DataOperacji selected
        // its document date is the file's operation date.
        Assert.Equal(("SPTUE", "sprzedaż hurtowa", new Date(2024, 1, 9)), (sprzedaz.Definicja.Symbol, sprzedaz.Opis, sprzedaz.DataDokumentu));
        // With payments turned on, the document's payment uses the default method set above.
        Assert.Equal(SposobZaplaty.Przelew, sprzedaz.Platnosci.GetPrev().SposobZaplaty.Guid);

        var info = new InfoCompilation();
        Assert.Equal(("Wersja: 1.5", "Aktualizacja: 2025-01-25 00:00", "20250125", "created by PRIDAREX 2025"), (info.Wersja, info.Aktualizacja, InfoCompilation.WersjaDzien, info.Copyright));
    }

    [Fact]
    public void OdczytDajeDomyslnaAZapisZastepujeWartosc()
    {
        using var s = new Login().CreateSession(false, false);

        Assert.Equal("domyślna", _configEJPK.GetValue(s, "klucz", "domyślna"));
        // Writing another key leaves what 'klucz' reads unchanged.
        _configEJPK.SetValue(s, "inny", 5, AttributeType.Int);
        Assert.Equal("domyślna", _configEJPK.GetValue(s, "klucz", "domyślna"));

        _configEJPK.SetValue(s, "klucz", "pierwsza", AttributeType.String);
        // A second write replaces the first rather than adding a value, and 'inny' reads back as
        // the int 5 it was stored as.
        _configEJPK.SetValue(s, "klucz", "druga", AttributeType.String);
        Assert.Equal("druga", _configEJPK.GetValue(s, "klucz", "domyślna"));
        Assert.Equal(5, _configEJPK.GetValue(s, "inny", 0));
    }
}
