// Plays the host's part: opens a new stand-in database, makes the import page's parameters from a
// context of a session (which runs the licence check), runs the page on the given file and prints
// what the host would show.
using System;
using System.IO;
using PriveTec.ImporterJPK._dodatek._impPage;
using Soneta.Business;
using Soneta.Business.UI;

class Program
{
    static int Main(string[] args)
    {
        if (args.Length != 1)
        {
            Console.Error.WriteLine("usage: dotnet run --project example -- FILE.xml");
            return 2;
        }
        try
        {
            var login = new Login();
            using (var session = login.CreateSession(false, false))
            {
                var page = new PridarexImportJPK { Params = new PridarexImportJPK.ImportParams(Context.Empty.Clone(session)) };
                var box = (MessageBoxInformation)page.Importuj(new NamedStream(Path.GetFileName(args[0]), File.ReadAllBytes(args[0])));
                session.Save();
                Console.WriteLine(box.Type + ": " + box.Text);
                foreach (var line in Log.Lines("Import")) Console.WriteLine(line);
            }
            return 0;
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine(ex.Message);
            return 1;
        }
    }
}
