// Plain stand-in of the host ERP's Soneta.CRM API (contractors) and of its GUS-BIR worker; it is not the host.
using System;
using System.IO;
using System.Linq;
using Soneta.Business;
using Soneta.Business.UI;
using Soneta.Core;
using Soneta.Kasa;

namespace Soneta.CRM
{
    public static class CRMSessionExtensions
    {
        public static CRMModule GetCRM(this Session session) => CRMModule.GetInstance(session);
    }

    public class CRMModule
    {
        private readonly Session session;
        private CRMModule(Session session) { this.session = session; }

        public static CRMModule GetInstance(Session session) => new CRMModule(session);

        public Kontrahenci Kontrahenci => new Kontrahenci(session);
    }

    public class Kontrahenci : Table<Kontrahent>
    {
        internal static readonly Guid IncydentalnyGuid = new Guid("00000000-0000-0000-0000-0000000000c1");

        public Kontrahenci(Session session) : base(session) { }

        public Kontrahent Incydentalny => this[IncydentalnyGuid];
        public Indeks<string, SubTable<Kontrahent>> WgNazwy => Wg(k => k.Nazwa);
        public Indeks<string, SubTable<Kontrahent>> WgNIP => Wg(k => k.NIP);
        public Indeks<string, SubTable<Kontrahent>> WgEuVAT => Wg(k => k.EuVAT);

        private Indeks<string, SubTable<Kontrahent>> Wg(Func<Kontrahent, string> pole)
            => new Indeks<string, SubTable<Kontrahent>>(s => new SubTable<Kontrahent>(this.Where(k => pole(k) == s)));
    }

    public class Kontrahent : Row, IPodmiot
    {
        public Kontrahent() { SposobZaplaty = new PlatnoscKontrahenta(this); }

        public string Nazwa { get; set; }
        public string EuVAT { get; set; }

        /// <summary>EuVAT without a leading country code.</summary>
        public string NIP => EuVAT != null && EuVAT.Length > 2 && char.IsLetter(EuVAT[0]) && char.IsLetter(EuVAT[1]) ? EuVAT.Substring(2) : EuVAT;

        public Adres Adres { get; } = new Adres();
        public RodzajPodmiotu RodzajPodmiotu { get; set; }
        public RodzajPodmiotu RodzajPodmiotuZakup { get; set; }
        public PlatnoscKontrahenta SposobZaplaty { get; }

        public override string ToString() => Nazwa;
    }

    /// <summary>The contractor card's payment: cash unless another method is chosen.</summary>
    public class PlatnoscKontrahenta
    {
        private readonly Kontrahent kontrahent;
        internal PlatnoscKontrahenta(Kontrahent kontrahent) { this.kontrahent = kontrahent; }
        /// <summary>
        /// Always gives the cash method of the cash module, whatever is set on the card; in the
        /// host the contractor's chosen payment method is returned.
        /// </summary>
        public SposobZaplaty SposobZaplaty => KasaModule.GetInstance(kontrahent.Session).SposobyZaplaty.Gotówka;
    }
}

namespace Soneta.CRM.Workers
{
    public class GusParams
    {
        public GusParams(Context context) { }
        public string Nip { get; set; }
    }

    /// <summary>
    /// The GUS-BIR registry is a public server that can't be had here: this replacement looks the NIP up in
    /// a local registry file named by GUS_BIR_FILE, one line per entity:
    /// NIP;name;street;house;flat;postal code;town. The registry holds Polish entities only, so the country is Poland.
    /// </summary>
    public class DaneZGusBirWorker
    {
        private readonly Context context;
        public DaneZGusBirWorker(Context context) { this.context = context; }

        public object DaneZGus()
        {
            var kontrahent = context.Get<Kontrahent>();
            var nip = context.Get<GusParams>().Nip;
            var plik = Environment.GetEnvironmentVariable("GUS_BIR_FILE");
            if (string.IsNullOrEmpty(plik) || !File.Exists(plik))
                return new MessageBoxInformation("Brak połączenia z GUS") { Text = "Nie można połączyć się z bazą GUS-BIR.", Type = MessageBoxInformationType.Error };

            var dane = File.ReadLines(plik).Select(l => l.Split(';')).FirstOrDefault(p => p.Length >= 7 && p[0].Trim() == nip);
            if (dane == null)
                return new MessageBoxInformation("GUS-BIR") { Text = "Podmiot nieodnaleziony", Type = MessageBoxInformationType.Warning };

            kontrahent.Nazwa = dane[1];
            kontrahent.Adres.Ulica = dane[2];
            kontrahent.Adres.NrDomu = dane[3];
            kontrahent.Adres.NrLokalu = dane[4];
            kontrahent.Adres.KodPocztowyS = dane[5];
            kontrahent.Adres.Miejscowosc = kontrahent.Adres.Poczta = dane[6];
            var polska = CoreModule.GetInstance(kontrahent.Session).KrajeTbl.Poland;
            (kontrahent.Adres.Kraj, kontrahent.Adres.KodKraju) = (polska.Nazwa, polska.Kod2);
            return null;
        }
    }
}
