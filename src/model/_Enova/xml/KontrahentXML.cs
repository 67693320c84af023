/*
 * Represents one business partner read from import data and saves it as an enova Kontrahent. Save
 * looks for an existing partner first, creates and fills a new one when none is returned, and
 * updates the import counters. Country resolution and address copying are shared static helpers.
 * NIP values go through configurable formatting and then a cleanup of doubled country prefixes
 * before they are stored.
 */
using Soneta.Business;
using Soneta.CRM;
using PriveTec.ImporterJPK._dodatek._config.model;
using PriveTec.ImporterJPK.Utils;
using System;
using System.Linq;
using Soneta.Types;
using Soneta.Core;
using Soneta.Tools;
using Soneta.Business.UI;

namespace PriveTec.ImporterJPK._dodatek.model._Enova.xml
{
    public class KontrahentXML
    {
        #region Kontrahent
        public string NAZWA { get; set; }
        public string NIP { get; set; }
        public string NIP_PREFIX { get; set; }
        public string ADRES { get; set; }
        public string KRAJ { get; set; }

        public Guid EnovaGuid { get; set; }

        public override string ToString()
        {
            return NAZWA + "[" + NIP + "]";
        }
        #region GetNIP
        public string GetNIP(UstawieniaEnova prmsEnova)
        {
            string w = "";

            // Empty values and the placeholders "brak" and "-", in any letter case, all mean no
            // NIP and yield an empty string without any formatting.
            if (string.IsNullOrEmpty(NIP) || NIP.ToLower() == "brak" || NIP.ToLower() == "-" )
            {
                return "";
            }
            w = Tools.FormatujNIP(this, prmsEnova.StandardNipKontrahenci);
            // The formatted value then goes through PoprawPodwojnyKrajNIP, which collapses a PL
            // prefix followed by one of five other country codes.
            w = PoprawPodwojnyKrajNIP(w);
            return w;
        }
	
        #endregion

        #region Save
        /// <summary>
        /// Matches an existing partner first and creates one only if none is found; counts a new
        /// partner in Podmioty and a match in DuplicatesP, so each call bumps exactly one of
        /// them.
        /// </summary>
        internal Kontrahent Save(Session session, ImportJPKImportStat stats, Log log)
        {
            var prmsEnova = new UstawieniaEnova(session);
            CRMModule cr = CRMModule.GetInstance(session);
            bool niestandardowyKonwerter = prmsEnova.niestandardowyKonwerter;
            bool incydentalny = false;

            Kontrahent k = null;

            // The lookup runs with incydentalny false; a null result means no matching partner was
            // found and leads to creating one.
            k = Tools.GetKontrahent(session, incydentalny, this); 

            if (k == null)
            {
                k = new Kontrahent();
                // The new row is added to the partner table before any of its fields are set.
                cr.Kontrahenci.AddRow(k);
                k.Nazwa = NAZWA;
                // A NIP formatting failure is only logged. The partner is still created with its
                // name and address, but EuVAT may stay unset.
                try
                {
                    string nip = "";
                    if (string.IsNullOrEmpty(NIP) || NIP.ToLower() == "brak" || NIP.ToLower() == "-")
                    {
                        k.EuVAT = "";
                    }
                    else
                    {
                        nip = Tools.FormatujNIP(this, prmsEnova.StandardNipKontrahenci);
                        nip = PoprawPodwojnyKrajNIP(nip);
                        k.EuVAT = nip;
                    }
                }
                catch
                {
                    log.WriteLine(string.Format("Błąd NIP. Kontrahent : {0}", ToString()));
                }
                if (ADRES != null)
                {
                    // The niestandardowyKonwerter setting chooses between the custom AdresE split
                    // in CopyTo and the built-in Adres.Parse.
                    if (niestandardowyKonwerter)
                    {
                        CopyTo(k.Adres, ADRES);
                    }
                    else
                    {
                        k.Adres.Parse(ADRES);
                    }
                }
                if (!string.IsNullOrEmpty(KRAJ))
                {
                    UzupelnijKrajKontrahenta(k,KRAJ);
                }
                stats.Podmioty++;
            }
            else
            {
                // An existing partner keeps its data. Only an empty country is filled from KRAJ,
                // and the match is counted as a duplicate.
                if (string.IsNullOrEmpty(k.Adres.Kraj))
                {
                    if (!string.IsNullOrEmpty(KRAJ))
                    {
                        UzupelnijKrajKontrahenta(k, KRAJ);
                    }
                }
                stats.DuplicatesP++;
            }
            return k;
        }

        public static void UzupelnijKrajKontrahenta(Kontrahent kontrahent,string KRAJ)
        {
            // All changes are made in a transaction opened with Session.Logout(true) and committed
            // after every field is set.
            using (ITransaction t = kontrahent.Session.Logout(true))
            {
                // KRAJ is tried first as a country name, then as a two-letter code, then as a
                // three-letter code; the first match wins.
                var kraj = kontrahent.Session.GetCore().KrajeTbl.WgNazwa[KRAJ];
                
                if (kraj == null)
                {
                    kraj = kontrahent.Session.GetCore().KrajeTbl.WgKodu2[KRAJ];
                }
                if (kraj == null)
                {
                    kraj = kontrahent.Session.GetCore().KrajeTbl.WgKodu3[KRAJ];
                }
                if (kraj != null)
                {
                    kontrahent.Adres.Kraj = kraj.Nazwa;
                    kontrahent.Adres.KodKraju = kraj.Kod2;
                }
                else
                {
                    // With no match, the raw text is stored as the country name, and KodKraju and
                    // RodzajPodmiotu keep their current values.
                    kontrahent.Adres.Kraj = (KRAJ!=null ? KRAJ:"");
                }

                // A resolved country sets both the sales and the purchase partner kind: Polish is
                // Krajowy, another EU country is Wspolnotowy, and anything else is Zagraniczny.
                if (kraj != null)
                {
                    if (kraj.CzyPolska)
                    {
                        kontrahent.RodzajPodmiotu = RodzajPodmiotu.Krajowy;
                        kontrahent.RodzajPodmiotuZakup = RodzajPodmiotu.Krajowy;
                    }
                    else if (kraj.UE)
                    {
                        kontrahent.RodzajPodmiotu = RodzajPodmiotu.Wspolnotowy;
                        kontrahent.RodzajPodmiotuZakup = RodzajPodmiotu.Wspolnotowy;
                    }
                    else
                    {
                        kontrahent.RodzajPodmiotu = RodzajPodmiotu.Zagraniczny;
                        kontrahent.RodzajPodmiotuZakup = RodzajPodmiotu.Zagraniczny;
                    }

                }
                t.Commit();
            }
        }

        public static void CopyTo(Adres adres, string adresik)
        {
            // Only non-empty parts from the AdresE split overwrite the address, so a part missing
            // from the text keeps its current value.
            AdresE adr = new AdresE(adresik);
            if (!adr.kodPocztowy.IsNullOrEmpty()) adres.KodPocztowyS = adr.kodPocztowy;
            if (!adr.miastoPoczta.IsNullOrEmpty()) adres.Poczta = adr.miastoPoczta;
            if (!adr.miasto.IsNullOrEmpty()) adres.Miejscowosc = adr.miasto;
            if (!adr.ulica.IsNullOrEmpty()) adres.Ulica = adr.ulica;
            if (!adr.nrDomu.IsNullOrEmpty()) adres.NrDomu = adr.nrDomu;
            if (!adr.nrLokalu.IsNullOrEmpty()) adres.NrLokalu = adr.nrLokalu;
        }
        #endregion

        #region PoprawPodwojnyKrajNIP
        private string PoprawPodwojnyKrajNIP(string nip)
        {
            // Checks five pairs in a fixed order and rewrites only the first pair found, replacing
            // every occurrence of it. For example, "PLDE123456789" becomes "DE123456789"; any
            // other value is returned unchanged.
            string wykryteNIP = nip;
            if (wykryteNIP.Contains("PLDE"))
            {
                wykryteNIP = wykryteNIP.Replace("PLDE", "DE");
            }
            else if (wykryteNIP.Contains("PLBE"))
            {
                wykryteNIP = wykryteNIP.Replace("PLBE", "BE");
            }
            else if (wykryteNIP.Contains("PLNL"))
            {
                wykryteNIP = wykryteNIP.Replace("PLNL", "NL");
            }
            else if (wykryteNIP.Contains("PLFR"))
            {
                wykryteNIP = wykryteNIP.Replace("PLFR", "FR");
            }
            else if (wykryteNIP.Contains("PLBG"))
            {
                wykryteNIP = wykryteNIP.Replace("PLBG", "BG");
            }
            return wykryteNIP;
        }
        #endregion

        #region FormatujNIP

        public static string FormatujNIP(string NIP, string NIPKRAJ, bool KodKraju, bool kreski = false)
        {
            // Spaces and dots are always stripped, and dashes are stripped unless kreski is true;
            // NIPKRAJ is upper-cased before comparing.
            string nipSformatowany = NIP.Replace(" ", "").Replace(".", "");
            if (!kreski)
            {
                nipSformatowany = nipSformatowany.Replace("-", "");
            }

            if (!string.IsNullOrEmpty(NIPKRAJ))
            {
                NIPKRAJ = NIPKRAJ.ToUpper();

                // Contains checks the whole string, not only its start. With KodKraju the code is
                // prepended only if it is absent; without it, every occurrence is removed. For
                // example, ("PL 123.456-78", "pl", true) gives "PL12345678".
                if (KodKraju)
                {
                    if (!nipSformatowany.Contains(NIPKRAJ))
                    {
                        nipSformatowany = NIPKRAJ + nipSformatowany;
                    }
                }
                else
                {
                    if (nipSformatowany.Contains(NIPKRAJ))
                    {
                        nipSformatowany = nipSformatowany.Replace(NIPKRAJ, "");
                    }
                }
            }
            return (nipSformatowany);
        }
        #endregion
        #endregion
    }
}
