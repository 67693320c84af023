/*
 * Holds one invoice line as strings. PrzpiszPole uses the same reflection name matching as
 * FakturaJPK, so each child node sets at most one property to its InnerText and unrecognised nodes
 * are ignored.
 */
using System.Reflection;
using System.Xml;

using PriveTec.ImporterJPK.Utils;

namespace PriveTec.ImporterJPK._dodatek.model._JednolityEPK
{
    public class FakturaJPKWiersz
    {
        /// <summary>
        /// Declaring a string property named like an XML element is enough for it to be filled. No
        /// other mapping needs to change.
        /// </summary>
        public string P_2B { get; set; }
        public string P_7 { get; set; }
        public string P_8A { get; set; }
        public string P_8B { get; set; }
        public string P_9A { get; set; }
        public string P_9B { get; set; }
        public string P_10 { get; set; }
        public string P_11 { get; set; }
        public string P_11A { get; set; }
        public string P_12 { get; set; }

        public void PrzpiszPole(XmlNode node)
        {
            string nazwa_wezla = node.Name;

            foreach (PropertyInfo info in typeof(FakturaJPKWiersz).GetProperties())
            {
                string info_name = info.Name;
                if (nazwa_wezla == info_name || Tools.CheckChildName(nazwa_wezla, info_name))
                {
                    info.SetValue(this, node.InnerText, null);
                    break;
                }
            }
        }


    }

}
