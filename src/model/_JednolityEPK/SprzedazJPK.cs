/*
 * Holds one row of a JPK VAT sales register: the row number as an integer, and the counterparty,
 * document, dates and amount columns K_10 through K_39 as strings. Filling is delegated to
 * Tools.PobierzProperties. JednolityEPK replaces its row with the returned object after each child
 * node.
 */
using System;


using System.Xml;
using PriveTec.ImporterJPK.Utils;


namespace PriveTec.ImporterJPK._dodatek.model._JednolityEPK
{
    public class SprzedazJPK
    {
        /* Wrtość Sprzedazy w pliku JPK VAT*/
        public Int32 LpSprzedazy { get; set; }
        public string NrKontrahenta { get; set; }
        public string NazwaKontrahenta { get; set; }
        public string AdresKontrahenta { get; set; }
        public string DowodSprzedazy { get; set; }
        public string DataWystawienia { get; set; }
        public string DataSprzedazy { get; set; }
        public string K_10 { get; set; }
        public string K_11 { get; set; }
        public string K_12 { get; set; }
        public string K_13 { get; set; }
        public string K_14 { get; set; }
        public string K_15 { get; set; }
        public string K_16 { get; set; }
        public string K_17 { get; set; }
        public string K_18 { get; set; }
        public string K_19 { get; set; }
        public string K_20 { get; set; }
        public string K_21 { get; set; }
        public string K_22 { get; set; }
        public string K_23 { get; set; }
        public string K_24 { get; set; }
        public string K_25 { get; set; }
        public string K_26 { get; set; }
        public string K_27 { get; set; }
        public string K_28 { get; set; }
        public string K_29 { get; set; }
        public string K_30 { get; set; }
        public string K_31 { get; set; }
        public string K_32 { get; set; }
        public string K_33 { get; set; }
        public string K_34 { get; set; }
        public string K_35 { get; set; }
        public string K_36 { get; set; }
        public string K_37 { get; set; }
        public string K_38 { get; set; }
        public string K_39 { get; set; }


        /// <summary>
        /// Returns the result of PobierzProperties instead of modifying in place from the caller's
        /// point of view, so callers must keep the returned instance, as JednolityEPK does.
        /// </summary>
        public SprzedazJPK PrzpiszPole(XmlNode node) => Tools.PobierzProperties<SprzedazJPK>(this, node, false);
    }
}
