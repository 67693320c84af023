/*
 * Holds one purchase row in the V7M layout, filled from the same child nodes as ZakupJPK. It drops
 * AdresDostawcy and adds the supplier country code, DokumentZakupu, K_42, MPP and IMP, so those
 * elements are kept only in this shape.
 */
using System;
using System.Xml;
using PriveTec.ImporterJPK.Utils;

namespace PriveTec.ImporterJPK._dodatek.model._JednolityEPK
{
    public class ZakupJPK_V7M
    {
        /* Wrtość Zukupu w pliku JPK VAT V7M*/
        public Int32 LpZakupu { get; set; }
        public string KodKrajuNadaniaTIN { get; set; }
        public string NrDostawcy { get; set; }
        public string NazwaDostawcy { get; set; }
        public string DowodZakupu { get; set; }
        public string DataZakupu { get; set; }
        public string DataWplywu { get; set; }
        public string DokumentZakupu { get; set; }
        public string K_42 { get; set; }
        public string K_43 { get; set; }
        public string K_44 { get; set; }
        public string K_45 { get; set; }
        public string K_46 { get; set; }
        public string K_47 { get; set; }
        public string K_48 { get; set; }
        public string K_49 { get; set; }
        public string K_50 { get; set; }
        public string MPP { get; set; }
        public string IMP { get; set; }


        /// <summary>
        /// The caller must keep the returned object, exactly as for the plain purchase row.
        /// </summary>
        public ZakupJPK_V7M PrzpiszPole(XmlNode node) => Tools.PobierzProperties<ZakupJPK_V7M>(this, node, false);


    }
}
