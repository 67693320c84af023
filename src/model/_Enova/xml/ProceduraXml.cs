using Soneta.Business;
using Soneta.CRM;
using Soneta.Ksiega;
using PriveTec.ImporterJPK._dodatek._config.model;
using static PriveTec.ImporterJPK._dodatek._config.model.AdresRejestru;
using PriveTec.ImporterJPK.Utils;
using Soneta.Types;
using Soneta.Core;
using Soneta.Tools;
using enova.Model;
using Soneta.Business.UI;
using PriveTec.ImporterJPK.JPK2;
using static PriveTec.ImporterJPK._dodatek._config.model.XMLMapping;

namespace PriveTec.ImporterJPK._dodatek.model._Enova.xml
{
    /// <summary>
    /// Procedure marker read from the XML; only its symbol is carried.
    /// </summary>
    public class ProceduraXml
    {

        public string SYMBOL { get; set; }
    }
}
