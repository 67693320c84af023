using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using PriveTec.ImporterJPK._dodatek._impPage;
using Soneta.Business;
using Soneta.Business.UI;
using Soneta.Core;
using Xunit;

// The stand-in's logs and the GUS_BIR_FILE variable are shared by the process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Does the host's part behind the licence check: the page's parameters are made without their
/// constructor (which runs the check) and handed the context it would have taken.
/// </summary>
static class Host
{
    public static T ZaLicencja<T>(Session session) where T : ContextBase
    {
        var obj = (T)RuntimeHelpers.GetUninitializedObject(typeof(T));
        typeof(ContextBase).GetField("context", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(obj, Context.Empty.Clone(session));
        return obj;
    }

    public static PridarexImportJPK Strona(Session session)
    {
        var strona = new PridarexImportJPK { Params = ZaLicencja<PridarexImportJPK.ImportParams>(session) };
        strona.Params.cbDokSPT = true;
        strona.Params.cbDokZR = true;
        return strona;
    }

    public static DokEwidencji[] Dokumenty(Session session, string numer)
        => CoreModule.GetInstance(session).DokEwidencja.WgNumeruDokumentu[numer].ToArray();

    public static MessageBoxInformation Importuj(Session session, string plik) => Importuj(Strona(session), plik);

    /// <summary>Imports a test file, with the text co replaced by naCo where given.</summary>
    public static MessageBoxInformation Importuj(PridarexImportJPK strona, string plik, string co = null, string naCo = null)
    {
        var tekst = File.ReadAllText(Path.Combine("data", plik));
        if (co != null) tekst = tekst.Replace(co, naCo);
        return (MessageBoxInformation)strona.Importuj(new NamedStream(plik, Encoding.UTF8.GetBytes(tekst)));
    }
}
