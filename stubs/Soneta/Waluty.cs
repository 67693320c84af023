// Plain stand-in of the host ERP's currencies and NBP exchange rates (Soneta.Handel, Soneta.Waluty); it is not the host.
using System;
using System.Linq;
using Soneta.Business;
using Soneta.Types;
using Soneta.Waluty;

namespace Soneta.Handel
{
    public class HandelModule
    {
        private readonly Session session;
        private HandelModule(Session session) { this.session = session; }
        public static HandelModule GetInstance(Session session) => new HandelModule(session);
        public WalutyModule Waluty => new WalutyModule(session);
    }
}

namespace Soneta.Waluty
{
    public class WalutyModule
    {
        private readonly Session session;
        internal WalutyModule(Session session) { this.session = session; }
        public TabelaWalut Waluty => new TabelaWalut(session);
        public TabeleKursowe TabeleKursowe => new TabeleKursowe(session);
    }

    public class Waluta : Row
    {
        public string Symbol { get; set; }
    }

    public class TabelaWalut : Table<Waluta>
    {
        public TabelaWalut(Session session) : base(session) { }
        public Waluta EUR => WgSymbolu["EUR"];
        public Indeks<string, Waluta> WgSymbolu => new Indeks<string, Waluta>(s => this.FirstOrDefault(w => w.Symbol == s));
    }

    public class TabeleKursowe : Table<TabelaKursowa>
    {
        public TabeleKursowe(Session session) : base(session) { }
        public TabelaKursowa NBP => this.FirstOrDefault(t => t.Symbol == "NBP");
    }

    public class TabelaKursowa : Row
    {
        public string Symbol { get; set; }

        /// <summary>The latest rate of that currency dated on or before the day.</summary>
        public KursWaluty Kurs(Waluta waluta, Date data, bool poprzedni, bool wymagany)
            => new Table<KursWaluty>(Session).Where(k => k.Tabela == this && k.Waluta == waluta && k.Data <= data)
                   .OrderByDescending(k => k.Data.ToString()).FirstOrDefault()
               ?? throw new Exception("Brak kursu " + waluta.Symbol + " w tabeli " + Symbol + " na dzień " + data + ".");

        /// <summary>Adds a rate of the currency for the day (the host's rate download, done by hand).</summary>
        public KursWaluty DodajKurs(Waluta waluta, Date data, double kurs)
        {
            var k = new KursWaluty { Tabela = this, Waluta = waluta, Data = data, Kurs = kurs };
            Session.Dodaj(k);
            return k;
        }
    }

    public class KursWaluty : Row
    {
        public TabelaKursowa Tabela { get; internal set; }
        public Waluta Waluta { get; internal set; }
        public Date Data { get; internal set; }
        public double Kurs { get; internal set; }
    }
}
