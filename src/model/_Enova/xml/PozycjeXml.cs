/*
 * Holds the net, gross, VAT rate, VAT amount and rate status of one document line read from import
 * data; RodzajElementu defaults to Towar unless it is set.
 */
using Soneta.Business;
using Soneta.CRM;
using PriveTec.ImporterJPK._dodatek._config.model;
using PriveTec.ImporterJPK.Utils;
using Soneta.Types;
using Soneta.Core;
using Soneta.Tools;
using Soneta.Business.UI;

namespace PriveTec.ImporterJPK._dodatek.model._Enova.xml
{
    public class PozycjeXml
    {
        /// <summary>
        /// Towar takes the value 0 and Usługa is set to 1 explicitly.
        /// </summary>
        public enum Rodzaj
        {
            Towar,
            Usługa=1
        }
        public Rodzaj RodzajElementu { get; set; } = Rodzaj.Towar;

        public decimal NETTO { get; set; }
        public decimal BRUTTO { get; set; }
        public decimal STAWKA_VAT { get; set; }
        public decimal VAT { get; set; }
        public StatusStawkiVat STATUS_STAWKI { get; set; }

    }
}
