/*
 * Imports a JPK tax file in XML into the Soneta business database as contractors and VAT register
 * documents. WczytajXml picks a text encoding and loads the stream into xmlDox. ReadXml parses
 * xmlDox into jednolityEPK and returns a warning box for unrecognised schema codes. Save branches
 * on the system code (JPK_VAT, JPK_FA, or JPK_V7M/JPK_V7K): it first gathers distinct contractors
 * into CtnKontrahenci and saves them, then builds RejestrXml entries in CtnRejestr and saves each
 * in its own transaction. Calls must run in the order WczytajXml, ReadXml, Save, because each one
 * reads state set by the one before.
 */
using PriveTec.ImporterJPK._dodatek._config.model;
using PriveTec.ImporterJPK._dodatek._impPage;
using PriveTec.ImporterJPK._dodatek.model._Enova.xml;
using PriveTec.ImporterJPK._dodatek.model._JednolityEPK;
using PriveTec.ImporterJPK.Utils;
using Soneta.Business;
using Soneta.Business.UI;
using Soneta.Core;
using Soneta.CRM;
using static Soneta.CRM.CRMModule;
using Soneta.CRM.Workers;
using Soneta.EwidencjaVat;
using static Soneta.EwidencjaVat.EwidencjaVatModule;
using Soneta.Tools;
using Soneta.Types;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Schema;


namespace PriveTec.ImporterJPK._dodatek.model._Enova
{
    /// <summary>
    /// One instance carries a single import through its three public steps. ReadXml resets the
    /// contractor and register lists, so state from an earlier file does not carry into the next
    /// Save.
    /// </summary>
    public class PridarexImportXmlJPK
    {
		#region CaptionWindow

		/// <summary>
		/// Caption of every warning box that ReadXml returns.
		/// </summary>
		public static string CaptionWindowPridarex = "Import PRIDAREX JPK";

		#endregion

		#region Public fields

		/// <summary>
		/// importLog takes parse errors, per-record save errors and the final counters. progressLog
		/// gets each contractor or register just before it is saved, so its last line names the
		/// record that was being written.
		/// </summary>
		public readonly Log importLog = new Log("Import");
        public readonly Log progressLog = new Log("Progress");

        #endregion

        #region Private fields

        const float VERSION_NONE = 0;
        const float VERSION_1 = 1;
        const float VERSION_2 = 2;

        /// <summary>
        /// Taken from the filter in the constructor. Registers in the JPK_VAT and JPK_FA branches
        /// are saved directly in this session. Every other write opens a fresh session through its
        /// Login.
        /// </summary>
        private readonly Session EnovaSession;
        /// <summary>
        /// Supplies the Params checkboxes that turn sales (cbDokSPT) and purchase (cbDokZR) import
        /// on or off, and is passed on to RejestrXml.Save.
        /// </summary>
        private readonly PridarexImportJPK ImportFilter;
        /// <summary>
        /// Set by WczytajXml and read by ReadXml. It stays null if loading fails.
        /// </summary>
        public XmlDocument xmlDox;
        /// <summary>
        /// Distinct contractors built from the file. SprawdzCzyJest checks this list before each
        /// add, and the register builders find their contractor here by NIP and name. After the
        /// save loop, each saved entry holds the EnovaGuid of its database row.
        /// </summary>
        private List<KontrahentXML> CtnKontrahenci;
        /// <summary>
        /// Registers built by Save. GetRejestrByKontrahentKwota also searches this list to pair
        /// sales with purchases, so it must be fully built before the V7 save loop begins.
        /// </summary>
        private List<RejestrXml> CtnRejestr;
        /// <summary>
        /// Parsed file (header, entity, sales and purchase rows, invoices), created by ReadXml and
        /// read throughout Save.
        /// </summary>
        public JednolityEPK jednolityEPK;

        #endregion

        #region Constructor

        /// <summary>
        /// Only keeps the filter and its session; nothing is read or parsed until WczytajXml is
        /// called.
        /// </summary>
        public PridarexImportXmlJPK(PridarexImportJPK filter)
        {
            ImportFilter = filter;
            EnovaSession = filter.Session;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Reads the stream twice. The first pass takes only the first line, to find the encoding
        /// declared in the XML declaration. The second pass decodes the whole stream with that
        /// encoding and loads it into xmlDox. Both passes depend on ns.GetStream() returning the
        /// content from its start on each call. A parse failure is logged and rethrown as an
        /// XmlException with a Polish message.
        /// </summary>
        public void WczytajXml(NamedStream ns)
        {
            xmlDox = null;
            Encoding currentE = null;
            var win1250 = Encoding.GetEncoding("Windows-1250");
            var TmpEncoding = Encoding.UTF8;
            string ver;

            // A StreamReader opened without an encoding detects a byte order mark.
            // CurrentEncoding, taken after the first ReadLine, therefore reflects any BOM that was
            // found, and otherwise the reader's UTF-8 default. It is used only when the
            // declaration names no supported encoding.
            using (var sr = new StreamReader(ns.GetStream()))
            {
                ver = sr.ReadLine();
                currentE = sr.CurrentEncoding;
            }

            // Stays false when the declaration is missing or names an encoding other than UTF-8 or
            // Windows-1250. In that case the encoding detected on the first pass is used.
            bool encodingFound = false;
            try
            {
                // The first line is parsed as an XML fragment, so a lone declaration line can be
                // read without the rest of the document.
                using (var stringReader = new StringReader(ver))
                {
                    var settings = new XmlReaderSettings { ConformanceLevel = ConformanceLevel.Fragment };
                    using (var reader = XmlReader.Create(stringReader, settings))
                    {
                        // An empty first line makes Read return false. The resulting throw, like
                        // any other parse error here (including a null line from an empty stream),
                        // lands in the empty catch below. TmpEncoding then stays UTF-8, and the
                        // detected encoding is not applied.
                        if (!reader.Read())
                            throw new ArgumentException("The provided XML string does not contain enough data to be valid XML");

                        // On the declaration node, "encoding" reads the pseudo-attribute, for
                        // example "windows-1250" from <?xml version="1.0"
                        // encoding="windows-1250"?>.
                        string encodingName = reader.GetAttribute("encoding");
                        if (!string.IsNullOrEmpty(encodingName))
                        {
                            // Matching ignores case through ToUpper, so "utf-8" and "Utf-8" both
                            // select UTF-8. "cp1250", "1250" and "windows-1250" all select
                            // Windows-1250. A name such as "ISO-8859-2" matches nothing and falls
                            // back to the detected encoding.
                            if (encodingName.ToUpper() == "UTF-8")
                            {
                                TmpEncoding = Encoding.UTF8;
                                encodingFound = true;
                            }
                            else if (encodingName.ToUpper() == "CP1250" || encodingName.ToUpper() == "1250" || encodingName.ToUpper() == "WINDOWS-1250")
                            {
                                TmpEncoding = win1250;
                                encodingFound = true;
                            }
                        }
                    }
                }

                // Reached only when the declaration was read without throwing. currentE comes from
                // the reader, so the fallback to the detected encoding takes effect here.
                if (!encodingFound)
                {
                    if (currentE != null)
                        TmpEncoding = currentE;
                }
            }
            catch (Exception)
            {
            }

            // With XmlResolver set to null, LoadXml does not fetch any external DTD or entity that
            // the file refers to.
            xmlDox = new XmlDocument();
            xmlDox.XmlResolver = null;
            var xmldocument = string.Empty;
            using (var sr = new StreamReader(ns.GetStream(), TmpEncoding))
                xmldocument = sr.ReadToEnd();
            
            try
            {
                // zastąpienie znaku STX, w którym Import Pridarex gubił dane - dodawały się dodatkowe wiersze w wyniku importu
                if (xmldocument.Contains((char)2))
                {
                    // STX is not a legal character in XML 1.0, and LoadXml would reject the file
                    // because of it. A space keeps the string length and the positions of the
                    // surrounding text.
                    xmldocument = xmldocument.Replace((char)2, ' ');
                }

                xmlDox.LoadXml(xmldocument);
            }
            catch (XmlException ex)
            {
                // Only XmlException is caught here. Any other exception from LoadXml, or from the
                // read above, reaches the caller unchanged.
                importLog.WriteLine("Błąd parsowania XML: " + ex.Message);
                throw new XmlException("Błędny format pliku, nieudana próba wczytania pliku.", ex);
            }
        }

        /// <summary>
        /// Returns null when the file parsed and its system code is supported. Otherwise it returns
        /// a MessageBoxInformation warning that the caller is expected to show. Any exception,
        /// including one from a missing header or from xmlDox being null, is turned into a warning
        /// that carries the exception message, so this method does not throw for a bad file.
        /// </summary>
        public object ReadXml(NamedStream ns)
        {
            try
            {
                // The lists are recreated on each call, so a second ReadXml on the same instance
                // discards contractors and registers built from the previous file.
                CtnKontrahenci = new List<KontrahentXML>();
                CtnRejestr = new List<RejestrXml>();
                jednolityEPK = new JednolityEPK();
                jednolityEPK.WczytajPlikJPK(xmlDox);

                bool rozpoznanySchemat = false;

                // Both values come from the header's form code. A missing header throws, and the
                // catch below turns that into a warning.
                string kodSystemowyPlikJPK = jednolityEPK.Naglowek.KodFormularza.kodSystemowy;
                string wersjaSchemaPlikJPK = jednolityEPK.Naglowek.KodFormularza.wersjaSchemy;


                // JPK_FA variants (1) to (4) pass only together with schema version "1-0". For
                // example, "JPK_FA (3)" with "1-1" is rejected.
                if (kodSystemowyPlikJPK == "JPK_FA (1)" && wersjaSchemaPlikJPK == "1-0")
                {
                    rozpoznanySchemat = true;
                }
                if (kodSystemowyPlikJPK == "JPK_FA (2)" && wersjaSchemaPlikJPK == "1-0")
                {
                    rozpoznanySchemat = true;
                }
                if (kodSystemowyPlikJPK == "JPK_FA (3)" && wersjaSchemaPlikJPK == "1-0")
                {
                    rozpoznanySchemat = true;
                }
                if (kodSystemowyPlikJPK == "JPK_FA (4)" && wersjaSchemaPlikJPK == "1-0")
                {
                    rozpoznanySchemat = true;
                }

                // JPK_VAT (2) and (3) are accepted whatever their schema version.
                if(kodSystemowyPlikJPK == "JPK_VAT (2)") { rozpoznanySchemat = true; }
                if (kodSystemowyPlikJPK == "JPK_VAT (3)") { rozpoznanySchemat = true; }
                // These are exact matches. "JPK_V7M" with no number is listed, but a bare
                // "JPK_V7K" is not, so a file with that code is rejected here even though Save's
                // V7 branch would accept it.
                if (kodSystemowyPlikJPK == "JPK_V7M" ||
                    kodSystemowyPlikJPK == "JPK_V7M (1)" ||
                    kodSystemowyPlikJPK == "JPK_V7M (2)" ||
                    kodSystemowyPlikJPK == "JPK_V7K (1)" ||
                    kodSystemowyPlikJPK == "JPK_V7K (2)")
                {
                    rozpoznanySchemat = true;
                }

                // A rejected file leaves the freshly created jednolityEPK and the empty lists in
                // place. Save must therefore not be called after a non-null result.
                if (!rozpoznanySchemat)
                {
                    return new MessageBoxInformation(CaptionWindowPridarex)
                    {
                        Text = "Nierozpoznana wersja schematu pliku. Plik nie będzie importowany." + Environment.NewLine +
                        "Odczytany schemat: " + kodSystemowyPlikJPK,
                        Type = MessageBoxInformationType.Warning,
                        OKHandler = () => { return null; }
                    };
                }
            }
            catch (Exception ex)
            {
                // The OK handler returns null, so confirming the box triggers no further step.
                return new MessageBoxInformation(CaptionWindowPridarex)
                {
                    Text = ex.Message,
                    Type = MessageBoxInformationType.Warning,
                    OKHandler = () => { return null; }
                };
            }

            // Success is signalled by null, not by a value.
            return null;
        }

        /// <summary>
        /// Replaces certain two-character sequences with Polish letters, but only when the given
        /// encoding is Encoding.UTF8. The test uses ==, which Encoding does not overload, so it
        /// compares references and succeeds only for that same static instance. For any other
        /// encoding, org is returned unchanged.
        /// </summary>
        private string KodowaniePolskichZnakow(string org, Encoding kodowanie)
        {
            var utf8 = Encoding.UTF8;

            var tmp = org;
            // Each Replace runs over the whole result of the one before, so the order of the
            // sequences decides which one wins where they overlap.
            if (kodowanie == utf8)
            {
                /* ę */ var esc = "D\x19"; tmp = tmp.Replace(esc, "ę");
                /* ł */ esc = "E\x2"; tmp = tmp.Replace(esc, "ł");
                /* ą */ esc = "D\x5"; tmp = tmp.Replace(esc, "ą");
                /* ś */ esc = "E\x1B"; tmp = tmp.Replace(esc, "ś");
                /* ń */ esc = "E\x4"; tmp = tmp.Replace(esc, "ń");
                /* Ą */ esc = "D\x4"; tmp = tmp.Replace(esc, "Ą");
                /* Ś */ esc = "E\x1A"; tmp = tmp.Replace(esc, "Ś");
            }
            return tmp;
        }

        /// <summary>
        /// Returns true when the contractor should not be added to CtnKontrahenci, and false when
        /// it is new. A contractor is not new if it is the file's own entity, matched by NIP or,
        /// when it has no usable NIP, by full name. It is also not new if an entry with the same
        /// name already exists and its NIP agrees, or either side has no NIP. For example, list {A,
        /// "123"} with new {A, "123"} gives true, while new {A, "456"} gives false.
        /// </summary>
        public bool SprawdzCzyJest(KontrahentXML kontrahent)
        {
            // brakNIP is true when the NIP is empty or is the placeholder "brak" in any letter
            // case. Such contractors can match the entity only by name.
            bool brakNIP = true;

            if (!string.IsNullOrEmpty(kontrahent.NIP))
            {
                brakNIP = false;
                // "BRAK" and "Brak" both count as a missing NIP.
                if (kontrahent.NIP.ToLower() == "brak")
                {
                    brakNIP = true;
                }
                else
                {
                    // Compared exactly, so "PL123" and "123" do not match.
                    if (kontrahent.NIP == jednolityEPK.Podmiot.IdentyfikatorPodmiotu.NIP)
                    {
                        return true;
                    }
                }
            }

            // The entity is matched by name only when the contractor has no usable NIP. A
            // contractor with a real NIP that differs from the entity's goes on to the list check
            // even if the names are equal.
            if (brakNIP)
            {
                if (jednolityEPK.Podmiot.IdentyfikatorPodmiotu.PelnaNazwa == kontrahent.NAZWA)
                {
                    return true;
                }
            }

            // The loop stops at the first entry with an equal name. When both NIPs are present,
            // that first entry alone decides the result, and later entries with the same name are
            // not checked.
            foreach (var k in CtnKontrahenci)
            {
                if (kontrahent.NAZWA == k.NAZWA)
                {
                    // Both NIPs non-empty: a contractor whose NIP is the placeholder matches an
                    // existing placeholder entry, whatever the letter case. Otherwise the NIPs
                    // must be equal.
                    if (!string.IsNullOrEmpty(kontrahent.NIP) && !string.IsNullOrEmpty(k.NIP))
                    {
                        if (brakNIP)
                        {
                            if (k.NIP.ToLower() == "brak")
                            {
                                return true;
                            }
                        }

                        if (kontrahent.NIP == k.NIP)
                        {
                            return true;
                        }
                        // Same name but a different NIP: the contractor counts as new and is added
                        // beside the existing entry.
                        return false;
                    }

                    // If either side has no NIP, a name match alone is enough. For example,
                    // existing {A, ""} blocks a new {A, "123"}, and existing {A, "123"} blocks a
                    // new {A, ""}.
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True only for a non-empty string made solely of characters that char.IsDigit accepts.
        /// For example, "1234567890" passes, while "123-456-78-90" and "PL1234567890" fail.
        /// </summary>
        static bool SprawdzCzyNIP(string NIP)
        {
            if (!string.IsNullOrEmpty(NIP))
            {
                bool niptest = true;
                // The loop does not stop at the first non-digit; it only clears the flag.
                foreach (char c in NIP)
                {
                    if (!char.IsDigit(c))
                        niptest = false;
                }
                return niptest;
            }
            return false;
        }

        /// <summary>
        /// Runs one GUS-BIR lookup for a contractor. A NIP that fails SprawdzCzyNIP returns a
        /// message string without calling the service. Otherwise it returns what DaneZGus returns,
        /// or the message of any exception it throws. The caller treats null as success and
        /// anything else as a failure to classify.
        /// </summary>
        private object ImportGusBir(Kontrahent kontrahent)
        {
            if (!SprawdzCzyNIP(kontrahent.NIP)) return "NIP nieprawidłowy";

            // The context is cloned from the contractor's own session, so the worker reads and
            // writes in the same session as the contractor.
            var ctx = Context.Empty.Clone(kontrahent.Session);
            var @params = new GusParams(ctx) { Nip = kontrahent.NIP };

            // The worker finds both the contractor and the parameters through the context, so they
            // must be set before CreateObject.
            ctx.Set(kontrahent);
            ctx.Set(@params);

            var daneGusWorker = (DaneZGusBirWorker)ctx.CreateObject(null, typeof(DaneZGusBirWorker), null);

            try
            {
                return daneGusWorker.DaneZGus();
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// For each contractor in the list, runs the GUS-BIR lookup inside its own transaction and
        /// counts the result in stats. Before the lookup the address is backed up to a temporary
        /// row and cleared; if the lookup fails, the address is restored from that backup. Failures
        /// are written to a separate GUS-BIR log with a short reason. Nothing happens when the
        /// setting is off or the list is empty.
        /// </summary>
        private void ImportGusBirMultiple(Session session, ICollection<Kontrahent> kontrahenci, ImportJPKImportStat stats)
        {
            if (!new UstawieniaEnova(session).GusBirEnable || kontrahenci.Count() == 0) return;

            // The second constructor argument is passed as true. This log is separate from
            // importLog and holds only lookup failures.
            Log gusBirLog = new Log("Import GUS-BIR", true);

            List<object> logMessages = new List<object>();

            foreach (Kontrahent kontrahent in kontrahenci)
            {
                // Every contractor gets its own transaction, committed at the end whether the
                // lookup succeeded or failed.
                using (session.Logout(true))
                {
                    // A temporary contractor row is added only to hold a copy of the address, and
                    // it is deleted again before the commit.
                    Kontrahent iKontrahent = new Kontrahent();

                    session.GetCRM().Kontrahenci.AddRow(iKontrahent);

                    iKontrahent.Adres.Copy(kontrahent.Adres);

                    // The address is cleared before the query. On any non-null result it is copied
                    // back from the temporary row, so a failed lookup leaves the contractor's
                    // original address in place.
                    kontrahent.Adres.Clear();

                    // Up to three attempts, repeated only while the result is a
                    // MessageBoxInformation. Trace: box, box, null succeeds on the third attempt.
                    // Three boxes stop with the last box as the failure. A string result, such as
                    // an invalid NIP, ends at once.
                    int count = 0;
                    object msg = null;
                    do
                    {
                        count++;
                        // interval
                        if (msg != null) Thread.Sleep(500);

                        msg = ImportGusBir(kontrahent);
                    }
                    while (msg != null && msg.GetType() == typeof(MessageBoxInformation) && count < 3);

                    // logMessages collects each result but is not read afterwards.
                    logMessages.Add(msg);

                    if (msg != null) kontrahent.Adres.Copy(iKontrahent.Adres);
                    
                    // The temporary row is deleted in both cases, so it never reaches the commit.
                    iKontrahent.Delete();

                    if (msg == null)
                    {
                        stats.GusBirUdane++;
                    }
                    else
                    {
                        stats.GusBirNieudane++;

                        string logMsg = $"{kontrahent} - ";

                        // Failures are classified by exact runtime type. A MessageBoxInformation
                        // is further identified by comparing its caption or text with the
                        // translated strings the GUS worker uses, and otherwise its caption is
                        // logged. For example, the caption "Komunikacja z GUS" is logged as a
                        // query limit error.
                        if (msg.GetType() == typeof(QueryContextInformation))
                            logMsg += "Napotkano nieznany błąd";
                        else if (msg.GetType() == typeof(string))
                            logMsg += (string)msg;
                        else if (msg.GetType() == typeof(MessageBoxInformation))
                        {
                            MessageBoxInformation infoBox = (MessageBoxInformation)msg;
                            if (infoBox.Caption == CoreTools.Translate("Komunikacja z GUS"))
                                logMsg += "Przekroczono limit zapytań";
                            else if (infoBox.Caption == CoreTools.Translate("Brak połączenia z GUS"))
                                logMsg += "Brak połączenia z GUS";
                            else if (infoBox.Text == CoreTools.Translate("Podmiot nieodnaleziony"))
                                logMsg += "Podmiot nieodnaleziony";
                            else
                                logMsg += infoBox.Caption;
                        }
                        else
                            logMsg += msg.ToString();

                        gusBirLog.WriteLine(logMsg);
                    }

                    // Commits this contractor's lookup and address changes within session; the
                    // caller's Save writes them to the database.
                    session.Commit();
                }
            }
        }

        /// <summary>
        /// Writes the parsed file to the database. The branch is chosen by a substring of the
        /// system code: JPK_VAT first, then JPK_FA, then JPK_V7M or JPK_V7K. Each branch saves
        /// contractors first, then registers, because a register takes its contractor's EnovaGuid.
        /// Per-record errors are logged and counted in stats. Any other exception is logged once by
        /// the outer catch, and Save then returns without rethrowing.
        /// </summary>
        internal void Save(ImportJPKImportStat stats, Log log)
        {
            try
            {
                // sprawdź typ dokumentu
                string[] STAŁY_KONTRAHENT = new string[2] { "Brak", "brak" };
                // Import settings read once per Save: fixed contractor, VAT procedures, empty
                // documents and negative-amount corrections.
                UstawieniaEnova ustawieniaEnova = new UstawieniaEnova(EnovaSession);

                // Contains is used, so "JPK_VAT (2)" and "JPK_VAT (3)" both land here.
                if (jednolityEPK.Naglowek.KodFormularza.kodSystemowy.Contains("JPK_VAT"))
                {
                    bool kontVat = true;
                    bool dokVat = true;

                    if (kontVat)
                    {
                        // Sales buyers and purchase suppliers feed the same list, with
                        // SprawdzCzyJest filtering out duplicates. Order matters: the first record
                        // with a given name fixes that entry's address and NIP.
                        foreach (var sJPK in jednolityEPK.LSprzedaz)
                        {
                            KontrahentXML kontrahent = new KontrahentXML();
                            kontrahent.NAZWA = sJPK.NazwaKontrahenta;
                            kontrahent.ADRES = sJPK.AdresKontrahenta;
                            kontrahent.NIP = sJPK.NrKontrahenta;
                            if (!SprawdzCzyJest(kontrahent))
                            {
                                CtnKontrahenci.Add(kontrahent);
                            }
                        }

                        foreach (var sJPK in jednolityEPK.LZakup)
                        {
                            KontrahentXML kontrahent = new KontrahentXML();
                            kontrahent.NAZWA = sJPK.NazwaDostawcy;
                            kontrahent.ADRES = sJPK.AdresDostawcy;
                            kontrahent.NIP = sJPK.NrDostawcy;
                            if (!SprawdzCzyJest(kontrahent))
                            {
                                CtnKontrahenci.Add(kontrahent);
                            }
                        }
                        // Contractors are written only when the fixed-contractor setting is off.
                        // When it is on, this step is skipped and no EnovaGuid is assigned here.
                        if (!ustawieniaEnova.StalyKontrahentBool)
                        {
                            // Contractors are saved in a separate session whose s.Save at the end
                            // persists them. The register saves later in EnovaSession refer to
                            // them only by EnovaGuid.
                            using (var s = EnovaSession.Login.CreateSession(false, false))
                            {
                                List<Kontrahent> nowi = new List<Kontrahent>();
                                foreach (var kontrahent in CtnKontrahenci)
                                {
                                    try
                                    {
                                        // In this branch, placeholder-named contractors are never
                                        // created. Their sales documents go to the incidental
                                        // contractor further down.
                                        if (STAŁY_KONTRAHENT.Contains(kontrahent.NAZWA)) continue;
                                        progressLog.WriteLine(kontrahent);
                                        // One transaction per contractor. A failure is logged with
                                        // the contractor, counted in ErrorsP, and the loop moves
                                        // on; that entry keeps no EnovaGuid.
                                        using (var t = s.Logout(true))
                                        {
                                            Kontrahent savedKontrahent = kontrahent.Save(s, stats, log);
                                            if (savedKontrahent != null)
                                            {
                                                kontrahent.EnovaGuid = savedKontrahent.Guid;
                                                // Only rows whose ID is negative are treated as
                                                // newly created and passed to the GUS lookup;
                                                // existing contractors are not queried again.
                                                if (savedKontrahent.ID < 0) nowi.Add(savedKontrahent);
                                            }
                                            t.Commit();
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        importLog.WriteLine("{0}\r\n\tBłąd: {1}", kontrahent, ex.Message);
                                        stats.ErrorsP++;
                                    }
                                }
                                // The lookup runs after every contractor has been saved, in the
                                // same session and before s.Save, so its address changes are
                                // persisted together with the contractors.
                                ImportGusBirMultiple(s, nowi, stats);
                                s.Save();
                            }
                        }
                    }

                    if (dokVat)
                    {

                        // Amounts are parsed with en-US rules, which expect a dot decimal
                        // separator. For example, "1234.56" parses to 1234.56.
                        CultureInfo tmpCulture = new CultureInfo("en-US");

                        // These checkboxes decide whether sales (SPT) and purchase (ZR) records
                        // become registers. Contractors above are collected from both kinds either
                        // way.
                        bool importSPT = ImportFilter.Params.cbDokSPT;
                        bool importZR = ImportFilter.Params.cbDokZR;
                        // Counts every sales and purchase record in the file, even when one kind
                        // is switched off.
                        stats.DokumentyPlik = jednolityEPK.LSprzedaz.Count + jednolityEPK.LZakup.Count;

                        if (importSPT)
                            foreach (var sJPK in jednolityEPK.LSprzedaz)
                            {
                                RejestrXml rejestr = new RejestrXml();

                                // Each date fills the other when it is missing. For example, a
                                // record with only a sale date gets that date as its issue date
                                // too. A record with neither date keeps both null.
                                if (sJPK.DataWystawienia == null && sJPK.DataSprzedazy != null) sJPK.DataWystawienia = sJPK.DataSprzedazy;
                                if (sJPK.DataSprzedazy == null && sJPK.DataWystawienia != null) sJPK.DataSprzedazy = sJPK.DataWystawienia;

                                rejestr.DATA_WYSTAWIENIA = sJPK.DataWystawienia;
                                rejestr.DATA_SPRZEDAZY = sJPK.DataSprzedazy;
                                rejestr.NUMER = sJPK.DowodSprzedazy;

                                // The contractor is found by exact NIP and name together, else by
                                // name where either side lacks a NIP, as collecting keeps only the
                                // first entry for such a name.
                                var o = CtnKontrahenci.Where(k => k.NIP == sJPK.NrKontrahenta && k.NAZWA == sJPK.NazwaKontrahenta).FirstOrDefault() ?? CtnKontrahenci.Where(k => k.NAZWA == sJPK.NazwaKontrahenta && (string.IsNullOrEmpty(k.NIP) || string.IsNullOrEmpty(sJPK.NrKontrahenta))).FirstOrDefault();

                                //Jeżeli nazwa występuje w słowniku wyjątków, to dokument idzie do głównego incydentalnego (takich kontrahentów się nie zakłada)
                                if (STAŁY_KONTRAHENT.Contains(sJPK.NazwaKontrahenta))
                                {
                                    // The incidental contractor is read through
                                    // ImportFilter.Session, and the entry keeps no KontrahentXml.
                                    rejestr.KontrahentGuid = ImportFilter.Session.GetCRM().Kontrahenci.Incydentalny.Guid;
                                    rejestr.KontrahentXml = null;
                                }
                                else
                                {
                                    // Here o comes from the lookup above, and its EnovaGuid is set
                                    // only if the contractor save succeeded.
                                    rejestr.KontrahentGuid = o.EnovaGuid;
                                    rejestr.KontrahentXml = o;
                                }


                                // Every sales record becomes an FS document.
                                rejestr.Typ = TypDokumentu.FS;


                                rejestr.POZYCJE = new List<PozycjeXml>();

                                if (!string.IsNullOrEmpty(jednolityEPK.Naglowek.DomyslnyKodWaluty))
                                {
                                    rejestr.DOMYSLNAWALUTA = jednolityEPK.Naglowek.DomyslnyKodWaluty;
                                }

                                // K_10 gives an exempt position with no VAT: net and gross are
                                // equal, so VAT works out to 0.
                                if (!string.IsNullOrEmpty(sJPK.K_10))
                                {
                                    var poz = new PozycjeXml();
                                    poz.STATUS_STAWKI = StatusStawkiVat.Zwolniona;
                                    poz.STAWKA_VAT = decimal.Zero;
                                    poz.NETTO = decimal.Parse(sJPK.K_10, tmpCulture);
                                    poz.BRUTTO = poz.NETTO;
                                    poz.VAT = poz.BRUTTO - poz.NETTO;
                                    rejestr.POZYCJE.Add(poz);
                                }

                                // K_11 gives a domestic zero-rate position, marked as a service.
                                if (!string.IsNullOrEmpty(sJPK.K_11))
                                {
                                    var poz = new PozycjeXml();
                                    poz.STATUS_STAWKI = StatusStawkiVat.ZeroKrajowa;
                                    poz.STAWKA_VAT = decimal.Zero;
                                    poz.NETTO = decimal.Parse(sJPK.K_11, tmpCulture);
                                    poz.VAT = decimal.Zero;
                                    poz.BRUTTO = decimal.Parse(sJPK.K_11, tmpCulture);
                                    poz.RodzajElementu = PozycjeXml.Rodzaj.Usługa;
                                    rejestr.POZYCJE.Add(poz);
                                }

                                // K_15/K_16 and the pairs below each form a position only when
                                // both the net and the VAT field are present. This pair's rate is
                                // fixed at 5. For the pairs after it, ObliczStawkePodatku derives
                                // the rate, so net 1000 with VAT 80 gives 8.
                                if (!string.IsNullOrEmpty(sJPK.K_15) && !string.IsNullOrEmpty(sJPK.K_16))
                                {
                                    var poz = new PozycjeXml();
                                    poz.STATUS_STAWKI = StatusStawkiVat.Normalna;
                                    poz.STAWKA_VAT = 5;
                                    poz.NETTO = decimal.Parse(sJPK.K_15, tmpCulture);
                                    poz.VAT = decimal.Parse(sJPK.K_16, tmpCulture);
                                    poz.BRUTTO = poz.NETTO + poz.VAT;
                                    rejestr.POZYCJE.Add(poz);
                                }
                                if (!string.IsNullOrEmpty(sJPK.K_17) && !string.IsNullOrEmpty(sJPK.K_18))
                                {
                                    var poz = new PozycjeXml();
                                    poz.STATUS_STAWKI = StatusStawkiVat.Normalna;
                                    poz.NETTO = decimal.Parse(sJPK.K_17, tmpCulture);
                                    poz.VAT = decimal.Parse(sJPK.K_18, tmpCulture);
                                    poz.BRUTTO = poz.NETTO + poz.VAT;
                                    poz.STAWKA_VAT = ObliczStawkePodatku(poz.NETTO, poz.VAT);
                                    rejestr.POZYCJE.Add(poz);
                                }

                                if (!string.IsNullOrEmpty(sJPK.K_19) && !string.IsNullOrEmpty(sJPK.K_20))
                                {
                                    var poz = new PozycjeXml();
                                    poz.STATUS_STAWKI = StatusStawkiVat.Normalna;
                                    poz.NETTO = decimal.Parse(sJPK.K_19, tmpCulture);
                                    poz.VAT = decimal.Parse(sJPK.K_20, tmpCulture);
                                    poz.BRUTTO = poz.NETTO + poz.VAT;
                                    poz.STAWKA_VAT = ObliczStawkePodatku(poz.NETTO, poz.VAT);
                                    rejestr.POZYCJE.Add(poz);
                                }

                                decimal sumNetto;
                                decimal sumBrutto;
                                decimal sumVAT;

                                sumNetto = 0;
                                sumBrutto = 0;
                                sumVAT = 0;

                                // Register totals are the sums of its positions. A record with
                                // none of these fields gets an empty POZYCJE list and zero totals.
                                foreach (PozycjeXml poz in rejestr.POZYCJE)
                                {
                                    sumNetto = sumNetto + poz.NETTO;
                                    sumBrutto = sumBrutto + poz.BRUTTO;
                                    sumVAT = sumVAT + poz.VAT;
                                }

                                rejestr.NETTO = sumNetto;
                                rejestr.BRUTTO = sumBrutto;
                                rejestr.VAT = sumVAT;

                                // With cKorektaUjemnaKwota set, a negative total net marks a
                                // correction. For example, positions -100 and 20 sum to -80, which
                                // sets KOREKTA.
                                if (ustawieniaEnova.cKorektaUjemnaKwota)
                                {
                                    if (sumNetto < decimal.Zero)
                                    {
                                        rejestr.KOREKTA = true;
                                    }
                                }

                                CtnRejestr.Add(rejestr);

                            }


                        // Purchases map the receipt date to the issue date and the purchase date
                        // to the sale date, filling each from the other as for sales.
                        if (importZR)
                            foreach (var sJPK in jednolityEPK.LZakup)
                            {
                                RejestrXml rejestr = new RejestrXml();

                                if (sJPK.DataWplywu == null && sJPK.DataZakupu != null) sJPK.DataWplywu = sJPK.DataZakupu;
                                if (sJPK.DataZakupu == null && sJPK.DataWplywu != null) sJPK.DataZakupu = sJPK.DataWplywu;

                                rejestr.DATA_WYSTAWIENIA = sJPK.DataWplywu;
                                rejestr.DATA_SPRZEDAZY = sJPK.DataZakupu;
                                rejestr.NUMER = sJPK.DowodZakupu;

                                // Purchase suppliers are never replaced by the incidental
                                // contractor, even when named "Brak".
                                var o = CtnKontrahenci.Where(k => k.NIP == sJPK.NrDostawcy && k.NAZWA == sJPK.NazwaDostawcy).FirstOrDefault() ?? CtnKontrahenci.Where(k => k.NAZWA == sJPK.NazwaDostawcy && (string.IsNullOrEmpty(k.NIP) || string.IsNullOrEmpty(sJPK.NrDostawcy))).FirstOrDefault();


                                rejestr.KontrahentGuid = o.EnovaGuid;
                                rejestr.KontrahentXml = o;

                                rejestr.Typ = TypDokumentu.FZ;

                                rejestr.POZYCJE = new List<PozycjeXml>();

                                // Only the K_43/K_44 and K_45/K_46 pairs become purchase
                                // positions, each with a rate derived from its amounts.
                                if (!string.IsNullOrEmpty(sJPK.K_43) && !string.IsNullOrEmpty(sJPK.K_44))
                                {
                                    var poz = new PozycjeXml();
                                    poz.STATUS_STAWKI = StatusStawkiVat.Normalna;
                                    poz.NETTO = decimal.Parse(sJPK.K_43, tmpCulture);
                                    poz.VAT = decimal.Parse(sJPK.K_44, tmpCulture);
                                    poz.BRUTTO = poz.NETTO + poz.VAT;
                                    poz.STAWKA_VAT = ObliczStawkePodatku(poz.NETTO, poz.VAT);
                                    rejestr.POZYCJE.Add(poz);
                                }

                                if (!string.IsNullOrEmpty(sJPK.K_45) && !string.IsNullOrEmpty(sJPK.K_46))
                                {
                                    var poz = new PozycjeXml();
                                    poz.STATUS_STAWKI = StatusStawkiVat.Normalna;
                                    poz.NETTO = decimal.Parse(sJPK.K_45, tmpCulture);
                                    poz.VAT = decimal.Parse(sJPK.K_46, tmpCulture);
                                    poz.BRUTTO = poz.NETTO + poz.VAT;
                                    poz.STAWKA_VAT = ObliczStawkePodatku(poz.NETTO, poz.VAT);
                                    rejestr.POZYCJE.Add(poz);
                                }

                                decimal sumNetto;
                                decimal sumBrutto;
                                decimal sumVAT;

                                sumNetto = 0;
                                sumBrutto = 0;
                                sumVAT = 0;

                                foreach (PozycjeXml poz in rejestr.POZYCJE)
                                {
                                    sumNetto = sumNetto + poz.NETTO;
                                    sumBrutto = sumBrutto + poz.BRUTTO;
                                    sumVAT = sumVAT + poz.VAT;
                                }

                                rejestr.NETTO = sumNetto;
                                rejestr.BRUTTO = sumBrutto;
                                rejestr.VAT = sumVAT;

                                CtnRejestr.Add(rejestr);

                            }

                        // Registers are saved only after the whole list is built. Each gets its
                        // own transaction in EnovaSession, and a failure is logged, counted in
                        // Errors, and skipped.
                        foreach (var rejestr in CtnRejestr)
                        {
                            try
                            {
                                progressLog.WriteLine(rejestr);

                                using (var t = EnovaSession.Logout(true))
                                {
                                    rejestr.Save(ImportFilter, stats, log, EnovaSession, PusteDokumenty: false);
                                    t.Commit();
                                }
                            }
                            catch (Exception ex)
                            {
                                importLog.WriteLine("{0}\r\n\tBłąd: {1}", rejestr, ex.Message);
                                stats.Errors++;
                            }
                        }
                    }
                } else if (jednolityEPK.Naglowek.KodFormularza.kodSystemowy.Contains("JPK_FA")) 
                {

                    // In the JPK_FA branch each invoice carries both parties. The buyer comes from
                    // P_3A, P_3B and P_5A/P_5B, and the seller from P_3C, P_3D and P_4A/P_4B; the
                    // country prefix fills both NIP_PREFIX and KRAJ.
                    bool kontVat = true;
                    bool dokVat = true;
                    #region Kontrahent

                    if (kontVat)
                    {
                        foreach (var sJPK in jednolityEPK.Faktury)
                        {
                            KontrahentXML kontrahent = new KontrahentXML();
                            kontrahent.NAZWA = sJPK.P_3A;
                            kontrahent.ADRES = sJPK.P_3B;
                            kontrahent.NIP_PREFIX = sJPK.P_5A;
                            kontrahent.NIP = sJPK.P_5B;
                            kontrahent.KRAJ = sJPK.P_5A;
                            if (!SprawdzCzyJest(kontrahent))
                            {
                                CtnKontrahenci.Add(kontrahent);
                            }

                            KontrahentXML sprzedawca = new KontrahentXML();
                            sprzedawca.NAZWA = sJPK.P_3C;
                            sprzedawca.ADRES = sJPK.P_3D;
                            sprzedawca.NIP_PREFIX = sJPK.P_4A;
                            sprzedawca.NIP = sJPK.P_4B;
                            sprzedawca.KRAJ = sJPK.P_4A;
                            // A seller without a name is replaced by the file's own entity.
                            // SprawdzCzyJest then recognises it by NIP, or by name when the NIP is
                            // missing, and does not add it.
                            if (string.IsNullOrEmpty(sprzedawca.NAZWA))
                            {
                                sprzedawca.NIP = jednolityEPK.Podmiot.IdentyfikatorPodmiotu.NIP;
                                sprzedawca.NAZWA = jednolityEPK.Podmiot.IdentyfikatorPodmiotu.PelnaNazwa;
                            }
                            if (!SprawdzCzyJest(sprzedawca))
                            {
                                CtnKontrahenci.Add(sprzedawca);
                            }
                        }

                        if (!ustawieniaEnova.StalyKontrahentBool)
                        {
                            using (var s = EnovaSession.Login.CreateSession(false, false))
                            {
                                List<Kontrahent> nowi = new List<Kontrahent>();
                                // Unlike the JPK_VAT branch, this loop does not skip placeholder
                                // names, so a contractor named "Brak" is saved like any other.
                                foreach (var kontrahent in CtnKontrahenci)
                                {
                                    try
                                    {
                                        progressLog.WriteLine(kontrahent);
                                        using (var t = s.Logout(true))
                                        {
                                            Kontrahent savedKontrahent = kontrahent.Save(s, stats, log);
                                            if (savedKontrahent != null)
                                            {
                                                kontrahent.EnovaGuid = savedKontrahent.Guid;
                                                if (savedKontrahent.ID < 0) nowi.Add(savedKontrahent);
                                            }
                                            t.Commit();
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        importLog.WriteLine("{0}\r\n\tBłąd: {1}", kontrahent, ex.Message);
                                        stats.ErrorsP++;
                                    }
                                }
                                ImportGusBirMultiple(s, nowi, stats);
                                s.Save();
                            }
                        }
                    }

                    #endregion
              
                    if (dokVat)
                    {
                        CultureInfo tmpCulture = new CultureInfo("en-US");

                        // Counts every invoice, including those later skipped by the sales or
                        // purchase checkbox.
                        stats.DokumentyPlik = jednolityEPK.Faktury.Count;

                        foreach (var fJPK in jednolityEPK.Faktury)
                        {
                            // The lines of an invoice are those whose P_2B equals the invoice
                            // number P_2A. Two invoices with the same number would share their
                            // lines.
                            var wierszeFaktury = jednolityEPK.FakturaWiersze.Where(w => w.P_2B == fJPK.P_2A).ToList();

                            RejestrXml rejestr = new RejestrXml();

                            rejestr.DATA_WYSTAWIENIA = fJPK.P_1;
                            rejestr.DATA_SPRZEDAZY = fJPK.P_6;
                            rejestr.NUMER = fJPK.P_2A;

                            // The kind is compared in upper case, so "Korekta" also marks a
                            // correction.
                            if (fJPK.RodzajFaktury.ToUpper() == "KOREKTA")
                            {
                                rejestr.KOREKTA = true;
                            }
                            else
                            {
                                rejestr.KOREKTA = false;
                            }
                            rejestr.RODZAJ_FA = fJPK.RodzajFaktury;

                            rejestr.POZYCJE = new List<PozycjeXml>();
                            // Kwoty
                            GetNettoBruttoVAT(out decimal rNetto, out decimal rBrutto, out decimal rVAT, fJPK, tmpCulture, wierszeFaktury, rejestr.POZYCJE);

                            rejestr.NETTO = rNetto;
                            rejestr.BRUTTO = rBrutto;
                            rejestr.VAT = rVAT;

                            // The header's default currency takes precedence over the invoice's
                            // own currency code.
                            if (!string.IsNullOrEmpty(jednolityEPK.Naglowek.DomyslnyKodWaluty))
                            {
                                rejestr.DOMYSLNAWALUTA = jednolityEPK.Naglowek.DomyslnyKodWaluty;
                            }
                            else if (!string.IsNullOrEmpty(fJPK.KodWaluty))
                            {
                                rejestr.DOMYSLNAWALUTA = fJPK.KodWaluty;
                            }

                            if (rejestr.KOREKTA)
                            {
                                rejestr.KOREKTA_NUMER = fJPK.NrFaKorygowanej;
                                rejestr.DATA_KORYGOWANEJ = fJPK.OkresFaKorygowanej;

                                // JPK_FA 1.0
                                if(rejestr.BRUTTO == 0)
                                {
                                    // A correction whose summed gross is zero takes its gross from
                                    // P_15 instead; net and VAT stay as summed.
                                    rejestr.BRUTTO = decimal.Parse(fJPK.P_15, tmpCulture);
                                }
                            }

                            // The buyer lookup is tried first. An invoice whose buyer is on the
                            // list becomes a sales FS document even when its seller is also found.
                            var o = CtnKontrahenci.Where(k => k.NIP == fJPK.P_5B && k.NAZWA == fJPK.P_3A).FirstOrDefault() ?? CtnKontrahenci.Where(k => k.NAZWA == fJPK.P_3A && (string.IsNullOrEmpty(k.NIP) || string.IsNullOrEmpty(fJPK.P_5B))).FirstOrDefault();
                            var oS = CtnKontrahenci.Where(k => k.NIP == fJPK.P_4B && k.NAZWA == fJPK.P_3C).FirstOrDefault() ?? CtnKontrahenci.Where(k => k.NAZWA == fJPK.P_3C && (string.IsNullOrEmpty(k.NIP) || string.IsNullOrEmpty(fJPK.P_4B))).FirstOrDefault();

                            bool isKontrahent = false;
                            if (o != null)
                            {
                                isKontrahent = true;
                            }
                            bool isSprzedawca = false;
                            if (oS != null)
                            {
                                isSprzedawca = true;
                            }
                            if (isKontrahent)
                            {

                                rejestr.KontrahentGuid = o.EnovaGuid;
                                rejestr.KontrahentXml = o;
                                rejestr.Typ = TypDokumentu.FS;
                                if (!string.IsNullOrEmpty(o.KRAJ))
                                {
                                    rejestr.DOMYSLNYKODKRAJU = o.KRAJ;
                                }
                                
                                // With sales import off, a matched sales invoice is dropped before
                                // it is added to CtnRejestr. Purchases are dropped the same way
                                // below.
                                if (!ImportFilter.Params.cbDokSPT) continue;
                            }
                            else if (isSprzedawca)
                            {
                                rejestr.KontrahentGuid = oS.EnovaGuid;
                                rejestr.KontrahentXml = oS;

                                rejestr.Typ = TypDokumentu.FZ;

                                if (!string.IsNullOrEmpty(oS.KRAJ))
                                {
                                    rejestr.DOMYSLNYKODKRAJU = oS.KRAJ;
                                }

                                if (!ImportFilter.Params.cbDokZR) continue;


                            }
                            // An invoice whose buyer and seller are both missing from the list is
                            // still added, with no contractor and no type set here.
                            CtnRejestr.Add(rejestr);
                        }

                        foreach (var rejestr in CtnRejestr)
                        {
                            try
                            {
                                progressLog.WriteLine(rejestr);

                                using (var t = EnovaSession.Logout(true))
                                {
                                    rejestr.Save(ImportFilter, stats, log, EnovaSession, PusteDokumenty: false);
                                    t.Commit();
                                }
                            }
                            catch (Exception ex)
                            {
                                importLog.WriteLine("{0}\r\n\tBłąd: {1}", rejestr, ex.Message);
                                stats.Errors++;
                            }
                        }
                    }

                }
                else if(jednolityEPK.Naglowek.KodFormularza.kodSystemowy.Contains("JPK_V7M") || jednolityEPK.Naglowek.KodFormularza.kodSystemowy.Contains("JPK_V7K"))
                {
                    // The V7M/V7K branch. Contractors carry the TIN country code as their NIP
                    // prefix and have no address.
                    bool kontVat = true;
                    bool dokVat = true;

                    #region Kontrahent

                    if (kontVat)
                    {
                        foreach (var sJPK in jednolityEPK.LSprzedaz_V7M)
                        {
                            KontrahentXML kontrahent = new KontrahentXML();
                           
                            kontrahent.NAZWA = sJPK.NazwaKontrahenta;
                            kontrahent.NIP = sJPK.NrKontrahenta;
                            if (!string.IsNullOrEmpty(sJPK.KodKrajuNadaniaTIN))
                            {
                                kontrahent.NIP_PREFIX = sJPK.KodKrajuNadaniaTIN;
                            }
                            if (!SprawdzCzyJest(kontrahent))
                            {
                                CtnKontrahenci.Add(kontrahent);
                            }
                        }

                        foreach (var sJPK in jednolityEPK.LZakup_V7M)
                        {
                                KontrahentXML kontrahent = new KontrahentXML();
                                kontrahent.NAZWA = sJPK.NazwaDostawcy;
                                kontrahent.NIP = sJPK.NrDostawcy;
                                if (!string.IsNullOrEmpty(sJPK.KodKrajuNadaniaTIN))
                                {
                                    kontrahent.NIP_PREFIX = sJPK.KodKrajuNadaniaTIN;
                                }

                                if (!SprawdzCzyJest(kontrahent))
                                {
                                    CtnKontrahenci.Add(kontrahent);
                                }
                        }

                        if (!ustawieniaEnova.StalyKontrahentBool)
                        {
                            using (var s = EnovaSession.Login.CreateSession(false, false))
                            {
                                List<Kontrahent> nowi = new List<Kontrahent>();
                                foreach (var kontrahent in CtnKontrahenci)
                                {
                                    try
                                    {
                                        progressLog.WriteLine(kontrahent);
                                        using (var t = s.Logout(true))
                                        {
                                            Kontrahent savedKontrahent = kontrahent.Save(s, stats, log);
                                            if (savedKontrahent != null)
                                            {
                                                kontrahent.EnovaGuid = savedKontrahent.Guid;
                                                if (savedKontrahent.ID < 0) nowi.Add(savedKontrahent);
                                            }
                                            t.Commit();
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        importLog.WriteLine("{0}\r\n\tBłąd: {1}", kontrahent, ex.Message);
                                        stats.ErrorsP++;
                                    }
                                }
                                ImportGusBirMultiple(s, nowi, stats);
                                s.Save();
                            }
                        }
                    }

                    #endregion

                    if (dokVat)
                    {

                        CultureInfo tmpCulture = new CultureInfo("en-US");

                        bool importSPT = ImportFilter.Params.cbDokSPT;
                        bool importZR = ImportFilter.Params.cbDokZR;
                        // Counts every V7 sales and purchase record in the file, even when one
                        // kind is switched off.
                        stats.DokumentyPlik = jednolityEPK.LSprzedaz_V7M.Count + jednolityEPK.LZakup_V7M.Count;

                        if (importSPT)
                            foreach (var sJPK in jednolityEPK.LSprzedaz_V7M)
                            {
                                RejestrXml rejestr = new RejestrXml();

                                // Dates are taken as they are; unlike the JPK_VAT branch, no date
                                // is filled in from the other.
                                rejestr.DATA_WYSTAWIENIA = sJPK.DataWystawienia;
                                rejestr.DATA_SPRZEDAZY = sJPK.DataSprzedazy;
                                rejestr.NUMER = sJPK.DowodSprzedazy;
                                // Stored for the later lookup of the JPK document type, through
                                // TypSPRZEDAZYJPK for sales.
                                if (!string.IsNullOrEmpty(sJPK.TypDokumentu))
                                {
                                    rejestr.TypDokumentuVAT = sJPK.TypDokumentu;
                                }


                                var o = CtnKontrahenci.Where(k => k.NIP == sJPK.NrKontrahenta && k.NAZWA == sJPK.NazwaKontrahenta).FirstOrDefault() ?? CtnKontrahenci.Where(k => k.NAZWA == sJPK.NazwaKontrahenta && (string.IsNullOrEmpty(k.NIP) || string.IsNullOrEmpty(sJPK.NrKontrahenta))).FirstOrDefault();

                                rejestr.KontrahentGuid = o.EnovaGuid;
                                rejestr.KontrahentXml = o;

                                // The raw name, number and TIN country code are kept as entered.
                                // Unijny reads the country code, and GetRejestrByKontrahentKwota
                                // pairs registers by the number.
                                if (!string.IsNullOrEmpty(sJPK.NazwaKontrahenta))
                                {
                                    rejestr.FieldEXT_NAZWA_KONTRAHENTA = sJPK.NazwaKontrahenta;
                                }
                                if (!string.IsNullOrEmpty(sJPK.NrKontrahenta))
                                {
                                    rejestr.FieldEXT_KOD_KONTRAHENTA = sJPK.NrKontrahenta;
                                }
                                if (!string.IsNullOrEmpty(sJPK.KodKrajuNadaniaTIN))
                                {
                                    rejestr.FieldEXT_KodKrajuNadaniaTIN = sJPK.KodKrajuNadaniaTIN;
                                }

                                rejestr.Typ = TypDokumentu.FS;

                                rejestr.POZYCJE = new List<PozycjeXml>();
                                // Procedures and goods groups are collected as symbols here and
                                // attached to the saved document after Save.
                                rejestr.PROCEDURY = new List<ProceduraXml>();
                                rejestr.GRUPY_TOWAROWE = new List<GrupaTowarowaXml>();

                                if (!string.IsNullOrEmpty(jednolityEPK.Naglowek.DomyslnyKodWaluty))
                                {
                                    rejestr.DOMYSLNAWALUTA = jednolityEPK.Naglowek.DomyslnyKodWaluty;
                                }

                                // The amount fields follow the JPK_VAT sales mapping above; K_21
                                // and K_23/K_24 additionally mark intra-EU supply and acquisition,
                                // and K_27 to K_30 are services.
                                if (!string.IsNullOrEmpty(sJPK.K_10))
                                {
                                    var poz = new PozycjeXml();
                                    poz.STATUS_STAWKI = StatusStawkiVat.Zwolniona;
                                    poz.STAWKA_VAT = decimal.Zero;
                                    poz.NETTO = decimal.Parse(sJPK.K_10, tmpCulture);
                                    poz.BRUTTO = poz.NETTO;
                                    poz.VAT = poz.BRUTTO - poz.NETTO;
                                    rejestr.POZYCJE.Add(poz);
                                }

                                if (!string.IsNullOrEmpty(sJPK.K_15) && !string.IsNullOrEmpty(sJPK.K_16))
                                {
                                    var poz = new PozycjeXml();
                                    poz.STATUS_STAWKI = StatusStawkiVat.Normalna;
                                    poz.STAWKA_VAT = 5;
                                    poz.NETTO = decimal.Parse(sJPK.K_15, tmpCulture);
                                    poz.VAT = decimal.Parse(sJPK.K_16, tmpCulture);
                                    poz.BRUTTO = poz.NETTO + poz.VAT;
                                    rejestr.POZYCJE.Add(poz);
                                }
                                if (!string.IsNullOrEmpty(sJPK.K_17) && !string.IsNullOrEmpty(sJPK.K_18))
                                {
                                    var poz = new PozycjeXml();
                                    poz.STATUS_STAWKI = StatusStawkiVat.Normalna;
                                    poz.NETTO = decimal.Parse(sJPK.K_17, tmpCulture);
                                    poz.VAT = decimal.Parse(sJPK.K_18, tmpCulture);
                                    poz.BRUTTO = poz.NETTO + poz.VAT;
                                    poz.STAWKA_VAT = ObliczStawkePodatku(poz.NETTO, poz.VAT);
                                    rejestr.POZYCJE.Add(poz);
                                }

                                if (!string.IsNullOrEmpty(sJPK.K_19) && !string.IsNullOrEmpty(sJPK.K_20))
                                {
                                    var poz = new PozycjeXml();
                                    poz.STATUS_STAWKI = StatusStawkiVat.Normalna;
                                    poz.NETTO = decimal.Parse(sJPK.K_19, tmpCulture);
                                    poz.VAT = decimal.Parse(sJPK.K_20, tmpCulture);
                                    poz.BRUTTO = poz.NETTO + poz.VAT;
                                    poz.STAWKA_VAT = ObliczStawkePodatku(poz.NETTO, poz.VAT);
                                    rejestr.POZYCJE.Add(poz);
                                }

                                // K_21 sets the WDT flag and adds a zero-rate position.
                                // ObliczStawkePodatku returns 0 for it, because a zero VAT gives a
                                // zero ratio.
                                if (!string.IsNullOrEmpty(sJPK.K_21))
                                {
                                    rejestr.WDT = true;
                                    var poz = new PozycjeXml();
                                    poz.STATUS_STAWKI = StatusStawkiVat.ZeroKrajowa;
                                    poz.NETTO = decimal.Parse(sJPK.K_21, tmpCulture);
                                    poz.VAT = decimal.Zero;
                                    poz.BRUTTO = poz.NETTO + poz.VAT;
                                    poz.STAWKA_VAT = ObliczStawkePodatku(poz.NETTO, poz.VAT);
                                    rejestr.POZYCJE.Add(poz);
                                }

                                // Only a complete K_23/K_24 pair sets WNT. The save loop later
                                // uses that flag to skip a sales register that was matched as an
                                // EU acquisition.
                                if (!string.IsNullOrEmpty(sJPK.K_23) && !string.IsNullOrEmpty(sJPK.K_24))
                                {
                                    rejestr.WNT = true;
                                    var poz = new PozycjeXml();
                                    poz.STATUS_STAWKI = StatusStawkiVat.Normalna;
                                    poz.NETTO = decimal.Parse(sJPK.K_23, tmpCulture);
                                    poz.VAT = decimal.Parse(sJPK.K_24, tmpCulture);
                                    poz.BRUTTO = poz.NETTO + poz.VAT;
                                    poz.STAWKA_VAT = ObliczStawkePodatku(poz.NETTO, poz.VAT);
                                    rejestr.POZYCJE.Add(poz);
                                }

                                if (!string.IsNullOrEmpty(sJPK.K_27) && !string.IsNullOrEmpty(sJPK.K_28))
                                {
                                    var poz = new PozycjeXml();
                                    poz.STATUS_STAWKI = StatusStawkiVat.Normalna;
                                    poz.NETTO = decimal.Parse(sJPK.K_27, tmpCulture);
                                    poz.VAT = decimal.Parse(sJPK.K_28, tmpCulture);
                                    poz.BRUTTO = poz.NETTO + poz.VAT;
                                    poz.STAWKA_VAT = ObliczStawkePodatku(poz.NETTO, poz.VAT);
                                    poz.RodzajElementu = PozycjeXml.Rodzaj.Usługa;
                                    rejestr.POZYCJE.Add(poz);
                                }

                                if (!string.IsNullOrEmpty(sJPK.K_29) && !string.IsNullOrEmpty(sJPK.K_30))
                                {
                                    var poz = new PozycjeXml();
                                    poz.STATUS_STAWKI = StatusStawkiVat.Normalna;
                                    poz.NETTO = decimal.Parse(sJPK.K_29, tmpCulture);
                                    poz.VAT = decimal.Parse(sJPK.K_30, tmpCulture);
                                    poz.BRUTTO = poz.NETTO + poz.VAT;
                                    poz.STAWKA_VAT = ObliczStawkePodatku(poz.NETTO, poz.VAT);
                                    poz.RodzajElementu = PozycjeXml.Rodzaj.Usługa;
                                    rejestr.POZYCJE.Add(poz);
                                }

                                #region procedury

                                // Each non-empty marker field adds its symbol. After Save, each
                                // symbol is looked up in ProceduryVAT under the sales procedure
                                // type.
                                if (!string.IsNullOrEmpty(sJPK.SW))
                                    rejestr.PROCEDURY.Add(new ProceduraXml { SYMBOL = "SW" });
                                if (!string.IsNullOrEmpty(sJPK.EE))
                                    rejestr.PROCEDURY.Add(new ProceduraXml { SYMBOL = "EE" });
                                if (!string.IsNullOrEmpty(sJPK.TP))
                                    rejestr.PROCEDURY.Add(new ProceduraXml { SYMBOL = "TP" });
                                if (!string.IsNullOrEmpty(sJPK.TT_WNT))
                                    rejestr.PROCEDURY.Add(new ProceduraXml { SYMBOL = "TT_WNT" });
                                if (!string.IsNullOrEmpty(sJPK.TT_D))
                                    rejestr.PROCEDURY.Add(new ProceduraXml { SYMBOL = "TT_D" });
                                if (!string.IsNullOrEmpty(sJPK.MR_T))
                                    rejestr.PROCEDURY.Add(new ProceduraXml { SYMBOL = "MR_T" });
                                if (!string.IsNullOrEmpty(sJPK.MR_UZ))
                                    rejestr.PROCEDURY.Add(new ProceduraXml { SYMBOL = "MR_UZ" });
                                if (!string.IsNullOrEmpty(sJPK.I_42))
                                    rejestr.PROCEDURY.Add(new ProceduraXml { SYMBOL = "I_42" });
                                if (!string.IsNullOrEmpty(sJPK.I_63))
                                    rejestr.PROCEDURY.Add(new ProceduraXml { SYMBOL = "I_63" });
                                if (!string.IsNullOrEmpty(sJPK.B_SPV))
                                    rejestr.PROCEDURY.Add(new ProceduraXml { SYMBOL = "B_SPV" });
                                if (!string.IsNullOrEmpty(sJPK.B_SPV_DOSTAWA))
                                    rejestr.PROCEDURY.Add(new ProceduraXml { SYMBOL = "B_SPV_DOSTAWA" });
                                if (!string.IsNullOrEmpty(sJPK.B_MPV_PROWIZJA))
                                    rejestr.PROCEDURY.Add(new ProceduraXml { SYMBOL = "B_MPV_PROWIZJA" });

                                #endregion

                                // MPP goes into the same PROCEDURY list as the procedures above.
                                if (!string.IsNullOrEmpty(sJPK.MPP))
                                    rejestr.PROCEDURY.Add(new ProceduraXml { SYMBOL = "MPP" });

                                #region grupy towarowe

                                // Each GTU_01 to GTU_13 marker adds a group symbol "01" to "13",
                                // which is later looked up under the goods-group type.
                                if (!string.IsNullOrEmpty(sJPK.GTU_01))
                                    rejestr.GRUPY_TOWAROWE.Add(new GrupaTowarowaXml { SYMBOL = "01" });
                                if (!string.IsNullOrEmpty(sJPK.GTU_02))
                                    rejestr.GRUPY_TOWAROWE.Add(new GrupaTowarowaXml { SYMBOL = "02" });
                                if (!string.IsNullOrEmpty(sJPK.GTU_03))
                                    rejestr.GRUPY_TOWAROWE.Add(new GrupaTowarowaXml { SYMBOL = "03" });
                                if (!string.IsNullOrEmpty(sJPK.GTU_04))
                                    rejestr.GRUPY_TOWAROWE.Add(new GrupaTowarowaXml { SYMBOL = "04" });
                                if (!string.IsNullOrEmpty(sJPK.GTU_05))
                                    rejestr.GRUPY_TOWAROWE.Add(new GrupaTowarowaXml { SYMBOL = "05" });
                                if (!string.IsNullOrEmpty(sJPK.GTU_06))
                                    rejestr.GRUPY_TOWAROWE.Add(new GrupaTowarowaXml { SYMBOL = "06" });
                                if (!string.IsNullOrEmpty(sJPK.GTU_07))
                                    rejestr.GRUPY_TOWAROWE.Add(new GrupaTowarowaXml { SYMBOL = "07" });
                                if (!string.IsNullOrEmpty(sJPK.GTU_08))
                                    rejestr.GRUPY_TOWAROWE.Add(new GrupaTowarowaXml { SYMBOL = "08" });
                                if (!string.IsNullOrEmpty(sJPK.GTU_09))
                                    rejestr.GRUPY_TOWAROWE.Add(new GrupaTowarowaXml { SYMBOL = "09" });
                                if (!string.IsNullOrEmpty(sJPK.GTU_10))
                                    rejestr.GRUPY_TOWAROWE.Add(new GrupaTowarowaXml { SYMBOL = "10" });
                                if (!string.IsNullOrEmpty(sJPK.GTU_11))
                                    rejestr.GRUPY_TOWAROWE.Add(new GrupaTowarowaXml { SYMBOL = "11" });
                                if (!string.IsNullOrEmpty(sJPK.GTU_12))
                                    rejestr.GRUPY_TOWAROWE.Add(new GrupaTowarowaXml { SYMBOL = "12" });
                                if (!string.IsNullOrEmpty(sJPK.GTU_13))
                                    rejestr.GRUPY_TOWAROWE.Add(new GrupaTowarowaXml { SYMBOL = "13" });

                                #endregion

                                decimal sumNetto;
                                decimal sumBrutto;
                                decimal sumVAT;

                                sumNetto = 0;
                                sumBrutto = 0;
                                sumVAT = 0;

                                // A sales record with no amounts is flagged as WDT when
                                // ProceduraWDT is on, so the WDT check in the save loop can
                                // consider it, including through the empty-document rule.
                                if(rejestr.POZYCJE.Count == 0 && ustawieniaEnova.ProceduraWDT)
                                {
                                    rejestr.WDT = true;
                                }
                                foreach (PozycjeXml poz in rejestr.POZYCJE)
                                {
                                    sumNetto = sumNetto + poz.NETTO;
                                    sumBrutto = sumBrutto + poz.BRUTTO;
                                    sumVAT = sumVAT + poz.VAT;
                                }

                                rejestr.NETTO = sumNetto;
                                rejestr.BRUTTO = sumBrutto;
                                rejestr.VAT = sumVAT;

                                // As in JPK_VAT, a negative total net marks a correction only when
                                // cKorektaUjemnaKwota is set.
                                if (ustawieniaEnova.cKorektaUjemnaKwota)
                                {
                                    if (sumNetto < decimal.Zero)
                                    {
                                        rejestr.KOREKTA = true;
                                    }
                                }
                                CtnRejestr.Add(rejestr);
                            }

                        if (importZR)
                            foreach (var sJPK in jednolityEPK.LZakup_V7M)
                            {
                                RejestrXml rejestr = new RejestrXml();

                                rejestr.DATA_WYSTAWIENIA = sJPK.DataWplywu;
                                rejestr.DATA_SPRZEDAZY = sJPK.DataZakupu;
                                // A missing receipt date takes the purchase date, but a missing
                                // purchase date is not filled in.
                                if (string.IsNullOrEmpty(rejestr.DATA_WYSTAWIENIA))
                                {
                                    rejestr.DATA_WYSTAWIENIA = rejestr.DATA_SPRZEDAZY;
                                }
                                rejestr.NUMER = sJPK.DowodZakupu;
                                // Stored for the later lookup of the JPK document type, through
                                // TypZAKUPUJPK for purchases.
                                if (!string.IsNullOrEmpty(sJPK.DokumentZakupu))
                                {
                                    rejestr.TypDokumentuVAT = sJPK.DokumentZakupu;
                                }


                                var o = CtnKontrahenci.Where(k => k.NIP == sJPK.NrDostawcy && k.NAZWA == sJPK.NazwaDostawcy).FirstOrDefault() ?? CtnKontrahenci.Where(k => k.NAZWA == sJPK.NazwaDostawcy && (string.IsNullOrEmpty(k.NIP) || string.IsNullOrEmpty(sJPK.NrDostawcy))).FirstOrDefault();



                                rejestr.KontrahentGuid = o.EnovaGuid;
                                rejestr.KontrahentXml = o;

                                if (!string.IsNullOrEmpty(sJPK.NazwaDostawcy))
                                {
                                    rejestr.FieldEXT_NAZWA_KONTRAHENTA = sJPK.NazwaDostawcy;
                                }
                                if (!string.IsNullOrEmpty(sJPK.NrDostawcy))
                                {
                                    rejestr.FieldEXT_KOD_KONTRAHENTA = sJPK.NrDostawcy;
                                }
                                if (!string.IsNullOrEmpty(sJPK.KodKrajuNadaniaTIN))
                                {
                                    rejestr.FieldEXT_KodKrajuNadaniaTIN = sJPK.KodKrajuNadaniaTIN;
                                }


                                rejestr.Typ = TypDokumentu.FZ;

                                // Purchases get no goods-group list; the goods-group step later
                                // runs only for FS documents.
                                rejestr.POZYCJE = new List<PozycjeXml>();
                                rejestr.PROCEDURY = new List<ProceduraXml>();

                                // Only the K_42/K_43 pair forms a purchase position, and it is
                                // marked as a service.
                                if (!string.IsNullOrEmpty(sJPK.K_42) && !string.IsNullOrEmpty(sJPK.K_43))
                                {
                                    var poz = new PozycjeXml();
                                    poz.STATUS_STAWKI = StatusStawkiVat.Normalna;
                                    poz.NETTO = decimal.Parse(sJPK.K_42, tmpCulture);
                                    poz.VAT = decimal.Parse(sJPK.K_43, tmpCulture);
                                    poz.BRUTTO = poz.NETTO + poz.VAT;
                                    poz.STAWKA_VAT = ObliczStawkePodatku(poz.NETTO, poz.VAT);
                                    poz.RodzajElementu = PozycjeXml.Rodzaj.Usługa;
                                    rejestr.POZYCJE.Add(poz);
                                }

                                #region procedury

                                // Purchase procedures are limited to MPP and IMP.
                                if (!string.IsNullOrEmpty(sJPK.MPP))
                                    rejestr.PROCEDURY.Add(new ProceduraXml { SYMBOL = "MPP" });
                                if (!string.IsNullOrEmpty(sJPK.IMP))
                                    rejestr.PROCEDURY.Add(new ProceduraXml { SYMBOL = "IMP" });

                                #endregion

                                decimal sumNetto;
                                decimal sumBrutto;
                                decimal sumVAT;

                                sumNetto = 0;
                                sumBrutto = 0;
                                sumVAT = 0;

                                foreach (PozycjeXml poz in rejestr.POZYCJE)
                                {
                                    sumNetto += poz.NETTO;
                                    sumBrutto += poz.BRUTTO;
                                    sumVAT += poz.VAT;
                                }

                                rejestr.NETTO = sumNetto;
                                rejestr.BRUTTO = sumBrutto;
                                rejestr.VAT = sumVAT;

                                CtnRejestr.Add(rejestr);

                            }
                        // nWNT counts purchase registers matched as EU acquisitions, and nVAT
                        // counts purchase registers matched for split VAT. Both are logged after
                        // the loop.
                        int nWNT = 0;
                        int nVAT = 0;
                        foreach (var rejestr in CtnRejestr)
                        {
                            try
                            {
                                // The empty-document setting is passed both to the WDT check and
                                // to RejestrXml.Save.
                                var pusteDokumenty = ustawieniaEnova.PusteDokumenty;

                                bool wdt = false;
                                // The WDT check runs only when the setting is on and the register
                                // has the WDT flag. It also requires an EU country other than
                                // Poland, because wymusUnijny is passed as true.
                                if (ustawieniaEnova.ProceduraWDT)
                                {
                                    if (rejestr.WDT)
                                    {
                                        wdt = GetProceduraSprzedazWDT(EnovaSession, rejestr, true, false, pusteDokumenty);
                                    }
                                       
                                }

                                bool wnt = false;

                                // Looks in CtnRejestr for a register of the opposite type with the
                                // same number, the same contractor code and the same net. For
                                // example, FZ "A/1" with net 500 pairs with FS "A/1" with net 500.
                                // With an EU country code the match also sets WNT on this
                                // register.
                                if (ustawieniaEnova.ProceduraWNT)
                                {
                                    wnt = GetProceduraSprzedazZakupVatNaleznyNaliczony(EnovaSession, rejestr, true, false);
                                    if(wnt)
                                    {
                                        // A matched sales register with the WNT flag is not saved
                                        // at all; only the purchase side of the pair goes on to
                                        // create documents.
                                        if(rejestr.Typ == TypDokumentu.FS && rejestr.WNT) continue;
                                        if (rejestr.Typ == TypDokumentu.FZ) nWNT++;
                                    }
                                }
                                bool podzialVAT = false;

                                // Split-VAT matching requires no EU country. The purchase must be
                                // half the net of the sale, so FZ net 500 pairs with FS net 1000.
                                if (ustawieniaEnova.ProceduraPodzielVAT)
                                {
                                    podzialVAT = GetPodzialVAT_TakNie(EnovaSession, rejestr);
                                    if(podzialVAT)
                                    {
                                        // The sales side of a split-VAT pair is not saved.
                                        if (rejestr.Typ == TypDokumentu.FS) continue;
                                        
                                        if (rejestr.Typ == TypDokumentu.FZ)
                                        {
                                            // A purchase that is also an EU acquisition keeps wnt
                                            // set, so the generation step below can take the
                                            // combined path.
                                            if (rejestr.WNT) wnt = true;
                                            nVAT++;
                                        }
                                    }
                                }

                                // A SQL Server connection with a transaction spans all steps for
                                // this register. polaczenie.Commit is reached only when no step
                                // throws; otherwise the catch logs the register and counts it in
                                // Errors.
                                using (var polaczenie = EnovaSession.Login.Database.OpenConnectionWithTransaction(DatabaseType.SQLServer))
                                {
                                    Row r = null;
                                    bool rProceduraFill = false;
                                    bool rEwidencjaWNT = false;

                                    progressLog.WriteLine(rejestr);
                                    // The register is saved and written in its own session first,
                                    // so that each following step can reload the document by Guid
                                    // in a fresh session.
                                    using (var sessionX = EnovaSession.Login.CreateSession(false, false))
                                    {
                                        using (var t = sessionX.Logout(true))
                                        {
                                            // Save returns the saved register row, whether it
                                            // already filled procedures, and whether it took the
                                            // EU acquisition (WNT) path. The follow-up steps below
                                            // depend on these three values.
                                            var res = rejestr.Save(ImportFilter, stats, log, sessionX, WNT: wnt, PodzielVat: podzialVAT, 
                                                WDT: wdt, PusteDokumenty: pusteDokumenty);
                                            // Item1 is the saved document. If it is null, r stays
                                            // null.
                                            if (res.Item1 != null) r = (HandlowyEwidencja)res.Item1;
                                            rProceduraFill = res.Item2;
                                            rEwidencjaWNT = res.Item3;
                                            t.Commit();
                                        }
                                        // Writes the document now, before the follow-up steps
                                        // reload it by Guid in new sessions.
                                        sessionX.Save();
                                    }

                                    // Procedures, goods groups, the JPK document type and VAT
                                    // generation run only when Save did not already fill
                                    // procedures.
                                    if (!rProceduraFill)
                                    {
                                        // Each procedure uses its own session and transaction. The
                                        // procedure is chosen by the document's type and the
                                        // symbol; a failure for one symbol is logged and the
                                        // remaining ones are still attempted.
                                        foreach (var proc in rejestr.PROCEDURY)
                                        {
                                            using (var sessionR = EnovaSession.Login.CreateSession(false, false))
                                            {
                                                var core = sessionR.GetCore();

                                                // The document is reloaded by Guid, because rows
                                                // from the saving session cannot be used in this new
                                                // session.
                                                r = core.DokEwidencja[((HandlowyEwidencja)r).Guid];

                                                HandlowyEwidencja dok = (HandlowyEwidencja)r;
                                                ProceduraVAT typ;

                                                if (dok.Typ == TypDokumentu.FS)
                                                    typ = core.ProceduryVAT.WgTypu[TypProceduryVAT.SPRZEDAZY, proc.SYMBOL];
                                                else
                                                    typ = core.ProceduryVAT.WgTypu[TypProceduryVAT.ZAKUPY, proc.SYMBOL];

                                                try
                                                {
                                                    using (var ts = sessionR.Logout(true))
                                                    {
                                                        RelProceduraVAT rel = new RelProceduraVAT(dok);
                                                        core.RelProceduryVAT.AddRow(rel);
                                                        rel.Procedura = typ;
                                                        ts.Commit();
                                                    }
                                                }
                                                catch (Exception ex)
                                                {
                                                    importLog.WriteLine("{0}\r\n\tBłąd Procedura VAT: {1}", rejestr, ex.Message);
                                                }

                                                sessionR.Save();
                                            }
                                        }

                                        // grupy towarowe
                                        if (((HandlowyEwidencja)r).Typ == TypDokumentu.FS)
                                            foreach (var proc in rejestr.GRUPY_TOWAROWE)
                                            {
                                                // Goods groups are attached only to FS documents,
                                                // each in its own session. There is no catch per
                                                // group, so a failure ends this register's steps in
                                                // the outer catch.
                                                using (var sessionR = EnovaSession.Login.CreateSession(false, false))
                                                {
                                                    var core = sessionR.GetCore();

                                                    r = core.DokEwidencja[((HandlowyEwidencja)r).Guid];

                                                    HandlowyEwidencja dok = (HandlowyEwidencja)r;
                                                    ProceduraVAT typ = core.ProceduryVAT.WgTypu[TypProceduryVAT.GRUPYTOWAROWE, proc.SYMBOL];

                                                    using (var ts = sessionR.Logout(true))
                                                    {
                                                        RelProceduraVAT rel = new RelProceduraVAT(dok);
                                                        core.RelProceduryVAT.AddRow(rel);
                                                        rel.Procedura = typ;
                                                        ts.Commit();
                                                    }

                                                    sessionR.Save();
                                                }
                                            }

                                        // The JPK document type is set from TypDokumentuVAT: for
                                        // sales through TypSPRZEDAZYJPK, for purchases through
                                        // TypZAKUPUJPK.
                                        using (var sessionT = EnovaSession.Login.CreateSession(false, false))
                                        {
                                            var core = sessionT.GetCore();
                                            r = core.DokEwidencja[((HandlowyEwidencja)r).Guid];

                                            VATEwidencja ewidencja = null;

                                            HandlowyEwidencja dok = (HandlowyEwidencja)r;
                                            if (r is VATEwidencja)
                                            {
                                                ewidencja = (VATEwidencja)r;
                                            }

                                            ProceduraVAT typ = null;
                                            if (dok.Typ == TypDokumentu.FS)
                                                typ = core.ProceduryVAT.WgTypu[TypProceduryVAT.TypSPRZEDAZYJPK, rejestr.TypDokumentuVAT];
                                            else
                                                typ = core.ProceduryVAT.WgTypu[TypProceduryVAT.TypZAKUPUJPK, rejestr.TypDokumentuVAT];


                                            // The type is set only when the symbol was found and
                                            // the document does not report it as read-only.
                                            if (typ != null && !ewidencja.IsReadOnlyTypDokumentuJPK())
                                            {
                                                using (var ts = sessionT.Logout(true))
                                                {
                                                    dok.TypDokumentuJPK = typ;
                                                    ts.Commit();
                                                }
                                            }

                                            sessionT.Save();
                                        }


                                        // Three paths. An EU acquisition with split VAT generates
                                        // due and input VAT documents and splits the input one. An
                                        // EU acquisition alone generates the two documents. Split
                                        // VAT alone splits the purchase document itself.
                                        if (rEwidencjaWNT && podzialVAT)
                                        {
                                            GenerujVatNaleznyNaliczony((ZakupEwidencja)r, rejestr, podzialVat: true);
                                        }
                                        else if (rEwidencjaWNT)
                                        {
                                            GenerujVatNaleznyNaliczony((HandlowyEwidencja)r, rejestr);
                                        }
                                        else if (podzialVAT)
                                        {
                                            GenerujPodzialVatTakNie((ZakupEwidencja)r, rejestr);
                                        }
                                    }
                                    polaczenie.Commit();
                                }
                            }
                            catch (Exception ex)
                            {
                                importLog.WriteLine("{0}\r\n\tBłąd: {1}", rejestr, ex.Message);
                                stats.Errors++;
                            }
                        }
                        // Both counters cover every V7 register, whichever way its save ended.
                        importLog.WriteLine("Dokumentów do procedur VAT podzial: {0}", nVAT);
                        importLog.WriteLine("Dokumentów VAT należny/naliczony: {0}", nWNT);
                    }

                }

            }
            catch (Exception ex)
            {
                // Any exception that escapes the per-record catches stops Save here, without
                // rethrowing, and leaves the records not yet reached unsaved.
                importLog.WriteLine("Błąd Pobieranie/Zapis: {0}", ex.Message);
            }
        }

        #endregion

        #region Private methods
        /// <summary>
        /// Splits the VAT of a purchase document in a fresh session. It reloads the document by
        /// Guid and passes only the first element of its purchase VAT header to the split worker.
        /// </summary>
        private void GenerujPodzialVatTakNie(ZakupEwidencja dokument, RejestrXml rejestr)
        {
            using (var s = EnovaSession.Login.CreateSession(false, false))
            {
                CoreModule core = s.GetCore();

                ZakupEwidencja dokZakEwi = (ZakupEwidencja)core.DokEwidencja[dokument.Guid];

                using (var t = s.Logout(true))
                {
                    PodzielElementyVatWorker p = new PodzielElementyVatWorker();
                    p.Element = dokZakEwi.NagEwidencjiVATZakup.Elementy.FirstOrDefault() as ElemEwidencjiVATZakup;

                    p.Podziel();

                    t.Commit();
                }
                s.Save();
            }
        }
        /// <summary>
        /// Creates the VAT-due and input-VAT documents for an EU acquisition in a fresh session.
        /// The document is first set to the Wprowadzony state in its own transaction. Both
        /// documents are then generated in a second transaction, the due document first because the
        /// input document is made from it. With podzialVat set, the first element of the input
        /// document is then split. The reloaded document is cast to ZakupEwidencja, so it must be a
        /// purchase.
        /// </summary>
        private void GenerujVatNaleznyNaliczony(HandlowyEwidencja dokument, RejestrXml rejestr, bool podzialVat = false)
        {
            using (var s = EnovaSession.Login.CreateSession(false, false))
            {
                CoreModule core = s.GetCore();
                HandlowyEwidencja dokHandloweEwi = (HandlowyEwidencja)core.DokEwidencja[dokument.Guid];

                using (var t = s.Logout(true))
                {
                    dokHandloweEwi.Stan = StanEwidencji.Wprowadzony;
                    t.Commit();
                }

                // The context is cloned from the new session, and GenerujVatNalezny puts the
                // document into it.
                Context cx = Context.Empty.Clone(s);
                FWUENabyciaNależnyEwidencja resultVatNalezny = null;
                FWUENabyciaNaliczonyEwidencja resultVatNaliczony = null;
                using (var t = s.Logout(true))
                {
                    resultVatNalezny = GenerujVatNalezny(cx, (ZakupEwidencja)dokHandloweEwi, rejestr);
                    resultVatNaliczony = GenerujVatNaliczony(resultVatNalezny);

                    t.Commit();
                }
                // The split runs in its own transaction, after the two generated documents have
                // been committed.
                if(podzialVat)
                {
                    using (var t = s.Logout(true))
                    {

                        PodzielElementyVatWorker p = new PodzielElementyVatWorker();
                        p.Element = resultVatNaliczony.NagEwidencjiVAT.Elementy.FirstOrDefault() as ElemEwidencjiVATZakup;

                        p.Podziel();

                        t.Commit();
                    }
                }
                s.Save();
            }
        }

        /// <summary>
        /// Builds the input-VAT document from the given VAT-due document through its worker and
        /// returns it.
        /// </summary>
        private FWUENabyciaNaliczonyEwidencja GenerujVatNaliczony(FWUENabyciaNależnyEwidencja resultVatNalezny)
        {
            FWUENabyciaNależnyEwidencja.GenerujNaliczonyWorker creator = new FWUENabyciaNależnyEwidencja.GenerujNaliczonyWorker();
            creator.Ewidencja = resultVatNalezny;

            return creator.Generuj();
        }

        /// <summary>
        /// Builds the VAT-due document from a purchase document. It uses the daily exchange rate
        /// method and the goods-and-services purchase kind.
        /// </summary>
        private FWUENabyciaNależnyEwidencja GenerujVatNalezny(Context cx, ZakupEwidencja dokZakEwi, RejestrXml rejestr)
        {
            DefStawekVat DefStawkiVat = CoreModule.GetInstance(cx.Session).DefStawekVat;
            cx.Set((object)dokZakEwi);

            ZakupEwidencja.GenerujNaleznyWorker.Params paramsVatNalezny = new ZakupEwidencja.GenerujNaleznyWorker.Params(cx);
            paramsVatNalezny.MetodaKursu = ZakupEwidencja.GenerujNaleznyBase.MetodaKursu.Dzienny;
            var p = rejestr.POZYCJE.FirstOrDefault();
            if (p != null)
            {
                // The rate definition comes from the first position's status and rate. For
                // example, STAWKA_VAT 23 gives Percent(0.23). With no positions, the Op23
                // definition is used.
                paramsVatNalezny.DefinicjaStawki = DefStawkiVat[p.STATUS_STAWKI, new Percent(p.STAWKA_VAT / 100), false];
            }
            else
            {
                paramsVatNalezny.DefinicjaStawki = DefStawkiVat[DefinicjaStawkiVat.Op23];
            }
            

            paramsVatNalezny.RodzajZakupu = RodzajZakupuVAT.TowaryiUslugi;
            ZakupEwidencja.GenerujNaleznyWorker creatorVatNalezny = new ZakupEwidencja.GenerujNaleznyWorker();
            creatorVatNalezny.Ewidencja = dokZakEwi;
            creatorVatNalezny.Param = paramsVatNalezny;

            return creatorVatNalezny.Generuj();
        }

        /// <summary>
        /// Returns true when CtnRejestr holds a register of the opposite type with the same number,
        /// the same contractor code and a matching net. The net must be equal, or with PodzielVAT
        /// the sale must be twice the purchase. Unijny is evaluated first; with wymusUnijny, a
        /// non-EU country returns false at once. An EU match also sets WNT on the register.
        /// </summary>
        private bool GetProceduraSprzedazZakupVatNaleznyNaliczony(Session session, RejestrXml rejestr, bool wymusUnijny, bool PodzielVAT)
        {
            bool unijny = Unijny(session, rejestr);
            if (wymusUnijny)
            {
                if (!unijny) return false;
            }

            if (rejestr.Typ == TypDokumentu.FS)
            {
                var r = GetRejestrByKontrahentKwota(TypDokumentu.FZ, rejestr);
                decimal KwotaSzukaj = rejestr.NETTO;
                // For a sale under split VAT the purchase sought is half its net, so FS 1000 looks
                // for FZ 500.
                if (PodzielVAT) KwotaSzukaj = rejestr.NETTO / 2;

                var rej = r.Where(r => r.NETTO == KwotaSzukaj).FirstOrDefault();
                if (rej != null)
                {
                    if (unijny)
                    {
                        rejestr.WNT = true;
                    }
                    return true;
                }
            }
            else if (rejestr.Typ == TypDokumentu.FZ)
            {
                var r = GetRejestrByKontrahentKwota(TypDokumentu.FS, rejestr);
                decimal KwotaSzukaj = rejestr.NETTO;
                // For a purchase under split VAT the sale sought is double its net, so FZ 500
                // looks for FS 1000.
                if (PodzielVAT) KwotaSzukaj = rejestr.NETTO * 2;

                var rej = r.Where(r => r.NETTO == KwotaSzukaj).FirstOrDefault();
                if (rej != null)
                {
                    if (unijny)
                    {
                        rejestr.WNT = true;
                    }
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Decides the WDT procedure for sales registers only; purchases return false. With
        /// pusteDokumenty set, the decision rests only on a zero net. Otherwise it needs an FS
        /// register in CtnRejestr with the same number, contractor code and net.
        /// </summary>
        private bool GetProceduraSprzedazWDT(Session session, RejestrXml rejestr, bool wymusUnijny, bool PodzielVAT, bool pusteDokumenty)
        {
            bool unijny = Unijny(session, rejestr);
            if(wymusUnijny)
            {
                if (!unijny) return false;
            }

            if (rejestr.Typ == TypDokumentu.FS)
            {
                var r = GetRejestrByKontrahentKwota(TypDokumentu.FS, rejestr);
                decimal KwotaSzukaj = rejestr.NETTO;
                if(PodzielVAT) KwotaSzukaj = rejestr.NETTO / 2;

                var rej = r.Where(r => r.NETTO == KwotaSzukaj).FirstOrDefault();
                if(pusteDokumenty)
                {
                    if (rejestr.NETTO == decimal.Zero)
                    {
                        return true;
                    }
                }
                else
                {
                    if (rej != null)
                    {
                        return true;
                    }
                }

            }

            return false;
        }

        /// <summary>
        /// Split-VAT matching: the same search as for EU acquisition, with a halved or doubled
        /// amount and no EU country required.
        /// </summary>
        private bool GetPodzialVAT_TakNie(Session session, RejestrXml rejestr)
        {
            return GetProceduraSprzedazZakupVatNaleznyNaliczony(session, rejestr, false, true);
        }

        /// <summary>
        /// True when the TIN country code names an EU country other than Poland. The code is looked
        /// up first as a two-letter code and then as a three-letter code; an unknown code gives
        /// false.
        /// </summary>
        private bool Unijny(Session session, RejestrXml rejestr)
        {
            var coreModule = CoreModule.GetInstance(session);


            KrajTbl krajTbl = coreModule.KrajeTbl.WgKodu2[rejestr.FieldEXT_KodKrajuNadaniaTIN];
            if (krajTbl == null)
            {
                krajTbl = coreModule.KrajeTbl.WgKodu3[rejestr.FieldEXT_KodKrajuNadaniaTIN];
            }

            if (krajTbl != null)
            {
                if (!krajTbl.CzyPolska && krajTbl.UE) return true;
            }
            return false;

        }

        /// <summary>
        /// Returns registers of the given type with the same number and contractor code. The
        /// callers compare the net themselves.
        /// </summary>
        private List<RejestrXml> GetRejestrByKontrahentKwota(TypDokumentu typ, RejestrXml rejestr)
        {
            return CtnRejestr.Where(r =>
                                    r.Typ == typ &&
                                    r.NUMER == rejestr.NUMER &&
                                    r.FieldEXT_KOD_KONTRAHENTA == rejestr.FieldEXT_KOD_KONTRAHENTA).ToList();
        }

        /// <summary>
        /// Builds the register totals and positions of a JPK_FA invoice from its rate groups. Each
        /// P_13_n field that is present adds its net, its VAT (only pairs 1 to 4 carry one) and
        /// their sum to the out totals. A group whose gross is non-zero also adds a position
        /// through Tools.GetPozycjaRejestru. Amounts are parsed with the given provider.
        /// </summary>
        public void GetNettoBruttoVAT(out decimal getNetto, out decimal getBrutto, out decimal getVat, FakturaJPK fJPK, CultureInfo provider, List<FakturaJPKWiersz> listaPozycjiFA, List<PozycjeXml> pozycje)
        {
            getNetto = 0;
            getBrutto = 0;
            getVat = 0;
            bool korektaVat = fJPK.RodzajFaktury.ToUpper() == "KOREKTA";
            // Groups 1 to 4 need both a net field and a VAT field; with either one missing the
            // group is ignored.
            if (!string.IsNullOrEmpty(fJPK.P_13_1) && !string.IsNullOrEmpty(fJPK.P_14_1))
            {
                decimal rowNetto = decimal.Parse(fJPK.P_13_1, provider);
                decimal rowVAT = decimal.Parse(fJPK.P_14_1, provider);
                decimal rowBrutto = rowNetto + rowVAT;

                if (fJPK.P_13_1 == fJPK.P_15 && rowVAT != 0)
                {
                    decimal sumaNetto = 0;
                    foreach (var w in listaPozycjiFA)
                    {
                        decimal netto = decimal.Parse(w.P_11, provider);

                        sumaNetto += netto;
                    }
                    rowNetto = sumaNetto;
                }

                getNetto = getNetto + rowNetto;
                getVat = getVat + rowVAT;
                getBrutto = getBrutto + rowBrutto;

                if (rowBrutto != 0)
                {
                    // Rate is the VAT/net ratio rounded to two places, then to a whole percent.
                    // For example, 230 / 1000 = 0.23 gives 23, and 80 / 1000 gives 8. A zero net
                    // (a correction of VAT alone) gives 0. A row whose brutto is zero adds no
                    // position but still counts toward the totals.
                    decimal stawkaVAT = Math.Round((Math.Round(rowNetto != 0 ? rowVAT / rowNetto : 0, 2) * 100));
                    var pozycja = Tools.GetPozycjaRejestru(listaPozycjiFA, rowNetto, rowVAT, StatusStawkiVat.Normalna, stawkaVAT);
                    pozycje.Add(pozycja);
                }
            }
            

            // Groups 2 to 4 follow the same rules as group 1, without the line-sum replacement.
            if (!string.IsNullOrEmpty(fJPK.P_13_2) && !string.IsNullOrEmpty(fJPK.P_14_2))
            {
                decimal rowNetto = decimal.Parse(fJPK.P_13_2, provider);
                decimal rowVAT = decimal.Parse(fJPK.P_14_2, provider);
                decimal rowBrutto = rowNetto + rowVAT;

                getNetto = getNetto + rowNetto;
                getVat = getVat + rowVAT;
                getBrutto = getBrutto + rowBrutto;

                if (rowBrutto != 0)
                {
                    decimal stawkaVAT = Math.Round((Math.Round(rowNetto != 0 ? rowVAT / rowNetto : 0, 2) * 100));
                    var pozycja = Tools.GetPozycjaRejestru(listaPozycjiFA, rowNetto, rowVAT, StatusStawkiVat.Normalna, stawkaVAT);
                    pozycje.Add(pozycja);
                }
            }

            if (!string.IsNullOrEmpty(fJPK.P_13_3) && !string.IsNullOrEmpty(fJPK.P_14_3))
            {
                decimal rowNetto = decimal.Parse(fJPK.P_13_3, provider);
                decimal rowVAT = decimal.Parse(fJPK.P_14_3, provider);
                decimal rowBrutto = rowNetto + rowVAT;

                getNetto = getNetto + rowNetto;
                getVat = getVat + rowVAT;
                getBrutto = getBrutto + rowBrutto;

                if (rowBrutto != 0)
                {
                    decimal stawkaVAT = Math.Round((Math.Round(rowNetto != 0 ? rowVAT / rowNetto : 0, 2) * 100));
                    var pozycja = Tools.GetPozycjaRejestru(listaPozycjiFA, rowNetto, rowVAT, StatusStawkiVat.Normalna, stawkaVAT);
                    pozycje.Add(pozycja);
                }
            }

            if (!string.IsNullOrEmpty(fJPK.P_13_4) && !string.IsNullOrEmpty(fJPK.P_14_4))
            {
                decimal rowNetto = decimal.Parse(fJPK.P_13_4, provider);
                decimal rowVAT = decimal.Parse(fJPK.P_14_4, provider);
                decimal rowBrutto = rowNetto + rowVAT;

                getNetto = getNetto + rowNetto;
                getVat = getVat + rowVAT;
                getBrutto = getBrutto + rowBrutto;

                if (rowBrutto != 0)
                {
                    decimal stawkaVAT = Math.Round((Math.Round(rowNetto != 0 ? rowVAT / rowNetto : 0, 2) * 100));
                    var pozycja = Tools.GetPozycjaRejestru(listaPozycjiFA, rowNetto, rowVAT, StatusStawkiVat.Normalna, stawkaVAT);
                    pozycje.Add(pozycja);
                }
            }

            // Groups 5 to 7 carry a net only, with zero VAT. Because gross then equals net, the
            // non-zero gross check also keeps the rate division from dividing by zero, and the
            // rate is 0.
            if (!string.IsNullOrEmpty(fJPK.P_13_5))
            {
                var rowNetto = decimal.Parse(fJPK.P_13_5, provider);
                decimal rowVAT;
                rowVAT = 0;
                decimal rowBrutto = rowNetto + rowVAT;

                getNetto = getNetto + rowNetto;
                getVat = getVat + rowVAT;
                getBrutto = getBrutto + rowBrutto;

                if (rowBrutto != 0)
                {
                    decimal stawkaVAT = Math.Round((Math.Round(rowVAT / rowNetto, 2) * 100));
                    var pozycja = Tools.GetPozycjaRejestru(listaPozycjiFA, rowNetto, rowVAT, StatusStawkiVat.ZeroKrajowa, stawkaVAT);
                    pozycje.Add(pozycja);
                }
            }

            // Group 6 gets the Normalna status at rate 0, group 5 above gets ZeroKrajowa, and
            // group 7 below gets Zwolniona.
            if (!string.IsNullOrEmpty(fJPK.P_13_6))
            {
                var rowNetto = decimal.Parse(fJPK.P_13_6, provider);
                decimal rowVAT;
                rowVAT = 0;
                decimal rowBrutto = rowNetto + rowVAT;

                getNetto = getNetto + rowNetto;
                getVat = getVat + rowVAT;
                getBrutto = getBrutto + rowBrutto;

                if (rowBrutto != 0)
                {
                    decimal stawkaVAT = Math.Round((Math.Round(rowVAT / rowNetto, 2) * 100));
                    var pozycja = Tools.GetPozycjaRejestru(listaPozycjiFA, rowNetto, rowVAT, StatusStawkiVat.Normalna, stawkaVAT);
                    pozycje.Add(pozycja);
                }
            }

            if (!string.IsNullOrEmpty(fJPK.P_13_7))
            {
                var rowNetto = decimal.Parse(fJPK.P_13_7, provider);
                decimal rowVAT;
                rowVAT = 0;
                decimal rowBrutto = rowNetto + rowVAT;

                getNetto = getNetto + rowNetto;
                getVat = getVat + rowVAT;
                getBrutto = getBrutto + rowBrutto;

                if (rowBrutto != 0)
                {
                    decimal stawkaVAT = Math.Round((Math.Round(rowVAT / rowNetto, 2) * 100));
                    var pozycja = Tools.GetPozycjaRejestru(listaPozycjiFA, rowNetto, rowVAT, StatusStawkiVat.Zwolniona, stawkaVAT);
                    pozycje.Add(pozycja);
                }
            }
        }

        #endregion
        /// <summary>
        /// Derives a whole VAT rate from net and VAT. The first estimate is VAT/net rounded to two
        /// places, times 100, truncated to an int; net 1000 with VAT 80 gives 8. A zero estimate is
        /// returned at once. For VAT above 3, rates 1 to 99 are tried in order, and the first whose
        /// net times rate, rounded to the grosz, lies within one grosz of the VAT is returned. If
        /// none matches, the estimate is returned.
        /// </summary>
        private int ObliczStawkePodatku(decimal netto, decimal vat)
        {
            // With a zero net the VAT itself is used as the ratio, so VAT 0.23 gives 23.
            decimal wartosc = netto != 0 ? vat / netto : vat;
            decimal zaokraglone = Math.Round(wartosc, 2);
            decimal procenty = zaokraglone * 100;
            int stawka = (int)procenty;

            if (stawka == 0) return stawka;

            // Example: net 50 with VAT 4.01 gives the estimate 8; at rate 8 the computed VAT is
            // 4.00, and 4.01 is one grosz above it, so 8 is returned. The lowest matching rate
            // wins, even if a higher one would also match.
            for (int i = 1; i < 100; i++)
            {
                var bySprawdzic = (decimal)i / 100;
                var wyniki = netto * bySprawdzic;
                var wyliczonyVat = Math.Round(wyniki, 2);
                var wyliczonyVatPlusGrosz = Math.Round(wyliczonyVat + 0.01m, 2);
                var wyliczonyVatMinusGrosz = Math.Round(wyliczonyVat - 0.01m, 2);

                // VAT of 3 or less, including any negative VAT, skips the search and keeps the
                // estimate; for example, net -1000 with VAT -80 gives 8.
                if (vat > 3)
                {
                    if (vat == wyliczonyVat || vat == wyliczonyVatPlusGrosz || vat == wyliczonyVatMinusGrosz) return i;
                    if (vat == wyliczonyVat) return i;
                }
            }

            return stawka;
        }
    }
}
