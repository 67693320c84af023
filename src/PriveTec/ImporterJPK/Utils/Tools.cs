/*
 * Provides static helpers for a JPK import. They read values from XML nodes into model objects by
 * reflection, parse dates, build register line items, normalise tax identification numbers (NIP)
 * and find a matching contractor in the CRM module. GetKontrahent is the entry point for
 * contractor matching: it hands off to GetKontrahentbyNIP, which tries a fixed sequence of NIP
 * variants, and falls back to a name lookup. PobierzProperties uses CheckChildName and the shared
 * PreName list to accept namespace-prefixed element names. The class also declares enums whose
 * Caption attributes give display texts for date choices.
 */
using Soneta.Business;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using Soneta.CRM;
using Soneta.Types;
using PriveTec.ImporterJPK._dodatek.model._Enova.xml;
using PriveTec.ImporterJPK._dodatek.model._JednolityEPK;
using Soneta.Core;

namespace PriveTec.ImporterJPK.Utils
{
    public static class Tools
    {
        /// <summary>
        /// wersja dodatku
        /// </summary>
        public const string Version = "1.5";

        /// <summary>
        /// Builds a register line item from the given amounts, with BRUTTO derived as NETTO plus
        /// VAT. For example, NETTO 100 and VAT 23 give BRUTTO 123.
        /// </summary>
        public static PozycjeXml GetPozycjaRejestru(List<FakturaJPKWiersz> listaPozycjiFA, decimal NETTO, decimal VAT, StatusStawkiVat stawkaStat, decimal stawka)
        {

            PozycjeXml pozycja = new PozycjeXml();

            pozycja.NETTO = NETTO;
            pozycja.VAT = VAT;
            pozycja.BRUTTO = pozycja.NETTO + pozycja.VAT;
            pozycja.STATUS_STAWKI = stawkaStat;
            pozycja.STAWKA_VAT = stawka;

            return pozycja;
        }

        /// <summary>
        /// Namespace prefixes that CheckChildName accepts in front of an element name when matching
        /// XML nodes to properties.
        /// </summary>
        private static List<string> PreName = new List<string>
        {
            "tnsb",
            "tnsa",
            "tns",
            "etd"
        };

        private static FromTo _ft;

        /// <summary>
        /// Returns true only when childName is exactly one of the PreName prefixes, a colon and
        /// name. For example, "tns:NETTO" matches "NETTO". A bare "NETTO" or "xyz:NETTO" does not
        /// match here, and the comparison is case-sensitive.
        /// </summary>
        public static bool CheckChildName(string childName, string name)
        {
            foreach (var item in PreName)
            {
                if (childName == item + ":" + name)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A null or empty value gives Date.Empty instead of an error. Any parse failure is
        /// rethrown through ParseFailed as an ApplicationException that names the value and the
        /// expected type and carries the original exception as its inner exception.
        /// </summary>
        public static Date ParseToDate(string value)
        {
            try
            {
                return string.IsNullOrEmpty(value) ? Date.Empty : Date.Parse(value, CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                throw ParseFailed(value, typeof(Date), ex);
            }
        }

        private static Exception ParseFailed(string value, Type dataType, Exception ex)
        {
            return new ApplicationException(string.Format("Wartość ({0}) jest niepoprawna dla spodziewanego typu danych {1}.", value, dataType.FullName), ex);
        }

        /// <summary>
        /// Returns the module's incidental contractor when incydentalny is set. Otherwise it tries
        /// the NIP lookup first and then the name index, so a contractor is matched by name only
        /// when no NIP variant matched.
        /// </summary>
        public static Kontrahent GetKontrahent(Session session, bool incydentalny, KontrahentXML KS)
        {
            var cm = CRMModule.GetInstance(session);
            Kontrahent kt = null;
            if (incydentalny) return cm.Kontrahenci.Incydentalny;
            if (kt == null)
            {
                kt = GetKontrahentbyNIP(session, cm, KS);
            }
            if (kt == null)
            {
                kt = cm.Kontrahenci.WgNazwy[KS.NAZWA].GetNext();
            }

            return kt;
        }

        /// <summary>
        /// Produces an upper-case prefix followed by the number without dashes, dots or spaces. For
        /// example, NIP "PL 123-456-78-90" with prefix "PL" gives "PL1234567890", or "1234567890"
        /// when standardNipDlaPL is set. KS.NIP must not be null. A null NIP_PREFIX is replaced
        /// with "" on the passed object itself.
        /// </summary>
        public static string FormatujNIP(KontrahentXML KS, bool standardNipDlaPL)
        {

            // Keeps dashes, dropping only dots and spaces. nipTrim below also drops hyphens and en
            // dashes.
            var nip = KS.NIP.Replace(".", "").Replace(" ", "");
            var nipTrim = KS.NIP.Replace("-", "").Replace(".", "").Replace(" ", "").Replace("–", "");
            var nipZPrefiksem = "";
            var nipZPrefiksemBezMyslnikow = "";
            if (KS.NIP_PREFIX == null) KS.NIP_PREFIX = "";

            if (!string.IsNullOrEmpty(KS.NIP_PREFIX))
            {
                // The cut length is the prefix length without spaces, so the prefix is removed
                // from the front of the already space-stripped number.
                var lPref = KS.NIP_PREFIX.Replace(" ", "").Length;
                if (nip.StartsWith(KS.NIP_PREFIX.ToUpper()))
                {
                    nip = nip.Substring(lPref);
                }
                if (nipTrim.ToUpper().StartsWith(KS.NIP_PREFIX.ToUpper()))
                {
                    nipTrim = nipTrim.Substring(lPref);
                }
            }

            // nipTrim holds the bare number, so the prefix goes in front of it whether or not the
            // raw NIP already started with it.
            if (!KS.NIP.ToUpper().StartsWith(KS.NIP_PREFIX.ToUpper()))
            {
                nipZPrefiksem = KS.NIP_PREFIX.ToUpper() + nip;
                nipZPrefiksemBezMyslnikow = KS.NIP_PREFIX.ToUpper() + nipTrim;
            }
            else
            {
                nipZPrefiksemBezMyslnikow = KS.NIP_PREFIX.ToUpper() + nipTrim;
            }

          
                // With standardNipDlaPL set, Polish numbers are returned without their "PL"
                // prefix, while other prefixes are kept.
                if (standardNipDlaPL)
                {
                    if (KS.NIP_PREFIX == "PL")
                    {
                        nipZPrefiksemBezMyslnikow = nipZPrefiksemBezMyslnikow.Replace("PL", "");
                    }
                }
        

            // When cleaning leaves nothing, the raw NIP is returned unchanged, so callers never
            // receive an empty string for a non-empty input.
            if (string.IsNullOrEmpty(nipZPrefiksemBezMyslnikow)) nipZPrefiksemBezMyslnikow = KS.NIP;

            return nipZPrefiksemBezMyslnikow;
        }

        /// <summary>
        /// Returns null without any lookup for an empty NIP or the placeholders "brak" and "-".
        /// Otherwise it tries the raw NIP, the form with dashes kept, the fully stripped form, and
        /// then the prefixed forms. Each form is looked up in the NIP index and then in the EU VAT
        /// index, and the first contractor found wins.
        /// </summary>
        private static Kontrahent GetKontrahentbyNIP(Session session, CRMModule cm, KontrahentXML KS)
        {
            Kontrahent kt = null;

            if (string.IsNullOrEmpty(KS.NIP) || KS.NIP.ToLower() == "brak" || KS.NIP.ToLower() == "-") return kt;


            var nip = KS.NIP.Replace(".", "").Replace(" ", "");
            var nipTrim = KS.NIP.Replace("-", "").Replace(".", "").Replace(" ", "").Replace("–", "");
            var nipZPrefiksem = "";
            var nipZPrefiksemBezMyslnikow = "";
            if (KS.NIP_PREFIX == null) KS.NIP_PREFIX = "";

            if (!string.IsNullOrEmpty(KS.NIP_PREFIX))
            {
                var lPref = KS.NIP_PREFIX.Replace(" ", "").Length;
                if (nip.StartsWith(KS.NIP_PREFIX.ToUpper()))
                {
                    nip = nip.Substring(lPref);
                }
                if (nipTrim.StartsWith(KS.NIP_PREFIX.ToUpper()))
                {
                    nipTrim = nipTrim.Substring(lPref);
                }
                // As in FormatujNIP, the prefix is always prepended, even when it was just
                // stripped, so the prefixed forms are rebuilt from the bare number.
                nipZPrefiksem = KS.NIP_PREFIX.ToUpper() + nip;
                nipZPrefiksemBezMyslnikow = KS.NIP_PREFIX.ToUpper() + nipTrim;
            }

            // Later lookups run only while kt is still null, so this order decides which record is
            // chosen when several forms would match.
            kt = cm.Kontrahenci.WgNIP[KS.NIP].FirstOrDefault();
            if (kt == null) kt = cm.Kontrahenci.WgEuVAT[KS.NIP].FirstOrDefault();
            if (kt == null) kt = cm.Kontrahenci.WgNIP[nip].FirstOrDefault();
            if (kt == null) kt = cm.Kontrahenci.WgEuVAT[nip].FirstOrDefault();
            if (kt == null) kt = cm.Kontrahenci.WgNIP[nipTrim].FirstOrDefault();
            if (kt == null) kt = cm.Kontrahenci.WgEuVAT[nipTrim].FirstOrDefault();
            // The prefixed forms stay empty when no prefix was given, and these guards skip
            // looking them up in that case.
            if (!string.IsNullOrEmpty(nipZPrefiksemBezMyslnikow))
            {
                if (kt == null) kt = cm.Kontrahenci.WgNIP[nipZPrefiksemBezMyslnikow].FirstOrDefault();
                if (kt == null) kt = cm.Kontrahenci.WgEuVAT[nipZPrefiksemBezMyslnikow].FirstOrDefault();
            }
            if (!string.IsNullOrEmpty(nipZPrefiksem))
            {
                if (kt == null) kt = cm.Kontrahenci.WgNIP[nipZPrefiksem].FirstOrDefault();
                if (kt == null) kt = cm.Kontrahenci.WgEuVAT[nipZPrefiksem].FirstOrDefault();
            }

            return kt;
        }

        /// <summary>
        /// Copies text from an XML node into the public properties of importObj by matching names.
        /// In attribute mode it reads the attribute named after each property. Otherwise it reads
        /// the node's inner text into the one property whose name matches the node, bare or with a
        /// PreName prefix. Properties with no matching source keep their current values.
        /// </summary>
        public static T PobierzProperties<T>(T importObj, XmlNode child, bool atrybuty = true)
        {
            CultureInfo cul = new CultureInfo("en-US");
            PropertyInfo[] properties = importObj.GetType().GetProperties();
            foreach (var item in properties)
            {
                string localAs = "";
                try
                {
                    // Properties whose names start with "e_" are never filled from XML.
                    if (item.Name.StartsWith("e_"))
                    {
                        continue;
                    }
                    if (atrybuty)
                    {
                        if (child.Attributes[item.Name] != null)
                        {
                            localAs = child.Attributes[item.Name].Value;
                        }
                        else
                        {
                            continue;
                        }
                    }
                    else
                    {
                        if (child.Name == item.Name || Tools.CheckChildName(child.Name, item.Name))
                        {
                            localAs = child.InnerText;
                        }
                        else
                        {
                            continue;
                        }
                    }
                }
                catch (Exception)
                {

                    continue;
                }
                // An empty value sets the type's default: 0, false, 0m or DateTime.MinValue, or an
                // empty string for other types.
                if (item.PropertyType == typeof(int))
                {
                    if (!string.IsNullOrEmpty(localAs))
                    {

                        int localvt = int.Parse(localAs);
                        item.SetValue(importObj, localvt, null);
                    }
                    else
                    {
                        item.SetValue(importObj, 0, null);
                    }
                }
                else if (item.PropertyType == typeof(bool))
                {
                    if (!string.IsNullOrEmpty(localAs))
                    {

                        bool localvt = bool.Parse(localAs);
                        item.SetValue(importObj, localvt, null);
                    }
                    else
                    {
                        item.SetValue(importObj, false, null);
                    }
                }
                else if (item.PropertyType == typeof(decimal))
                {
                    if (!string.IsNullOrEmpty(localAs))
                    {
                        // A decimal comma becomes a dot before parsing with en-US rules, so
                        // "12,50" and "12.50" both give 12.50.
                        localAs = localAs.Replace(",", ".");
                        decimal localvt = decimal.Parse(localAs, cul);
                        item.SetValue(importObj, localvt, null);
                    }
                    else
                    {
                        item.SetValue(importObj, 0m, null);
                    }
                }
                else if (item.PropertyType == typeof(DateTime))
                {
                    if (!string.IsNullOrEmpty(localAs))
                    {
                        DateTime localvt;
                        // Accepts a full timestamp in "yyyy-MM-dd HH:mm:ss" form first. Otherwise
                        // the value must be a plain "yyyy-MM-dd" date, which gives midnight, and
                        // any other format throws.
                        bool isDate = DateTime.TryParseExact(localAs, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out localvt);
                        if (!isDate)
                        {
                            localvt = DateTime.ParseExact(localAs, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                        }
                        item.SetValue(importObj, localvt, null);
                    }
                    else
                    {
                        item.SetValue(importObj, DateTime.MinValue, null);
                    }
                }
                else
                {
                    // Any other property type receives the raw string.
                    item.SetValue(importObj, localAs, null);
                }
            }
            return importObj;
        }

        public enum DataOperacjiEnum
        {
            [Caption("Data Operacji")]
            DataOperacji,
            [Caption("Data Dokumentu")]
            DataDokumentu
        }

        /// <summary>
        /// The values are set explicitly, so reordering the members keeps each member's number. The
        /// M1 members carry captions for the operation or document date minus one day.
        /// </summary>
        public enum DataKurusEnum
        {
            [Caption("Data Operacji")]
            DataOperacji = 0,
            [Caption("Data Dokumentu")]
            DataDokumentu = 1,
            [Caption("Data Operacji -1 dzień")]
            DataOperacjiM1 = 10,
            [Caption("Data Dokumentu -1 dzień")]
            DataDokumentuM1 = 11
        }

        public enum MetodaPlatnoscPridarex
        {
            PłatnośćDomyślna,
            NaPodstawieKartyKontrahenta
        }
    }
}
