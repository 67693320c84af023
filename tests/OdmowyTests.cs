using System.Xml;
using Soneta.Business;
using Soneta.Business.UI;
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
        Assert.Contains("JPK_KR (1)", box.Text);
    }
}
