/*
 * Holds one sales row in the V7M layout. It shares the row number, counterparty, document, dates
 * and K_10 through K_39 with SprzedazJPK, has no AdresKontrahenta, and adds the counterparty
 * country code, the document type, procedure markers and GTU_01 through GTU_13. JednolityEPK
 * offers every sales child node to both classes, so shared elements fill both objects and each
 * class keeps only the names it declares.
 */
using System;
using System.Xml;
using PriveTec.ImporterJPK.Utils;

namespace PriveTec.ImporterJPK._dodatek.model._JednolityEPK
{
    public class SprzedazJPK_V7M
    {
        /* Wrtość Sprzedazy w pliku JPK VAT V7M*/
        public Int32 LpSprzedazy { get; set; }
        public string KodKrajuNadaniaTIN { get; set; }
        public string NrKontrahenta { get; set; }
        public string NazwaKontrahenta { get; set; }
        public string DowodSprzedazy { get; set; }
        public string DataSprzedazy { get; set; }
        public string DataWystawienia { get; set; }
        public string TypDokumentu { get; set; }
        /// <summary>
        /// The marker fields hold the element text unconverted, or null when the element is absent.
        /// </summary>
        public string SW { get; set; }
        public string EE { get; set; }
        public string TP { get; set; }
        public string TT_WNT { get; set; }
        public string TT_D { get; set; }
        public string MR_T { get; set; }
        public string MR_UZ { get; set; }
        public string I_42 { get; set; }
        public string I_63 { get; set; }
        public string B_SPV { get; set; }
        public string B_SPV_DOSTAWA { get; set; }
        public string B_MPV_PROWIZJA { get; set; }
        public string MPP { get; set; }
        /// <summary>
        /// GTU_01 through GTU_13 are thirteen separate properties, and each is filled only from the
        /// element of the matching name.
        /// </summary>
        public string GTU_01 { get; set; }
        public string GTU_02 { get; set; }
        public string GTU_03 { get; set; }
        public string GTU_04 { get; set; }
        public string GTU_05 { get; set; }
        public string GTU_06 { get; set; }
        public string GTU_07 { get; set; }
        public string GTU_08 { get; set; }
        public string GTU_09 { get; set; }
        public string GTU_10 { get; set; }
        public string GTU_11 { get; set; }
        public string GTU_12 { get; set; }
        public string GTU_13 { get; set; }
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
        /// Same PobierzProperties call as the plain sales row, and the returned instance must be
        /// kept by the caller.
        /// </summary>
        public SprzedazJPK_V7M PrzpiszPole(XmlNode node) => Tools.PobierzProperties<SprzedazJPK_V7M>(this, node, false);



    }
}
