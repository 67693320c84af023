// Plain stand-in of the host ERP's Soneta.Core API (dictionaries, registers, addresses), in memory; it is not the host.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Soneta.Business;
using Soneta.EwidencjaVat;
using Soneta.Types;

namespace Soneta.Core
{
    public enum TypDokumentu { Sprzedaz, FS = Sprzedaz, Zakup, FZ = Zakup }

    public enum StatusStawkiVat { Normalna, Podstawowa = Normalna, Zwolniona, ZeroKrajowa }

    public enum StanEwidencji { Edycja, Wprowadzony }

    public enum RodzajPodmiotu { Krajowy, Wspolnotowy, Zagraniczny }

    public enum TypProceduryVAT { SPRZEDAZY, ZAKUPY, GRUPYTOWAROWE, TypSPRZEDAZYJPK, TypZAKUPUJPK }

    public interface IPodmiot
    {
        string EuVAT { get; }
    }

    public static class CoreSessionExtensions
    {
        public static CoreModule GetCore(this Session session) => CoreModule.GetInstance(session);
    }

    public static class CoreTools
    {
        /// <summary>
        /// Returns the text unchanged, whereas the host translates it into the language of the user
        /// interface.
        /// </summary>
        public static string Translate(string text) => text;
    }

    public class CoreModule
    {
        private readonly Session session;
        private CoreModule(Session session) { this.session = session; }

        public static CoreModule GetInstance(Session session) => new CoreModule(session);

        public DefinicjeDokumentow DefDokumentow => new DefinicjeDokumentow(session);
        public DokEwidencja DokEwidencja => new DokEwidencja(session);
        public Kraje KrajeTbl => new Kraje(session);
        public DefStawekVat DefStawekVat => new DefStawekVat(session);
        public ProceduryVAT ProceduryVAT => new ProceduryVAT(session);
        public Table<RelProceduraVAT> RelProceduryVAT => new Table<RelProceduraVAT>(session);
    }

    /// <summary>An address; Parse splits a postal code dd-ddd and the town after it from the street and number.</summary>
    public class Adres
    {
        public string Ulica { get; set; }
        public string NrDomu { get; set; }
        public string NrLokalu { get; set; }
        public string KodPocztowyS { get; set; }
        public string Miejscowosc { get; set; }
        public string Poczta { get; set; }
        public string Kraj { get; set; }
        public string KodKraju { get; set; }

        public void Parse(string text)
        {
            string reszta = text ?? "";
            var kod = Regex.Match(reszta, @"(\d{2}-\d{3})\s*([^,]*)");
            if (kod.Success)
            {
                KodPocztowyS = kod.Groups[1].Value;
                Miejscowosc = Poczta = kod.Groups[2].Value.Trim();
                reszta = reszta.Remove(kod.Index, kod.Length);
            }
            reszta = Regex.Replace(reszta.Trim(' ', ','), @"^ul\.\s*", "", RegexOptions.IgnoreCase);
            var numer = Regex.Match(reszta, @"^(.*?)\s+(\d+\w*)(?:/(\w+))?$");
            Ulica = numer.Success ? numer.Groups[1].Value : reszta;
            NrDomu = numer.Success ? numer.Groups[2].Value : null;
            NrLokalu = numer.Success && numer.Groups[3].Success ? numer.Groups[3].Value : null;
        }

        public void Copy(Adres adres)
        {
            Ulica = adres.Ulica; NrDomu = adres.NrDomu; NrLokalu = adres.NrLokalu;
            KodPocztowyS = adres.KodPocztowyS; Miejscowosc = adres.Miejscowosc; Poczta = adres.Poczta;
            Kraj = adres.Kraj; KodKraju = adres.KodKraju;
        }

        public void Clear() => Copy(new Adres());
    }

    public class DefinicjaDokumentu : Row
    {
        public string Symbol { get; set; }
        /// <summary>The definition's type as the host shows it, e.g. "Sprzedaż ewidencja".</summary>
        public string Typ { get; set; }
    }

    public class DefinicjeDokumentow : Table<DefinicjaDokumentu>
    {
        public DefinicjeDokumentow(Session session) : base(session) { }
        public Indeks<string, DefinicjaDokumentu> WgSymbolu => new Indeks<string, DefinicjaDokumentu>(s => this.FirstOrDefault(d => d.Symbol == s));
    }

    public class KrajTbl : Row
    {
        public string Nazwa { get; set; }
        public string Kod2 { get; set; }
        public string Kod3 { get; set; }
        public bool CzyPolska { get; set; }
        public bool UE { get; set; }
    }

    public class Kraje : Table<KrajTbl>
    {
        public Kraje(Session session) : base(session) { }
        public KrajTbl Poland => this.FirstOrDefault(k => k.CzyPolska);
        public Indeks<string, KrajTbl> WgNazwa => new Indeks<string, KrajTbl>(s => this.FirstOrDefault(k => k.Nazwa == s));
        public Indeks<string, KrajTbl> WgKodu2 => new Indeks<string, KrajTbl>(s => this.FirstOrDefault(k => k.Kod2 == s));
        public Indeks<string, KrajTbl> WgKodu3 => new Indeks<string, KrajTbl>(s => this.FirstOrDefault(k => k.Kod3 == s));
    }

    public class StawkaVat
    {
        public Percent Procent { get; set; }
        public StatusStawkiVat Status { get; set; }
        public KrajTbl Kraj { get; set; }
    }

    public class DefinicjaStawkiVat : Row
    {
        public static readonly Guid Op23 = new Guid("00000000-0000-0000-0000-000000000023");
        public StawkaVat Stawka { get; } = new StawkaVat();
    }

    public class DefStawekVat : Table<DefinicjaStawkiVat>
    {
        public DefStawekVat(Session session) : base(session) { }

        /// <summary>The domestic rate of that status and percent.</summary>
        public DefinicjaStawkiVat this[StatusStawkiVat status, Percent procent, bool zagraniczna]
            => this.FirstOrDefault(d => d.Stawka.Status == status && d.Stawka.Procent.Value == procent.Value && d.Stawka.Kraj != null && d.Stawka.Kraj.CzyPolska);

        public DefinicjaStawkiVat this[StatusStawkiVat status, Percent procent, KrajTbl kraj, bool zagraniczna]
            => this.FirstOrDefault(d => d.Stawka.Status == status && d.Stawka.Procent.Value == procent.Value && d.Stawka.Kraj == kraj);
    }

    public abstract class DokEwidencji : Row
    {
        public abstract TypDokumentu Typ { get; }
        public IPodmiot Podmiot { get; set; }
        public string NumerDokumentu { get; set; }
        public Date DataDokumentu { get; set; }
    }

    public class DokEwidencja : Table<DokEwidencji>
    {
        public DokEwidencja(Session session) : base(session) { }
        public NumeryDokumentow WgNumeruDokumentu => new NumeryDokumentow(this);
    }

    public class NumeryDokumentow
    {
        private readonly DokEwidencja tabela;
        internal NumeryDokumentow(DokEwidencja tabela) { this.tabela = tabela; }

        /// <summary>The registers of that number and document date.</summary>
        public SubTable<DokEwidencji> this[string numer, Date data]
            => new SubTable<DokEwidencji>(tabela.Where(d => d.NumerDokumentu == numer && d.DataDokumentu == data));

        public SubTable<DokEwidencji> this[string numer]
            => new SubTable<DokEwidencji>(tabela.Where(d => d.NumerDokumentu == numer));
    }

    public class ProceduraVAT : Row
    {
        public TypProceduryVAT Typ { get; set; }
        public string Symbol { get; set; }
    }

    public class ProceduryVAT : Table<ProceduraVAT>
    {
        public ProceduryVAT(Session session) : base(session) { }
        public Indeks<TypProceduryVAT, string, ProceduraVAT> WgTypu
            => new Indeks<TypProceduryVAT, string, ProceduraVAT>((t, s) => this.FirstOrDefault(p => p.Typ == t && p.Symbol == s));
    }

    public class RelProceduraVAT : Row
    {
        public RelProceduraVAT(HandlowyEwidencja dokument) { Dokument = dokument; }
        public HandlowyEwidencja Dokument { get; }
        public ProceduraVAT Procedura { get; set; }
    }
}
