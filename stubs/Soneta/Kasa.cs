// Plain stand-in of the host ERP's Soneta.Kasa API (payment methods and payments); it is not the host.
using System;
using Soneta.Business;
using Soneta.EwidencjaVat;
using Soneta.Types;
using Soneta.Waluty;

namespace Soneta.Kasa
{
    public enum TypySposobowZaplaty { Gotówka, Przelew }

    public class KasaModule
    {
        private readonly Session session;
        private KasaModule(Session session) { this.session = session; }
        public static KasaModule GetInstance(Session session) => new KasaModule(session);
        public SposobyZaplaty SposobyZaplaty => new SposobyZaplaty(session);
    }

    public class SposobZaplaty : Row
    {
        public static readonly Guid Gotówka = new Guid("00000000-0000-0000-0000-0000000000a1");
        public static readonly Guid Przelew = new Guid("00000000-0000-0000-0000-0000000000a2");

        public TypySposobowZaplaty Typ { get; set; }
    }

    public class SposobyZaplaty : Table<SposobZaplaty>
    {
        public SposobyZaplaty(Session session) : base(session) { }
        public SposobZaplaty Gotówka => this[SposobZaplaty.Gotówka];
        public SposobZaplaty Przelew => this[SposobZaplaty.Przelew];
    }

    public abstract class Platnosc : Row
    {
        protected Platnosc(HandlowyEwidencja dokument) { Dokument = dokument; }
        public HandlowyEwidencja Dokument { get; }
        public Currency Kwota { get; set; }
        public SposobZaplaty SposobZaplaty { get; set; }
        public Date Termin { get; set; }
        public TabelaKursowa TabelaKursowa { get; set; }
        public double Kurs { get; set; }
    }

    public class Naleznosc : Platnosc
    {
        public Naleznosc(HandlowyEwidencja dokument) : base(dokument) { }
    }

    public class Zobowiazanie : Platnosc
    {
        public Zobowiazanie(HandlowyEwidencja dokument) : base(dokument) { }
    }
}
