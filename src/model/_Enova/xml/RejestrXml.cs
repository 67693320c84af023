/*
 * Turns one imported register entry (header fields, contractor data and a list of amount lines)
 * into an enova VAT register document in the given session. Save is the only entry point and runs
 * in a fixed order. It checks for empty or duplicate input, creates a sale or purchase record and
 * picks its definition and description from the import parameters. It then fills dates and
 * contractor data, builds the amounts and any payment, and updates the import statistics. Dates
 * come from the GetDataWgConfig overloads, which choose between the sale and issue date strings,
 * and foreign amounts are converted through PobierzKursWaluty.
 */
using PriveTec.ImporterJPK.Utils;
using Soneta.Business;
using Soneta.Core;
using Soneta.CRM;
using Soneta.EwidencjaVat;
using Soneta.Handel;
using Soneta.Kasa;
using Soneta.Types;
using Soneta.Waluty;
using System;
using System.Collections.Generic;
using System.Linq;
using static PriveTec.ImporterJPK._dodatek._impPage.PridarexImportJPK;
using static PriveTec.ImporterJPK.Utils.Tools;

namespace PriveTec.ImporterJPK._dodatek.model._Enova.xml
{
    /// <summary>
    /// One document as read from the import source; the string date fields are parsed only when
    /// Save runs, and Save uses the amount lines in POZYCJE rather than the header totals.
    /// </summary>
    public class RejestrXml
    {
        /// <summary>
        /// Anything other than TypDokumentu.Zakup is saved as a sale record, and the definition
        /// choice in Save only covers Sprzedaz and Zakup.
        /// </summary>
        public TypDokumentu Typ { get; set; }
        public KontrahentXML KontrahentXml { get; set; }
        /// <summary>
        /// Key into the CRM contractor table, used only when the fixed contractor option in the
        /// parameters is off.
        /// </summary>
        public Guid KontrahentGuid { get; set; }
        /// <summary>
        /// When empty, the operation-date choices fall back to DATA_WYSTAWIENIA.
        /// </summary>
        public string DATA_SPRZEDAZY { get; set; }
        public string DATA_WYSTAWIENIA { get; set; }
        public string FORMA_PLATNOSCI { get; set; }
        public string KOD_POCZTOWY { get; set; }
        public bool KOREKTA { get; set; }
        /// <summary>
        /// Corrections are linked to the first document found with this number, without checking
        /// its date or contractor.
        /// </summary>
        public string KOREKTA_NUMER { get; set; }
        public string NUMER { get; set; }
        public string OPIS { get; set; }
        /// <summary>
        /// Currency of every amount in POZYCJE and of the document total; "PLN" is stored as given,
        /// and any other symbol is converted with an NBP rate in the converting branches.
        /// </summary>
        public string DOMYSLNAWALUTA { get; set; } = "PLN";
        /// <summary>
        /// Looked up as a country name, then as a two-letter code, then as a three-letter code,
        /// with Poland used when nothing matches.
        /// </summary>
        public string DOMYSLNYKODKRAJU { get; set; } = "PL";
        public List<PozycjeXml> POZYCJE { get; set; }
        public List<ProceduraXml> PROCEDURY { get; set; }
        public List<GrupaTowarowaXml> GRUPY_TOWAROWE { get; set; }
        public string TypDokumentuVAT { get; set; }
        public string TERMIN { get; set; }
        public string RODZAJ_FA { get; set; }
        public string DATA_KORYGOWANEJ { get; set; }
        public decimal NETTO { get; set; }
        public decimal BRUTTO { get; set; }
        public decimal VAT { get; set; }

        /// <summary>
        /// Inside Save the parameters named WNT and WDT hide these two properties, so Save reads
        /// the arguments passed to it and not these values.
        /// </summary>
        public bool WNT { get; set; } = false;
        public bool WDT { get; set; } = false;

        public string FieldEXT_NAZWA_KONTRAHENTA { get; set; }
        public string FieldEXT_KOD_KONTRAHENTA { get; set; }
        public string FieldEXT_KodKrajuNadaniaTIN { get; set; }

        /// <summary>
        /// Resolves the date through the int overload and moves the M1 variants one day back, so a
        /// DataOperacjiM1 choice with a sale date gives the day before that sale date; an empty
        /// result stays empty and is not shifted.
        /// </summary>
        private Date GetDataWgConfig(DataKurusEnum dataRodzaj)
        {
            Date result = GetDataWgConfig((int)dataRodzaj);
            if (result != Date.Empty)
            {
                if (dataRodzaj == DataKurusEnum.DataOperacjiM1)
                    return result.AddDays(-1);
                else if (dataRodzaj == DataKurusEnum.DataDokumentuM1)
                    return result.AddDays(-1);
                else
                    return result;
            }
            else
                return Date.Empty;
        }

        /// <summary>
        /// DataOperacji and its M1 variant mean sale date falling back to issue date, DataDokumentu
        /// and its M1 variant mean issue date; any other code gives an empty date.
        /// </summary>
        private Date GetDataWgConfig(int dataRodzaj)
        {
            if (dataRodzaj == (int)DataKurusEnum.DataOperacji || dataRodzaj == (int)DataKurusEnum.DataOperacjiM1)
            {
                if (string.IsNullOrEmpty(this.DATA_SPRZEDAZY))
                {
                    return Tools.ParseToDate(this.DATA_WYSTAWIENIA);
                }
                else
                    return Tools.ParseToDate(this.DATA_SPRZEDAZY);
            }
            else if (dataRodzaj == (int)DataKurusEnum.DataDokumentu || dataRodzaj == (int)DataKurusEnum.DataDokumentuM1)
            {
                return Tools.ParseToDate(this.DATA_WYSTAWIENIA);
            }
            else
                return Date.Empty;
        }

        /// <summary>
        /// Same sale-date and issue-date choice as the int overload, for the enum that has no
        /// one-day-earlier variants.
        /// </summary>
        private Date GetDataWgConfig(DataOperacjiEnum dataRodzaj)
        {
            if (dataRodzaj == DataOperacjiEnum.DataOperacji)
            {
                if (string.IsNullOrEmpty(this.DATA_SPRZEDAZY))
                {
                    return Tools.ParseToDate(this.DATA_WYSTAWIENIA);
                }
                else
                    return Tools.ParseToDate(this.DATA_SPRZEDAZY);
            }
            else if (dataRodzaj == DataOperacjiEnum.DataDokumentu)
            {
                return Tools.ParseToDate(this.DATA_WYSTAWIENIA);
            }
            else
                return Date.Empty;
        }

        /// <summary>
        /// Returns the row plus two flags. The first flag is true when nothing new was created,
        /// with a null row for an empty document or the existing row for a duplicate. The second
        /// flag is true when the purchase was handled as WNT. Rows are added to session tables
        /// before their fields are set, so the caller's session or transaction owns the result.
        /// </summary>
        internal Tuple<Row, bool, bool> Save(_impPage.PridarexImportJPK filter, ImportJPKImportStat stats, Log importLog, Session session, bool WNT = false, bool PodzielVat = false, bool WDT = false, bool PusteDokumenty = false)
        {
            // With PusteDokumenty set, a document without lines is still created and can get
            // PodlegaVAT false at the end; otherwise it is logged and counted as an error, not as
            // a duplicate.
            if (POZYCJE.Count == 0 && !PusteDokumenty)
            {
                importLog.WriteLine(string.Format("Informacja - dokument {0} z dnia {1} nie posiada wartośći", NUMER, DATA_WYSTAWIENIA));

                stats.Errors++;
                return new Tuple<Row, bool, bool>(null, true, false);
            }
            DokEwidencja dokEwidencja = CoreModule.GetInstance(session).DokEwidencja;
            // Candidates for a duplicate share both the number and the parsed issue date.
            SubTable docsWithSameNumber = (SubTable)dokEwidencja.WgNumeruDokumentu[NUMER, Tools.ParseToDate(DATA_WYSTAWIENIA)];

            CRMModule CrmModule = CRMModule.GetInstance(session);
            IPodmiot podmiot = null;

            // With the fixed contractor option every document goes to the one configured
            // contractor, and the imported contractor data can only overwrite the document's own
            // contractor fields further down.
            if (filter.Params.prmsEnova.StalyKontrahentBool)
            {
                podmiot = CrmModule.Kontrahenci[filter.Params.prmsEnova.StalyKontrahentGuid];
            }
            else
            {
                podmiot = CrmModule.Kontrahenci[KontrahentGuid];
            }


            HandlowyEwidencja dokument = null;




            if (!docsWithSameNumber.IsEmpty)
            {
                foreach (DokEwidencji doc in docsWithSameNumber)
                {
                    // A duplicate needs the same type and the same contractor as well; a document
                    // with the same number and date but another contractor is imported as new.
                    if (doc.Typ == Typ && doc.Podmiot == podmiot)
                    {
                        importLog.WriteLine(string.Format("Informacja - dokument {0} z dnia {1} już istnieje w systemie - zostanie pominięty", NUMER, DATA_WYSTAWIENIA));
                        stats.Duplicates++;
                        return new Tuple<Row, bool, bool>(doc, true, false);
                    }
                }
            }


            dokument = (Typ != TypDokumentu.Zakup
                 ? new SprzedazEwidencja() as HandlowyEwidencja
                 : new ZakupEwidencja() as HandlowyEwidencja);

            // The new record joins the register table before its definition and fields are
            // assigned.
            dokEwidencja.AddRow(dokument);


            DefinicjaDokumentu defDok = null;
            string opis = "";

            // Treats a missing EU VAT number, "brak" or "-" in any letter case as having no NIP;
            // the result matters only when the parameters ask to split such contractors.
            bool NieMaNipu = (string.IsNullOrEmpty(podmiot.EuVAT) ||
                            podmiot.EuVAT.ToLower() == "brak" ||
                            podmiot.EuVAT.ToLower() == "-");

            bool WNTbool = false;
            bool WDTbool = false;
            // For each type the no-NIP definition wins first, then the WDT or WNT definition, then
            // the plain one. Corrections have only the no-NIP and the plain variant, so a WDT or
            // WNT correction gets the ordinary correction definition.
            if (Typ == TypDokumentu.Sprzedaz)
            {
                if (WDT)
                {
                    WDTbool = true;
                }
                if (KOREKTA)
                {
                    if (filter.Params.CzyRozdzielacKontrahentowBezNipu & NieMaNipu)
                    {
                        defDok = filter.Params.DefinicjaSprzedazKBezNipu;
                        opis = filter.Params.OpisSprzedazKBezNipu;
                    }
                    else
                    {
                        defDok = filter.Params.DefinicjaSprzedazK;
                        opis = filter.Params.OpisSprzedazK;
                    }
                    
                }
                else
                {
                    if (filter.Params.CzyRozdzielacKontrahentowBezNipu & NieMaNipu)
                    {
                        defDok = filter.Params.DefinicjaSprzedazBezNipu;
                        opis = filter.Params.OpisSprzedazBezNipu;
                    }
                    else if (WDTbool)
                    {
                        defDok = filter.Params.DefinicjaSprzedazSPTUE;
                        opis = filter.Params.OpisSprzedazSPTUE;
                    }
                    else
                    {
                        defDok = filter.Params.DefinicjaSprzedaz;
                        opis = filter.Params.OpisSprzedaz;
                    }
                }
            }
            else if (Typ == TypDokumentu.Zakup)
            {

                // WNTbool later selects the branch that skips VAT rows and is returned as the
                // third tuple item; it is never set for sales.
                if (WNT)
                {
                    WNTbool = true;
                }
                if (KOREKTA)
                {
                    if (filter.Params.CzyRozdzielacKontrahentowBezNipu & NieMaNipu)
                    {
                        defDok = filter.Params.DefinicjaZakupKBezNipu;
                        opis = filter.Params.OpisZakupKBezNipu;
                    }
                    else
                    {
                        defDok = filter.Params.DefinicjaZakupK;
                        opis = filter.Params.OpisZakupK;
                    }
                }
                else
                {
                    if (filter.Params.CzyRozdzielacKontrahentowBezNipu & NieMaNipu)
                    {
                        defDok = filter.Params.DefinicjaZakupBezNipu;
                        opis = filter.Params.OpisZakupBezNipu;
                    }else if (WNTbool)
                    {
                        defDok = filter.Params.DefinicjaZakupZUE;
                        opis = filter.Params.OpisZakupZUE;
                    }
                    else
                    {
                        defDok = filter.Params.DefinicjaZakup;
                        opis = filter.Params.OpisZakup;
                    }
                }
            }


            // A type other than sale or purchase leaves defDok null, so the record keeps whatever
            // definition it had on creation and gets an empty description.
            if (defDok != null) dokument.Definicja = defDok;
            dokument.NumerDokumentu = NUMER;
            // Each date follows its own setting in the import parameters, so the document,
            // register, operation and receipt dates can come from different source fields.
            dokument.DataDokumentu = GetDataWgConfig(filter.Params.prmsEnova.DOEcbDataDokumentu);
            dokument.DataEwidencji = GetDataWgConfig(filter.Params.prmsEnova.DOEcbDataEwidencji);
            dokument.DataOperacji = GetDataWgConfig(filter.Params.prmsEnova.DOEcbDataOperacji);
            dokument.DataWplywu = GetDataWgConfig(filter.Params.prmsEnova.DOEcbDataWplywu);

            // This date is used for every exchange rate lookup below, both for lines and for the
            // payment.
            Date dataKursu = GetDataWgConfig(filter.Params.prmsEnova.DOEcbDataKurs);
            dokument.Podmiot = podmiot;

            // Name, address and NIP on the document are overwritten from the imported contractor
            // only when all three hold: fixed contractor, overwrite option, and contractor data
            // present.
            if (filter.Params.prmsEnova.StalyKontrahentBool)
            {
                if (KontrahentXml != null)
                {
                    if (filter.Params.prmsEnova.StalyKontrahentNadpiszDaneBool)
                    {
                        dokument.DaneKontrahenta.Nazwa = this.KontrahentXml.NAZWA;
                        KontrahentXML.CopyTo(dokument.DaneKontrahenta.Adres, this.KontrahentXml.ADRES);
                        dokument.DaneKontrahenta.NIP = this.KontrahentXml.GetNIP(filter.Params.prmsEnova);
                    }
                }
            }

            if (this.OPIS == null) this.OPIS = "";
            // The description shown on the record is the one chosen from the parameters for this
            // kind of document, not OPIS.
            dokument.Opis = opis;

            if (KOREKTA)
            {
                // Resolves to null when no document has that number, leaving the correction
                // unlinked.
                dokument.KorektaDo = dokEwidencja.WgNumeruDokumentu[KOREKTA_NUMER].FirstOrDefault();
            }
            // The record is left in edit state.
            dokument.Stan = StanEwidencji.Edycja;

            // Running total of the document in DOMYSLNAWALUTA, built from the lines and later used
            // for Wartosc or the payment amount.
            Currency walutaCalyDokument = new Currency(0m, DOMYSLNAWALUTA);

            var domyslnyKraj = CoreModule.GetInstance(session).KrajeTbl.Poland;
            // The country code is tried as a name, then as a two-letter code, then as a
            // three-letter code; a code found in none of them gives the default country.
            var kraj = CoreModule.GetInstance(session).KrajeTbl.WgNazwa[DOMYSLNYKODKRAJU];
            if (kraj == null) kraj = CoreModule.GetInstance(session).KrajeTbl.WgKodu2[DOMYSLNYKODKRAJU];
            if (kraj == null) kraj = CoreModule.GetInstance(session).KrajeTbl.WgKodu3[DOMYSLNYKODKRAJU];
            if (kraj == null) kraj = domyslnyKraj;

            // A WNT purchase is marked as not subject to VAT and gets no VAT element rows; only
            // the total from its lines is stored in Wartosc.
            if (WNTbool)
            {
                dokument.PodlegaVAT = false;
                foreach (var pozycje in POZYCJE)
                {
                    Currency nettoCurr,
                             bruttoCurr,
                             vatCurr;

                    decimal netto = pozycje.NETTO,
                            vat = pozycje.VAT,
                            brutto = pozycje.BRUTTO;

                    // A line whose net and gross are both zero is skipped even when its VAT is not
                    // zero, so it adds nothing to the total.
                    if (brutto == 0 && netto == 0)
                        continue;

                    

                    nettoCurr = Currency.Zero;
                    bruttoCurr = Currency.Zero;
                    vatCurr = Currency.Zero;

                    // For WNT purchases amounts are converted to PLN only for Poland or a non-EU
                    // country; an EU country keeps the amounts in DOMYSLNAWALUTA.
                    if (domyslnyKraj == kraj || !kraj.UE)
                    {
                        if (DOMYSLNAWALUTA == "PLN")
                        {
                            if (netto != 0 && brutto != 0)
                            {
                                nettoCurr = new Currency(netto, DOMYSLNAWALUTA);
                                bruttoCurr = new Currency(brutto, DOMYSLNAWALUTA);
                            }
                            else if (netto != 0)
                            {
                                nettoCurr = new Currency(netto, DOMYSLNAWALUTA);
                            }
                            else if (brutto != 0)
                            {
                                bruttoCurr = new Currency(brutto, DOMYSLNAWALUTA);
                            }
                            if (vat != 0)
                            {
                                vatCurr = new Currency(vat, DOMYSLNAWALUTA);
                            }
                        }
                        else if (DOMYSLNAWALUTA == "EUR")
                        {
                            KursWaluty waluta = PobierzKursWaluty(session, "EUR", dataKursu);

                            if (netto != 0 && brutto != 0)
                            {
                                nettoCurr = new Currency(Math.Round((double)netto * waluta.Kurs, 2), "PLN");
                                bruttoCurr = new Currency(Math.Round((double)brutto * waluta.Kurs, 2), "PLN");
                            }
                            else if (netto != 0)
                            {
                                nettoCurr = new Currency(Math.Round((double)netto * waluta.Kurs, 2), "PLN");
                            }
                            else if (brutto != 0)
                            {
                                bruttoCurr = new Currency(Math.Round((double)brutto * waluta.Kurs, 2), "PLN");
                            }
                            if (vat != 0)
                            {
                                vatCurr = new Currency(Math.Round((double)vat * waluta.Kurs, 2), "PLN");
                            }
                        }
                        else
                        {
                            KursWaluty waluta = PobierzKursWaluty(session, DOMYSLNAWALUTA, dataKursu);

                            if (netto != 0 && brutto != 0)
                            {
                                nettoCurr = new Currency(Math.Round((double)netto * waluta.Kurs, 2), "PLN");
                                bruttoCurr = new Currency(Math.Round((double)brutto * waluta.Kurs, 2), "PLN");
                            }
                            else if (netto != 0)
                            {
                                nettoCurr = new Currency(Math.Round((double)netto * waluta.Kurs, 2), "PLN");
                            }
                            else if (brutto != 0)
                            {
                                bruttoCurr = new Currency(Math.Round((double)brutto * waluta.Kurs, 2), "PLN");
                            }
                            if (vat != 0)
                            {
                                vatCurr = new Currency(Math.Round((double)vat * waluta.Kurs, 2), "PLN");
                            }
                        }
                    }
                    else
                    {
                        if (netto != 0 && brutto != 0)
                        {
                            nettoCurr = new Currency(netto, DOMYSLNAWALUTA);
                            bruttoCurr = new Currency(brutto, DOMYSLNAWALUTA);
                         }
                            
                        else if (netto != 0)
                        {
                            nettoCurr = new Currency(netto, DOMYSLNAWALUTA);
                        }
                        else if (brutto != 0)
                        {
                            bruttoCurr = new Currency(brutto, DOMYSLNAWALUTA);
                        }
                        if (vat != 0)
                        {
                            vatCurr = new Currency(vat, DOMYSLNAWALUTA);
                        }
                    }
                    // With PodzielVat the document value counts each net amount twice, e.g. a net
                    // line of 100.00 adds 200.00 to the total. Gross is not used for WNT totals,
                    // and the total takes the net in DOMYSLNAWALUTA, also where the line was
                    // converted to PLN.
                    if (PodzielVat ) 
                        walutaCalyDokument = walutaCalyDokument + new Currency(netto * 2, DOMYSLNAWALUTA);
                    else
                        walutaCalyDokument = walutaCalyDokument + new Currency(netto, DOMYSLNAWALUTA);
                }

                // Wartosc is set only on the WNT path; the other path records its amounts through
                // the VAT element rows.
                dokument.Wartosc = walutaCalyDokument;
            }
            else
            {
                foreach (var pozycje in POZYCJE)
                {
                    // One VAT element per non-skipped line; the element class follows the exact
                    // runtime type of the record created above.
                    NagEwidencjiVAT naglowekVat = (dokument as VATEwidencja).NagEwidencjiVAT;
                    EleEwidencjiVATT tableVatEwidencjiElemnet = EwidencjaVatModule.GetInstance(session).EleEwidencjiVATT;
                    ElemEwidencjiVAT vatEwidencjiElemnet = null;
                    DefStawekVat definicjeStawekVat = CoreModule.GetInstance(session).DefStawekVat;

                    if (dokument.GetType() == typeof(ZakupEwidencja))
                    {
                        vatEwidencjiElemnet = new ElemEwidencjiVATZakup(dokument as VATEwidencja);
                    }
                    else if (dokument.GetType() == typeof(SprzedazEwidencja))
                    {
                        vatEwidencjiElemnet = new ElemEwidencjiVATSprzedaz(dokument as VATEwidencja);
                    }

                    decimal netto = pozycje.NETTO,
                            vat = pozycje.VAT,
                            brutto = pozycje.BRUTTO;

                    if (brutto == 0 && netto == 0)
                        continue;

                    // The element is added to the table only after the zero check, so a skipped
                    // line leaves no row behind.
                    tableVatEwidencjiElemnet.AddRow(vatEwidencjiElemnet);

                    DefinicjaStawkiVat defStawkiVat = null;
                    DefinicjaStawkiVat newDefStawkiVat = null;


                    // Since kraj.UE is already required, the first part fails only for a
                    // non-Polish EU country with a Podstawowa rate and StawkaVatPLN off; the
                    // second part then rescues it when the imported NIP is not empty. So the
                    // branch with a country-specific rate runs only for such a line with an empty
                    // NIP, and every other line gets a rate definition for Poland.
                    if (!(domyslnyKraj != kraj && kraj.UE && ( !kraj.UE || pozycje.STATUS_STAWKI == StatusStawkiVat.Podstawowa) && !filter.Params.prmsEnova.StawkaVatPLN) || (kraj.UE && pozycje.STATUS_STAWKI == StatusStawkiVat.Podstawowa && !string.IsNullOrEmpty(KontrahentXml.NIP)))
                    { 
                        //if in polish define the vat rate
                        defStawkiVat = definicjeStawekVat[pozycje.STATUS_STAWKI, new Percent(pozycje.STAWKA_VAT / 100), false];
                        // When no matching definition exists, a new one is added with the line's
                        // rate, status and the default country, and it is attached to the element
                        // below.
                        if (defStawkiVat == null)
                        {
                            newDefStawkiVat = new DefinicjaStawkiVat();
                            newDefStawkiVat.Stawka.Procent = new Percent(pozycje.STAWKA_VAT / 100);
                            newDefStawkiVat.Stawka.Status = pozycje.STATUS_STAWKI;
                            newDefStawkiVat.Stawka.Kraj = domyslnyKraj;
                            CoreModule.GetInstance(session).DefStawekVat.AddRow(newDefStawkiVat);
                        }
                    }
                    else if (kraj.UE) //if foreign then define with country
                    {
                            // Same lookup as above, but the rate is also keyed by the contractor's
                            // country, and a new definition is created for that country.
                            defStawkiVat = definicjeStawekVat[pozycje.STATUS_STAWKI, new Percent(pozycje.STAWKA_VAT / 100),kraj, false];
                            if (defStawkiVat == null)
                            {
                                newDefStawkiVat = new DefinicjaStawkiVat();
                                newDefStawkiVat.Stawka.Procent = new Percent(pozycje.STAWKA_VAT / 100);
                                newDefStawkiVat.Stawka.Status = pozycje.STATUS_STAWKI;
                                newDefStawkiVat.Stawka.Kraj = kraj;
                                CoreModule.GetInstance(session).DefStawekVat.AddRow(newDefStawkiVat);
                            }
                    }

                    // Either the found definition or the one just created; both are null only if
                    // neither lookup branch ran.
                    if (defStawkiVat != null)
                    {
                        (vatEwidencjiElemnet as EwidencjaVatModule.ElemEwidencjiVATAkcyzyRow).DefinicjaStawki = defStawkiVat;
                    }
                    else
                    {
                        (vatEwidencjiElemnet as EwidencjaVatModule.ElemEwidencjiVATAkcyzyRow).DefinicjaStawki = newDefStawkiVat;
                    }

                    Currency nettoCurr,
                            bruttoCurr,
                            vatCurr;
                    // The line's gross in the source currency, kept for the document total when
                    // the element itself holds PLN amounts.
                    decimal bruttoEuro = 0;
                    nettoCurr = Currency.Zero;
                    bruttoCurr = Currency.Zero;
                    vatCurr = Currency.Zero;

                    //nie manie PLN lub kraj kontrahetna nie jest unijny lub jest ale jest to stawka zerowa/proporcjonalna lub jest ale netto PLN to wtedy przeliczaj na PLN!
                    if (!(domyslnyKraj != kraj && kraj.UE && ( !kraj.UE || pozycje.STATUS_STAWKI == StatusStawkiVat.Podstawowa) && !filter.Params.prmsEnova.StawkaVatPLN) || (kraj.UE && pozycje.STATUS_STAWKI == StatusStawkiVat.Podstawowa && !string.IsNullOrEmpty(KontrahentXml.NIP)))
                    {
                        // PLN amounts are used as they are, with no rate lookup.
                        if (DOMYSLNAWALUTA == "PLN")
                        {
                            if (netto != 0 && brutto != 0)
                            {
                                nettoCurr = new Currency(netto, DOMYSLNAWALUTA);
                                bruttoCurr = new Currency(brutto, DOMYSLNAWALUTA);
                            }
                            else if (netto != 0)
                            {
                                nettoCurr = new Currency(netto, DOMYSLNAWALUTA);
                            }
                            else if (brutto != 0)
                            {
                                bruttoCurr = new Currency(brutto, DOMYSLNAWALUTA);
                            }
                            if (vat != 0)
                            {
                                vatCurr = new Currency(vat, DOMYSLNAWALUTA);
                            }

                        }
                        else if (DOMYSLNAWALUTA == "EUR")
                        {
                            // The rate comes from the NBP table for the date chosen by the
                            // exchange-rate setting.
                            KursWaluty waluta = PobierzKursWaluty(session, "EUR", dataKursu);

                            if (netto != 0 && brutto != 0)
                            {
                                // Each amount is multiplied by the rate as a double and rounded to
                                // two places, e.g. a net of 100.00 EUR at 4.3 gives 430.00 PLN.
                                nettoCurr = new Currency(Math.Round((double)netto * waluta.Kurs, 2), "PLN");
                                bruttoCurr = new Currency(Math.Round((double)brutto * waluta.Kurs, 2), "PLN");

                                bruttoEuro = brutto;
                            }
                            else if (netto != 0)
                            {
                                nettoCurr = new Currency(Math.Round((double)netto * waluta.Kurs, 2), "PLN");
                            }
                            else if (brutto != 0)
                            {
                                bruttoCurr = new Currency(Math.Round((double)brutto * waluta.Kurs, 2), "PLN");

                                bruttoEuro = brutto;
                            }
                            if (vat != 0)
                            {
                                vatCurr = new Currency(Math.Round((double)vat * waluta.Kurs, 2), "PLN");
                            }
                            // When no gross was given, the foreign gross is the line's own net
                            // plus VAT, e.g. 100.00 and 23.00 give 123.00.
                            if (bruttoEuro == 0)
                            {
                                bruttoEuro = netto + vat;
                            }

                        }
                        else
                        {
                            // Any other currency goes the same way as EUR, and the lookup throws
                            // when the symbol is not set up in enova.
                            KursWaluty waluta = PobierzKursWaluty(session, DOMYSLNAWALUTA, dataKursu);

                            if (netto != 0 && brutto != 0)
                            {
                                nettoCurr = new Currency(Math.Round((double)netto * waluta.Kurs, 2), "PLN");
                                bruttoCurr = new Currency(Math.Round((double)brutto * waluta.Kurs, 2), "PLN");

                                bruttoEuro = brutto;
                            }
                            else if (netto != 0)
                            {
                                nettoCurr = new Currency(Math.Round((double)netto * waluta.Kurs, 2), "PLN");
                            }
                            else if (brutto != 0)
                            {
                                bruttoCurr = new Currency(Math.Round((double)brutto * waluta.Kurs, 2), "PLN");

                                bruttoEuro = brutto;
                            }
                            if (vat != 0)
                            {
                                vatCurr = new Currency(Math.Round((double)vat * waluta.Kurs, 2), "PLN");
                            }

                            if (bruttoEuro == 0)
                            {
                                bruttoEuro = netto + vat;
                            }
                        }
                    }
                    else
                    {
                        // For this kind of foreign EU line the amounts stay in DOMYSLNAWALUTA and
                        // no rate is looked up.
                        if (netto != 0 && brutto != 0)
                        {
                            nettoCurr = new Currency(netto, DOMYSLNAWALUTA);
                            bruttoCurr = new Currency(brutto, DOMYSLNAWALUTA);
                        }
                        else if (netto != 0)
                        {
                            nettoCurr = new Currency(netto, DOMYSLNAWALUTA);
                        }
                        else if (brutto != 0)
                        {
                            bruttoCurr = new Currency(brutto, DOMYSLNAWALUTA);
                        }
                        if (vat != 0)
                        {
                            vatCurr = new Currency(vat, DOMYSLNAWALUTA);
                        }
                    }

                    

                    // Which setter is used depends on which amounts are non-zero: gross and VAT
                    // are set explicitly with the net (zero for a correction of VAT alone), net
                    // plus VAT lets the row compute gross, otherwise a single gross or net value
                    // is set on its own.
                    if (bruttoCurr.Value != 0 && vatCurr.Value != 0)
                    {
                        vatEwidencjiElemnet.UstawWartosci(nettoCurr, vatCurr, bruttoCurr);
                    }
                    else if (nettoCurr.Value != 0 && vatCurr.Value != 0)
                    {
                        vatEwidencjiElemnet.UstawWartosci(nettoCurr, vatCurr);
                    }
                    else if (bruttoCurr.Value != 0)
                    {
                        (vatEwidencjiElemnet as EwidencjaVatModule.ElemEwidencjiVATAkcyzyRow).Brutto = bruttoCurr;
                    }
                    else if (nettoCurr.Value != 0)
                    {
                        (vatEwidencjiElemnet as EwidencjaVatModule.ElemEwidencjiVATAkcyzyRow).Netto = nettoCurr;
                    }

                    // Lines marked as services are recorded as services and every other kind as
                    // goods, unless an active definition extension overrides it just below.
                    if (pozycje.RodzajElementu == PozycjeXml.Rodzaj.Usługa)
                        (vatEwidencjiElemnet as EwidencjaVatModule.ElemEwidencjiVATAkcyzyRow).Rodzaj = RodzajZakupuVAT.Usługi;
                    else
                        (vatEwidencjiElemnet as EwidencjaVatModule.ElemEwidencjiVATAkcyzyRow).Rodzaj = RodzajZakupuVAT.Towary;

                    //DOMYSLNE USTAWIENIA Z DEFINICJI
                    if (dokument.Definicja is SprzedazEwidencja.SprzedazEwidencjaDefDok)
                    {
                        var docDef = (dokument.Definicja as SprzedazEwidencja.SprzedazEwidencjaDefDok);
                        // An active extension on a sale definition overrides the kind set above
                        // and also sets the sales kind from the same numeric enum value.
                        if (docDef.RozszerzenieAktywne)
                        {
                            (vatEwidencjiElemnet as EwidencjaVatModule.ElemEwidencjiVATAkcyzyRow).Rodzaj = docDef.DomyslnyRodzajVAT;

                            // The conversion relies on the two enums sharing numeric values; a
                            // value missing from RodzajSprzedazyVAT still casts without error.
                            int rodzajSprzedazyVat = (int)docDef.DomyslnyRodzajVAT;

                            // And then cast that value to RodzajSprzedazyVAT
                            (vatEwidencjiElemnet as EwidencjaVatModule.ElemEwidencjiVATAkcyzyRow).RodzajSprzedazy = (RodzajSprzedazyVAT)Enum.ToObject(typeof(RodzajSprzedazyVAT), rodzajSprzedazyVat);
                        }
                    }
                    else if (dokument.Definicja is ZakupEwidencja.ZakupEwidencjaDefDok)
                    {
                        var docDef = dokument.Definicja as ZakupEwidencja.ZakupEwidencjaDefDok;
                        // For purchases an active extension overrides only the kind, with no
                        // separate sales kind.
                        if (docDef.RozszerzenieAktywne)
                            (vatEwidencjiElemnet as EwidencjaVatModule.ElemEwidencjiVATAkcyzyRow).Rodzaj = docDef.DomyslnyRodzajVAT;
                    }

                    // When the element holds amounts in DOMYSLNAWALUTA its gross is added
                    // directly; when it was converted to PLN the source gross is added instead.
                    // For example, an EUR line of 100.00 net and 23.00 VAT with no gross adds
                    // 123.00 EUR.
                    if ((vatEwidencjiElemnet as EwidencjaVatModule.ElemEwidencjiVATAkcyzyRow).Brutto.Symbol == DOMYSLNAWALUTA)
                    {
                        walutaCalyDokument = walutaCalyDokument + (vatEwidencjiElemnet as EwidencjaVatModule.ElemEwidencjiVATAkcyzyRow).Brutto;
                    }
                    else {
                        walutaCalyDokument = walutaCalyDokument + new Currency(bruttoEuro, DOMYSLNAWALUTA);
                    }
                }

            }

            // An empty document allowed by PusteDokumenty, or one whose lines sum to zero, is
            // marked as not subject to VAT.
            if (walutaCalyDokument == (Currency)0m && PusteDokumenty)
            {
                dokument.PodlegaVAT = false;
            }

            // Payments are handled only when the parameters enable them.
            if (filter.Params.prmsEnova.WlaczPlatnosciBool)
            {
                SposobyZaplaty sposoby = KasaModule.GetInstance(session).SposobyZaplaty;

                // An existing payment returned by GetPrev is reused; otherwise one is created only
                // for a non-zero total.
                Platnosc platnosc = dokument.Platnosci.GetPrev() as Platnosc;

                // A positive total creates a receivable and a negative one creates a liability; a
                // zero total with no existing payment leaves the document without a payment.
                if (platnosc == null && walutaCalyDokument > (Currency)0m)
                {
                    Naleznosc naleznosc = new Naleznosc(dokument);
                    dokument.Platnosci.BaseTable.AddRow(naleznosc);
                    platnosc = naleznosc;
                }
                else if (platnosc == null && walutaCalyDokument < (Currency)0m)
                {
                    Zobowiazanie naleznosc = new Zobowiazanie(dokument);
                    dokument.Platnosci.BaseTable.AddRow(naleznosc);
                    platnosc = naleznosc;
                }

                if (platnosc != null)
                {
                    // The amount is always stored as a positive value in DOMYSLNAWALUTA, e.g. a
                    // total of -150.00 gives 150.00; the receivable or liability type carries the
                    // direction.
                    if (walutaCalyDokument > (Currency)0m)
                    {
                        platnosc.Kwota = new Currency(walutaCalyDokument.Value, DOMYSLNAWALUTA);
                    }
                    else
                    {
                        platnosc.Kwota = new Currency(walutaCalyDokument.Value * -1, DOMYSLNAWALUTA);
                    }


                    if (filter.Params.cbPlatnoscKartaKontrahenta == MetodaPlatnoscPridarex.NaPodstawieKartyKontrahenta)
                    {
                        // The payment method comes from the contractor's card, so podmiot is
                        // expected to be a Kontrahent here.
                        platnosc.SposobZaplaty = (podmiot as Kontrahent).SposobZaplaty.SposobZaplaty;

                        // A due date is taken from TERMIN only for transfer payments and only when
                        // TERMIN is not empty.
                        if (platnosc.SposobZaplaty.Typ == TypySposobowZaplaty.Przelew)
                        {
                            if (!string.IsNullOrEmpty(TERMIN))
                            {
                                platnosc.Termin = Tools.ParseToDate(TERMIN);
                            }
                        }
                    }
                    else
                    {
                        // Cash and transfer are matched by their fixed Guid values; any other Guid
                        // is looked up in the payment method table.
                        if (filter.Params.DomyslnySposobZaplaty.Guid == SposobZaplaty.Gotówka)
                        {
                            platnosc.SposobZaplaty = sposoby.Gotówka;
                        }
                        else if (filter.Params.DomyslnySposobZaplaty.Guid == SposobZaplaty.Przelew)
                        {
                            platnosc.SposobZaplaty = sposoby.Przelew;
                        }
                        else
                        {
                            platnosc.SposobZaplaty = sposoby[filter.Params.DomyslnySposobZaplaty.Guid];
                        }

                        // An exchange rate is attached only on this branch, only when the payment
                        // has no rate table yet and only for a non-PLN total, using the same date
                        // as the line conversions.
                        if (platnosc.TabelaKursowa == null && walutaCalyDokument.Symbol != "PLN")
                        {
                            var kursWaluty = PobierzKursWaluty(session, walutaCalyDokument.Symbol, dataKursu);
                            platnosc.TabelaKursowa = kursWaluty.Tabela;
                            platnosc.Kurs = kursWaluty.Kurs;
                        }


                    }
                }
            }


            // Only documents that were actually created are counted here; skipped ones are counted
            // as errors or duplicates earlier.
            stats.Documents++;

            return new Tuple<Row, bool, bool>(dokument, false, WNTbool);
            
        }

        /// <summary>
        /// Returns the NBP rate for the given currency symbol and date. EUR is read from the
        /// built-in currency entry, and USD and any other symbol are looked up by symbol.
        /// </summary>
        private static KursWaluty PobierzKursWaluty(Session session, string waluta, Date dataKursu)
        {
            if (waluta == "EUR")
            {
                var eur = HandelModule.GetInstance(session).Waluty.Waluty.EUR;
                return HandelModule.GetInstance(session).Waluty.TabeleKursowe.NBP.Kurs(eur, dataKursu, true, false);
            }
            else if (waluta == "USD")
            {
                var usd = HandelModule.GetInstance(session).Waluty.Waluty.WgSymbolu["USD"];
                return HandelModule.GetInstance(session).Waluty.TabeleKursowe.NBP.Kurs(usd, dataKursu, true, false);
            }
            else
            {
                var znalezionaWaluta = HandelModule.GetInstance(session).Waluty.Waluty.WgSymbolu[waluta];
                // An unknown symbol stops the import of this document with an exception naming the
                // currency.
                if (znalezionaWaluta == null) throw new Exception("Brak waluty " + waluta + " w ustawieniach enova.");
                return HandelModule.GetInstance(session).Waluty.TabeleKursowe.NBP.Kurs(znalezionaWaluta, dataKursu, true, false);
            }
        }

        /// <summary>
        /// Parses with the invariant culture and turns a null or empty string into Date.Empty, so
        /// an absent date never reaches Date.Parse; Save and the date helpers call
        /// Tools.ParseToDate instead.
        /// </summary>
        public static Date ParseToDate(string value)
        {
            return string.IsNullOrEmpty(value) ? Date.Empty : Date.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The document number is returned as the text form of the entry.
        /// </summary>
        public override string ToString()
        {
            return NUMER;
        }
    }
}
