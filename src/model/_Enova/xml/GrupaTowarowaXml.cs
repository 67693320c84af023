/*
 * Holds the symbol of a product group read from import data, with no logic of its own.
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
    public class GrupaTowarowaXml
    {

        public string SYMBOL { get; set; }


    }
}
