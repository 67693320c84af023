/*
 * Collects counters during an import run and turns them into a single summary message box. Callers
 * increment the public fields as documents and partners are processed, then call
 * GetMessageBoxInformation once at the end. The message lists each non-zero counter on its own
 * line. The icon type is chosen from the document counters only.
 */
using PriveTec.ImporterJPK._dodatek._config.model;
using PriveTec.ImporterJPK.Utils;
using Soneta.Business;
using Soneta.Business.UI;
using Soneta.CRM;
using Soneta.Handel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PriveTec.ImporterJPK._dodatek.model._Enova
{
    /// <summary>
    /// Counters for one import run: Documents/Duplicates/Errors count documents,
    /// Podmioty/DuplicatesP/ErrorsP count business partners, DokumentyPlik is the document total
    /// in the file.
    /// </summary>
    public sealed class ImportJPKImportStat {
        public int Documents;
        public int Duplicates;
        public int Errors;
        public int Podmioty;
        public int DuplicatesP;
        public int ErrorsP;

        public int DokumentyPlik;

        /// <summary>
        /// Counts of partner-data lookups in the GUS-BIR register that succeeded and that failed;
        /// when both are zero the whole GUS-BIR section is left out of the message.
        /// </summary>
        public int GusBirUdane;
        public int GusBirNieudane;

        public MessageBoxInformation GetMessageBoxInformation()
        {
            var desc = new List<string>();

            desc.Add(string.Format((Podmioty > 0 ? "Zaimportowano Podmiotów: {0}." : "Nie zaimportowano żadnych Podmiotów."), Podmioty));
            // When no document was imported, the text shows duplicates over the file total
            // instead: Documents 0, Duplicates 3 and DokumentyPlik 5 give "(3/5)".
            desc.Add(string.Format((Documents > 0 ? "Zaimportowano Dokumentow: {0}/{1}." : "Nie zaimportowano żadnych dokumentów ({2}/{1})."), Documents, DokumentyPlik, Duplicates));
            if (Duplicates > 0) desc.Add(string.Format(" - liczba duplikatów dokumentów: {0}", Duplicates));
            if (DuplicatesP > 0) desc.Add(string.Format(" - liczba duplikatów Podmiotów: {0}", DuplicatesP));
            if (Errors > 0) desc.Add(string.Format(" - liczba błędów importu Dokumenty: {0}", Errors));
            if (ErrorsP > 0) desc.Add(string.Format(" - liczba błędów importu Podmioty: {0}", ErrorsP));
            if (Errors > 0 || ErrorsP > 0) desc.Add(" - szczegóły w logu 'Import'");

            if (GusBirUdane > 0 || GusBirNieudane > 0)
            {
                if (GusBirUdane > 0) desc.Add(string.Format(" - dane o Podmiotach pobrane z bazy GUS-BIR: {0}", GusBirUdane));
                if (GusBirNieudane > 0) desc.Add(string.Format(" - nieudane próby pobrania danych z bazy GUS-BIR: {0}", GusBirNieudane));
                desc.Add(" ");
                desc.Add("Szczegóły o imporcie z bazy GUS-BIR znajdują się w logu 'Import GUS-BIR'");
            }

            // Partner counters never change the type. Errors 2 with Documents 0 gives Error;
            // Errors 2 with Documents 4, or any duplicates alone, gives Warning; otherwise it is
            // Information.
            MessageBoxInformationType type = MessageBoxInformationType.Information;
            if (Errors > 0 && Documents == 0)
                type = MessageBoxInformationType.Error;
            else if (Errors > 0 || Duplicates > 0)
                type = MessageBoxInformationType.Warning;
            // The OK handler does nothing further and returns null.
            return new MessageBoxInformation(null)
            {
                Text = string.Join(Environment.NewLine, desc),
                Type = type,
                OKHandler = () => { return null; }
            };
        }
    }
}
