/*
 * Holds the subject section of a JPK file as an identifier block and an address block. PrzpiszPole
 * receives one direct child of the subject element. If that child is one of the two blocks, it
 * walks the block's children and copies the recognised ones into the matching nested object. The
 * nested objects are created in the constructor and reused, so repeated calls merge values into
 * the same objects.
 */
using System.Xml;
using PriveTec.ImporterJPK.Utils;
using Soneta.Business;

namespace PriveTec.ImporterJPK._dodatek.model._JednolityEPK
{
    /* Sekcja Podmiot pliki JPK*/
    public class PodmiotJPK
    {
        public IdentyfikatorPodmiotu IdentyfikatorPodmiotu { get; set; }
        public AdresPodmiotu AdresPodmiotu { get; set; }

        /// <summary>
        /// Creating both nested objects here lets PrzpiszPole assign their fields without null
        /// checks.
        /// </summary>
        public PodmiotJPK()
        {
            this.IdentyfikatorPodmiotu = new IdentyfikatorPodmiotu();
            this.AdresPodmiotu = new AdresPodmiotu();
        }

        public void PrzpiszPole(XmlNode node)
        {
            string nazwa_wezla = node.Name;

            // Only these two block names are handled, and any other child of the subject element
            // is ignored.
            if (nazwa_wezla == "IdentyfikatorPodmiotu" || Tools.CheckChildName(nazwa_wezla, "IdentyfikatorPodmiotu"))
            {
                // Reads one level below the block. Anything nested deeper reaches a field only
                // through InnerText, which joins the text of all descendants.
                foreach (XmlNode id_node in node.ChildNodes)
                {
                    string id_wezla = id_node.Name;
                    if (id_wezla == "NIP" || Tools.CheckChildName(id_wezla, "NIP"))
                    {
                        this.IdentyfikatorPodmiotu.NIP = id_node.InnerText;
                    }
                    else if (id_wezla == "PelnaNazwa" || Tools.CheckChildName(id_wezla, "PelnaNazwa"))
                    {
                        this.IdentyfikatorPodmiotu.PelnaNazwa = id_node.InnerText;
                    }
                    else if (id_wezla == "EMAIL" || Tools.CheckChildName(id_wezla, "EMAIL"))
                    {
                        this.IdentyfikatorPodmiotu.email = id_node.InnerText;
                    }
                }
            }
            else if (nazwa_wezla == "AdresPodmiotu" || Tools.CheckChildName(nazwa_wezla, "AdresPodmiotu"))
            {
                // Nine address element names are recognised. Others are skipped, and a repeated
                // element overwrites the earlier value.
                foreach (XmlNode ap_node in node.ChildNodes)
                {
                    string ap_nazwa = ap_node.Name;
                    if (ap_nazwa == "KodKraju" || Tools.CheckChildName(ap_nazwa, "KodKraju"))
                    {
                        this.AdresPodmiotu.KodKraju = ap_node.InnerText;
                    }
                    else if (ap_nazwa == "Wojewodztwo" || Tools.CheckChildName(ap_nazwa, "Wojewodztwo"))
                    {
                        this.AdresPodmiotu.Wojewodztwo = ap_node.InnerText;
                    }
                    else if (ap_nazwa == "Powiat" || Tools.CheckChildName(ap_nazwa, "Powiat"))
                    {
                        this.AdresPodmiotu.Powiat = ap_node.InnerText;
                    }
                    else if (ap_nazwa == "Gmina" || Tools.CheckChildName(ap_nazwa, "Gmina"))
                    {
                        this.AdresPodmiotu.Gmina = ap_node.InnerText;
                    }
                    else if (ap_nazwa == "Ulica" || Tools.CheckChildName(ap_nazwa, "Ulica"))
                    {
                        this.AdresPodmiotu.Ulica = ap_node.InnerText;
                    }
                    else if (ap_nazwa == "NrDomu" || Tools.CheckChildName(ap_nazwa, "NrDomu"))
                    {
                        this.AdresPodmiotu.NrDomu = ap_node.InnerText;
                    }
                    else if (ap_nazwa == "Miejscowosc" || Tools.CheckChildName(ap_nazwa, "Miejscowosc"))
                    {
                        this.AdresPodmiotu.Miejscowosc = ap_node.InnerText;
                    }
                    else if (ap_nazwa == "KodPocztowy" || Tools.CheckChildName(ap_nazwa, "KodPocztowy"))
                    {
                        this.AdresPodmiotu.KodPocztowy = ap_node.InnerText;
                    }
                    else if (ap_nazwa == "Poczta" || Tools.CheckChildName(ap_nazwa, "Poczta"))
                    {
                        this.AdresPodmiotu.Poczta = ap_node.InnerText;
                    }
                }
            }
        }



    }

    /// <summary>
    /// Each value is the element text as is, or null when the element was absent.
    /// </summary>
    public class IdentyfikatorPodmiotu
    {
        public string NIP { get; set; }
        public string PelnaNazwa { get; set; }
        public string email { get; set; }

    }

    /// <summary>
    /// Every address part is a string, so values such as a postal code keep their exact text,
    /// including leading zeros and dashes.
    /// </summary>
    public class AdresPodmiotu
    {
        public string KodKraju { get; set; }
        public string Wojewodztwo { get; set; }
        public string Powiat { get; set; }
        public string Gmina { get; set; }
        public string Ulica { get; set; }
        public string NrDomu { get; set; }
        public string Miejscowosc { get; set; }
        public string KodPocztowy { get; set; }
        public string Poczta { get; set; }

    }
}
