/*
 * Holds the JPK header and fills it from one header child node per PrzpiszPole call. Unlike the
 * invoice classes it uses an explicit chain of name checks, so only the listed elements are read.
 * For the KodFormularza element it also captures the kodSystemowy and wersjaSchemy attributes into
 * a nested object.
 */
using System.Collections.Generic;
using System.Xml;
using PriveTec.ImporterJPK.Utils;

namespace PriveTec.ImporterJPK._dodatek.model._JednolityEPK
{
    /* Sekcja Naglowek w pliku JPK*/
    public class Naglowek
    {
        /// <summary>
        /// The nested object is created up front so PrzpiszPole can write its members directly
        /// without a null check.
        /// </summary>
        public Naglowek()
        {
            KodFormularza = new KodFormularza();

        }

        /// <summary>
        /// All header values stay raw strings. For example, DataOd, Rok and Miesiac are not parsed
        /// into dates or numbers.
        /// </summary>
        public KodFormularza KodFormularza { get; set; }
        public string WariantFormularza { get; set; }
        public string CelZlozenia { get; set; }
        public string DataWytworzeniaJPK { get; set; }
        public string DataOd { get; set; }
        public string DataDo { get; set; }
        public string DomyslnyKodWaluty { get; set; }
        public string KodUrzedu { get; set; }
        public string Rok { get; set; }
        public string Miesiac { get; set; }
        private static List<string> PreName = new List<string> { "tnsb" };

        // xml file in global and header don't have as fix tag name, so with Check Child we aim to search one propably tag name.
        public void PrzpiszPole(XmlNode node)
        {
            string nazwa_wezla = node.Name;

            if (nazwa_wezla == "KodFormularza" || Tools.CheckChildName(nazwa_wezla, "KodFormularza")) // funkcja ta pozwala na sparwdzenie czy pomimo ze nazwy węzła różnią się, a ich symbol jest taki sam to aktualizowane jest to pole
            {
                this.KodFormularza.KodFormularz = node.InnerText;
                // The attribute indexer returns null when an attribute is missing, so each
                // attribute is checked first and its property is left unchanged when the attribute
                // is absent.
                if (node.Attributes["kodSystemowy"] != null)
                {
                    this.KodFormularza.kodSystemowy = node.Attributes["kodSystemowy"].Value;
                }
                if (node.Attributes["wersjaSchemy"] != null)
                {
                    this.KodFormularza.wersjaSchemy = node.Attributes["wersjaSchemy"].Value;
                }
            }
            else if (nazwa_wezla == "WariantFormularza" || Tools.CheckChildName(nazwa_wezla, "WariantFormularza"))
            {
                this.WariantFormularza = node.InnerText;
            }
            else if (nazwa_wezla == "CelZlozenia" || Tools.CheckChildName(nazwa_wezla, "CelZlozenia"))
            {
                this.CelZlozenia = node.InnerText;
            }
            else if (nazwa_wezla == "DataWytworzeniaJPK" || Tools.CheckChildName(nazwa_wezla, "DataWytworzeniaJPK"))
            {
                this.DataWytworzeniaJPK = node.InnerText;
            }
            else if (nazwa_wezla == "DataOd" || Tools.CheckChildName(nazwa_wezla, "DataOd"))
            {
                this.DataOd = node.InnerText;
            }
            else if (nazwa_wezla == "DataDo" || Tools.CheckChildName(nazwa_wezla, "DataDo"))
            {
                this.DataDo = node.InnerText;
            }
            else if (nazwa_wezla == "DomyslnyKodWaluty" || Tools.CheckChildName(nazwa_wezla, "DomyslnyKodWaluty"))
            {
                this.DomyslnyKodWaluty = node.InnerText;
            }
            else if (nazwa_wezla == "KodUrzedu" || Tools.CheckChildName(nazwa_wezla, "KodUrzedu"))
            {
                this.KodUrzedu = node.InnerText;
            }
            else if (nazwa_wezla == "Rok" || Tools.CheckChildName(nazwa_wezla, "Rok"))
            {
                this.Rok = node.InnerText;
            }
            else if (nazwa_wezla == "Miesiac" || Tools.CheckChildName(nazwa_wezla, "Miesiac"))
            {
                this.Miesiac = node.InnerText;
            }
        }
    }

    /// <summary>
    /// The element text goes to KodFormularz and the two attributes go to the lowercase properties.
    /// They are assigned explicitly in Naglowek.PrzpiszPole rather than by reflection, so renaming
    /// them does not change how the file is read.
    /// </summary>
    public class KodFormularza
    {
        public string kodSystemowy { get; set; }
        public string wersjaSchemy { get; set; }
        public string KodFormularz { get; set; }
    }


}
