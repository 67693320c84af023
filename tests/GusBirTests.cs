/*
 * Checks that, with GUS-BIR lookups turned on, contractors created by an invoice import take their
 * name and address from the register file that GUS_BIR_FILE names. A NIP that the file lacks keeps
 * the data from the import and is logged as not found. The finally block clears the variable and
 * deletes the temporary file, so later tests don't read this register.
 */
using System;
using System.IO;
using System.Linq;
using Soneta.Business;
using Soneta.CRM;
using Xunit;

public class GusBirTests
{
    [Fact]
    public void NowiKontrahenciUzupelnieniZRejestru()
    {
        var rejestr = Path.GetTempFileName();
        // One register line with semicolon-separated fields: NIP, name, street, house number, flat
        // number, postcode and town. The assertions below read these fields back in that order.
        File.WriteAllText(rejestr, "1234563218;ODBIORCA SPÓŁKA AKCYJNA;Marszałkowska;10;2;00-001;Warszawa\n");
        Environment.SetEnvironmentVariable("GUS_BIR_FILE", rejestr);
        try
        {
            using var s = new Login().CreateSession(false, false);
            var strona = Host.Strona(s);
            // The flag is set on the page's parameters before the import so that the lookups run
            // during it.
            strona.Params.GusBirEnable = true;

            var box = Host.Importuj(strona, "jpk_fa.xml");

            // One lookup succeeds and one fails: the buyer's NIP is in the file and the supplier's
            // is not.
            Assert.Contains(" - dane o Podmiotach pobrane z bazy GUS-BIR: 1", box.Text);
            Assert.Contains(" - nieudane próby pobrania danych z bazy GUS-BIR: 1", box.Text);
            var kontrahenci = CRMModule.GetInstance(s).Kontrahenci.ToList();
            Assert.Equal(3, kontrahenci.Count);
            var odbiorca = kontrahenci.Single(k => k.NIP == "1234563218");
            // The register's data win over the import's. The name is the upper-case one from the
            // register, not "Odbiorca S.A.", which JpkFaTests gets for the same NIP without
            // lookups. Country Polska/PL is filled in as well.
            Assert.Equal(("ODBIORCA SPÓŁKA AKCYJNA", "Marszałkowska", "10", "2", "00-001", "Polska", "PL"), (odbiorca.Nazwa, odbiorca.Adres.Ulica, odbiorca.Adres.NrDomu, odbiorca.Adres.NrLokalu, odbiorca.Adres.KodPocztowyS, odbiorca.Adres.Kraj, odbiorca.Adres.KodKraju));
            var dostawca = kontrahenci.Single(k => k.NIP == "7791011327");
            Assert.Equal(("Dostawca Sp. z o.o.", "Polna", "60-100", "Polska"), (dostawca.Nazwa, dostawca.Adres.Ulica, dostawca.Adres.KodPocztowyS, dostawca.Adres.Kraj));
            // The failed lookup leaves exactly one line in the GUS-BIR log, naming the supplier.
            Assert.Equal(new[] { "Dostawca Sp. z o.o. - Podmiot nieodnaleziony" }, Log.Lines("Import GUS-BIR"));
        }
        finally
        {
            Environment.SetEnvironmentVariable("GUS_BIR_FILE", null);
            File.Delete(rejestr);
        }
    }
}
