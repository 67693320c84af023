/*
 * Holds one row of a JPK VAT purchase register: an integer row number, supplier and document data,
 * and K_43 through K_50 as strings. It is filled through Tools.PobierzProperties one child node at
 * a time, and the caller keeps the returned object.
 */
using System;
using System.Xml;

using PriveTec.ImporterJPK.Utils;

namespace PriveTec.ImporterJPK._dodatek.model._JednolityEPK
{
    public class ZakupJPK
    {
        /* Wartość zakupu w pliku JPK VAT*/
        public Int32 LpZakupu { get; set; }
        public string NrDostawcy { get; set; }
        public string NazwaDostawcy { get; set; }
        public string AdresDostawcy { get; set; }
        public string DowodZakupu { get; set; }
        public string DataZakupu { get; set; }
        public string DataWplywu { get; set; }
        public string K_43 { get; set; }
        public string K_44 { get; set; }
        public string K_45 { get; set; }
        public string K_46 { get; set; }
        public string K_47 { get; set; }
        public string K_48 { get; set; }
        public string K_49 { get; set; }
        public string K_50 { get; set; }

        public ZakupJPK PrzpiszPole(XmlNode node) => Tools.PobierzProperties<ZakupJPK>(this, node, false);


    }
}
