// Plain stand-in of the host ERP's VAT registers (Soneta.EwidencjaVat), in memory; it is not the host.
using System;
using System.Collections.Generic;
using System.Linq;
using Soneta.Business;
using Soneta.Core;
using Soneta.Kasa;
using Soneta.Types;

namespace Soneta.EwidencjaVat
{
    /// <summary>The sales kinds have the same numbers as the purchase kinds.</summary>
    public enum RodzajSprzedazyVAT { Towary, Usługi, TowaryiUslugi }

    public enum RodzajZakupuVAT { Towary, Usługi, TowaryiUslugi }

    public class EwidencjaVatModule
    {
        private readonly Session session;
        private EwidencjaVatModule(Session session) { this.session = session; }

        public static EwidencjaVatModule GetInstance(Session session) => new EwidencjaVatModule(session);

        public EleEwidencjiVATT EleEwidencjiVATT => new EleEwidencjiVATT(session);

        /// <summary>A VAT row: given net and VAT its gross is their sum; given net or gross alone it derives the rest from its rate.</summary>
        public class ElemEwidencjiVATAkcyzyRow : Row
        {
            private Currency netto, vat, brutto;

            public DefinicjaStawkiVat DefinicjaStawki { get; set; }
            public RodzajZakupuVAT Rodzaj { get; set; }
            public RodzajSprzedazyVAT RodzajSprzedazy { get; set; }

            private decimal Stawka => DefinicjaStawki?.Stawka.Procent.Value ?? 0m;

            public Currency Netto
            {
                get => netto;
                set => UstawWartosci(value, new Currency(Math.Round(value.Value * Stawka, 2), value.Symbol));
            }

            public Currency VAT => vat;

            public Currency Brutto
            {
                get => brutto;
                set
                {
                    var n = new Currency(Math.Round(value.Value / (1 + Stawka), 2), value.Symbol);
                    UstawWartosci(n, new Currency(value.Value - n.Value, value.Symbol), value);
                }
            }

            public void UstawWartosci(Currency netto, Currency vat, Currency brutto)
            {
                this.netto = netto; this.vat = vat; this.brutto = brutto;
            }

            public void UstawWartosci(Currency netto, Currency vat) => UstawWartosci(netto, vat, netto + vat);
        }
    }

    public abstract class ElemEwidencjiVAT : EwidencjaVatModule.ElemEwidencjiVATAkcyzyRow
    {
        protected ElemEwidencjiVAT(VATEwidencja dokument) { Dokument = dokument; }
        public VATEwidencja Dokument { get; }
    }

    public class ElemEwidencjiVATSprzedaz : ElemEwidencjiVAT
    {
        public ElemEwidencjiVATSprzedaz(VATEwidencja dokument) : base(dokument) { }
    }

    public class ElemEwidencjiVATZakup : ElemEwidencjiVAT
    {
        public ElemEwidencjiVATZakup(VATEwidencja dokument) : base(dokument) { }
    }

    public class EleEwidencjiVATT : Table<ElemEwidencjiVAT>
    {
        public EleEwidencjiVATT(Session session) : base(session) { }
    }

    /// <summary>The VAT rows of a register: the rows added for it.</summary>
    public class NagEwidencjiVAT
    {
        private readonly VATEwidencja dokument;
        internal NagEwidencjiVAT(VATEwidencja dokument) { this.dokument = dokument; }
        public IEnumerable<ElemEwidencjiVAT> Elementy => new EleEwidencjiVATT(dokument.Session).Where(e => e.Dokument == dokument);
    }

    public abstract class VATEwidencja : DokEwidencji
    {
        public NagEwidencjiVAT NagEwidencjiVAT => new NagEwidencjiVAT(this);
        public bool IsReadOnlyTypDokumentuJPK() => false;

        internal void Skopiuj(DokEwidencji zrodlo)
        {
            NumerDokumentu = zrodlo.NumerDokumentu; DataDokumentu = zrodlo.DataDokumentu; Podmiot = zrodlo.Podmiot;
        }
    }

    public class DaneKontrahenta
    {
        public string Nazwa { get; set; }
        public Adres Adres { get; } = new Adres();
        public string NIP { get; set; }
    }

    /// <summary>The payments of a register: the rows added for it.</summary>
    public class PlatnosciDokumentu
    {
        private readonly HandlowyEwidencja dokument;
        internal PlatnosciDokumentu(HandlowyEwidencja dokument) { this.dokument = dokument; }
        public Platnosc GetPrev() => BaseTable.LastOrDefault(p => p.Dokument == dokument);
        public Table<Platnosc> BaseTable => new Table<Platnosc>(dokument.Session);
    }

    public abstract class HandlowyEwidencja : VATEwidencja
    {
        public DefinicjaDokumentu Definicja { get; set; }
        public Date DataEwidencji { get; set; }
        public Date DataOperacji { get; set; }
        public Date DataWplywu { get; set; }
        public DaneKontrahenta DaneKontrahenta { get; } = new DaneKontrahenta();
        public string Opis { get; set; }
        public DokEwidencji KorektaDo { get; set; }
        public StanEwidencji Stan { get; set; }
        public bool PodlegaVAT { get; set; } = true;
        public Currency Wartosc { get; set; }
        public PlatnosciDokumentu Platnosci => new PlatnosciDokumentu(this);
        public ProceduraVAT TypDokumentuJPK { get; set; }
    }

    public class SprzedazEwidencja : HandlowyEwidencja
    {
        public override TypDokumentu Typ => TypDokumentu.Sprzedaz;

        public class SprzedazEwidencjaDefDok : DefinicjaDokumentu
        {
            public bool RozszerzenieAktywne { get; set; }
            public RodzajZakupuVAT DomyslnyRodzajVAT { get; set; }
        }
    }

    public class ZakupEwidencja : HandlowyEwidencja
    {
        public override TypDokumentu Typ => TypDokumentu.Zakup;

        public NagEwidencjiVAT NagEwidencjiVATZakup => NagEwidencjiVAT;

        public class ZakupEwidencjaDefDok : DefinicjaDokumentu
        {
            public bool RozszerzenieAktywne { get; set; }
            public RodzajZakupuVAT DomyslnyRodzajVAT { get; set; }
        }

        public class GenerujNaleznyBase
        {
            public enum MetodaKursu { Dzienny }
        }

        /// <summary>Adds the due-VAT register of a purchase: one VAT row of the purchase's value at the rate of its parameters.</summary>
        public class GenerujNaleznyWorker : GenerujNaleznyBase
        {
            public ZakupEwidencja Ewidencja { get; set; }
            public Params Param { get; set; }

            public FWUENabyciaNależnyEwidencja Generuj()
            {
                var nalezny = new FWUENabyciaNależnyEwidencja();
                Ewidencja.Session.Dodaj(nalezny);
                nalezny.Skopiuj(Ewidencja);
                var elem = new ElemEwidencjiVATSprzedaz(nalezny);
                Ewidencja.Session.Dodaj(elem);
                elem.DefinicjaStawki = Param.DefinicjaStawki;
                elem.Netto = Ewidencja.Wartosc;
                return nalezny;
            }

            public class Params
            {
                public Params(Context context) { }
                public ZakupEwidencja.GenerujNaleznyBase.MetodaKursu MetodaKursu { get; set; }
                public DefinicjaStawkiVat DefinicjaStawki { get; set; }
                public RodzajZakupuVAT RodzajZakupu { get; set; }
            }
        }
    }

    public class FWUENabyciaNależnyEwidencja : VATEwidencja
    {
        public override TypDokumentu Typ => TypDokumentu.Sprzedaz;

        /// <summary>Adds the input-VAT register matching a due-VAT register, with the same rows.</summary>
        public class GenerujNaliczonyWorker
        {
            public FWUENabyciaNależnyEwidencja Ewidencja { get; set; }

            public FWUENabyciaNaliczonyEwidencja Generuj()
            {
                var naliczony = new FWUENabyciaNaliczonyEwidencja();
                Ewidencja.Session.Dodaj(naliczony);
                naliczony.Skopiuj(Ewidencja);
                foreach (var e in Ewidencja.NagEwidencjiVAT.Elementy.ToList())
                {
                    var elem = new ElemEwidencjiVATZakup(naliczony);
                    Ewidencja.Session.Dodaj(elem);
                    elem.DefinicjaStawki = e.DefinicjaStawki;
                    elem.UstawWartosci(e.Netto, e.VAT, e.Brutto);
                }
                return naliczony;
            }
        }
    }

    public class FWUENabyciaNaliczonyEwidencja : VATEwidencja
    {
        public override TypDokumentu Typ => TypDokumentu.Zakup;
    }

    /// <summary>Splits its element into two rows of the same register, halving net, VAT and gross.</summary>
    public class PodzielElementyVatWorker
    {
        public ElemEwidencjiVATZakup Element { get; set; }

        public void Podziel()
        {
            var polowa = new ElemEwidencjiVATZakup(Element.Dokument);
            Element.Session.Dodaj(polowa);
            polowa.DefinicjaStawki = Element.DefinicjaStawki;
            polowa.Rodzaj = Element.Rodzaj;
            Currency Pol(Currency c) => new Currency(Math.Round(c.Value / 2, 2), c.Symbol);
            Currency Reszta(Currency c) => new Currency(c.Value - Math.Round(c.Value / 2, 2), c.Symbol);
            polowa.UstawWartosci(Pol(Element.Netto), Pol(Element.VAT), Pol(Element.Brutto));
            Element.UstawWartosci(Reszta(Element.Netto), Reszta(Element.VAT), Reszta(Element.Brutto));
        }
    }
}
