/*
 * Holds one invoice section of a JPK file as strings and fills it one XML child node at a time.
 * PrzpiszPole maps each node to a property by name through reflection. A node is therefore read
 * only when its element name equals a property name, or when Tools.CheckChildName accepts the
 * pair.
 */
using System.ComponentModel.Design;
using System.Reflection;
using System.Xml;
using PriveTec.ImporterJPK.Utils;
using Soneta.Business;
using Soneta.Core;

namespace PriveTec.ImporterJPK._dodatek.model._JednolityEPK
{
    /* Sekcja Fakt w faktureJPK  */
    public class FakturaJPK
    {
        /// <summary>
        /// All fields keep the raw node text without conversion, and a field whose element is
        /// absent stays null.
        /// </summary>
        public string P_1 { get; set; }
        public string P_2A { get; set; }
        public string P_3A { get; set; }
        public string P_3B { get; set; }
        public string P_3C { get; set; }
        public string P_3D { get; set; }
        public string P_4A { get; set; }
        public string P_4B { get; set; }
        public string P_5A { get; set; }
        public string P_5B { get; set; }
        public string P_6 { get; set; }
        public string P_13_1 { get; set; }
        public string P_14_1 { get; set; }
        public string P_13_2 { get; set; }
        public string P_14_2 { get; set; }
        public string P_13_3 { get; set; }
        public string P_14_3 { get; set; }
        public string P_13_4 { get; set; }
        public string P_14_4 { get; set; }
        public string P_13_5 { get; set; }
        public string P_14_5 { get; set; }
        public string P_13_6 { get; set; }
        public string P_13_7 { get; set; }
        public string P_15 { get; set; }
        public string P_16 { get; set; }
        public string P_17 { get; set; }
        public string P_18 { get; set; }
        public string P_19 { get; set; }
        public string P_19A { get; set; }
        public string P_19B { get; set; }
        public string P_19C { get; set; }
        public string P_20 { get; set; }
        public string P_20A { get; set; }
        public string P_20B { get; set; }
        public string P_21 { get; set; }
        public string P_21A { get; set; }
        public string P_21B { get; set; }
        public string P_21C { get; set; }
        public string P_22A { get; set; }
        public string P_22B { get; set; }
        public string P_22C { get; set; }
        public string P_23 { get; set; }
        public string P_106E_2 { get; set; }
        public string P_106E_3 { get; set; }
        public string P_106E_3A { get; set; }
        public string RodzajFaktury { get; set; }
        public string PrzyczynaKorekty { get; set; }
        public string NrFaKorygowanej { get; set; }
        public string OkresFaKorygowanej { get; set; }
        public string ZALZaplata { get; set; }
        public string ZALPodatek { get; set; }
        public string KodWaluty { get; set; }

        /// <summary>
        /// For a node P_2A with text FV/1, the loop finds property P_2A, sets it to FV/1 and stops,
        /// and a node matching no property is dropped. The break means one node sets at most one
        /// property. If more than one property could match, the order returned by GetProperties
        /// decides, and .NET does not guarantee that order.
        /// </summary>
        public void PrzpiszPole(XmlNode node)
        {
            string nazwa_wezla = node.Name;
            foreach (PropertyInfo info in typeof(FakturaJPK).GetProperties())
            {
                string info_name = info.Name;
                if (nazwa_wezla == info_name || Tools.CheckChildName(nazwa_wezla, info_name))
                {
                    // InnerText joins the text of all descendants, and SetValue accepts it because
                    // every property here is a string.
                    info.SetValue(this, node.InnerText, null);
                    break;
                }
            }
        }

        /// <summary>
        /// A null P_2A gives "Faktura: ", because string concatenation treats null as empty.
        /// </summary>
        public override string ToString()
        {
            return "Faktura: " + P_2A;
        }
    }

}
