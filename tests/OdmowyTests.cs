/*
 * Checks how the import reports three rejected files. An unrecognised schema gives a warning box.
 * Malformed XML throws an XmlException and writes a parse-error line to the Import log. A document
 * with no amounts gives an error box with a 0/1 count and adds no record.
 */
using System.Linq;
using System.Xml;
using Soneta.Business;
using Soneta.Business.UI;
using Soneta.Core;
using Xunit;

public class OdmowyTests
{
    [Fact]
    public void NieznanySchematDajeOstrzezenie()
    {
        using var s = new Login().CreateSession(false, false);

        var box = Host.Importuj(s, "nieznany.xml");

        Assert.Equal(MessageBoxInformationType.Warning, box.Type);
        Assert.StartsWith("Nierozpoznana wersja schematu pliku.", box.Text);
        // The warning text also names JPK_KR (1), so the box carries more than its opening
        // sentence.
        Assert.Contains("JPK_KR (1)", box.Text);
    }

    [Fact]
    public void BlednyXmlJestBledem()
    {
        using var s = new Login().CreateSession(false, false);

        var ex = Assert.Throws<XmlException>(() => Host.Importuj(s, "zepsuty.xml"));

        Assert.Equal("Błędny format pliku, nieudana próba wczytania pliku.", ex.Message);
        // Single() fails the test unless exactly one line was written to the Import log, and that
        // line must start with the parse-error prefix.
        Assert.StartsWith("Błąd parsowania XML: ", Log.Lines("Import").Single());
    }

    [Fact]
    public void DokumentBezKwotJestBledem()
    {
        using var s = new Login().CreateSession(false, false);

        var box = Host.Importuj(s, "bez_kwot.xml");

        Assert.Equal(MessageBoxInformationType.Error, box.Type);
        Assert.Contains("Nie zaimportowano żadnych dokumentów (0/1).", box.Text);
        Assert.Contains(" - liczba błędów importu Dokumenty: 1", box.Text);
        Assert.Contains(" - szczegóły w logu 'Import'", box.Text);
        Assert.Contains("Informacja - dokument FV/0/2024 z dnia 2024-02-01 nie posiada wartośći", Log.Lines("Import"));
        // After the failed document DokEwidencja is empty, so none of it is stored.
        Assert.Empty(CoreModule.GetInstance(s).DokEwidencja);
    }
}
