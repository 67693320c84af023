// Plain stand-in of the host ERP's Soneta.Business API, in memory; it is not the host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Soneta.Config;

namespace Soneta.Business
{
    [AttributeUsage(AttributeTargets.All)]
    public class CaptionAttribute : Attribute
    {
        public CaptionAttribute(string caption) { Caption = caption; }
        public string Caption { get; }
    }

    public enum DatabaseType { SQLServer }

    public interface ITransaction : IDisposable
    {
        void Commit();
        void CommitUI();
    }

    /// <summary>Row of any table: a new one gets a Guid, and a negative ID until its session's Save().</summary>
    public abstract class Row
    {
        public Guid Guid { get; internal set; }
        public int ID { get; internal set; }
        public Session Session { get; internal set; }
        public void Delete() => Session.Database.Wiersze.Remove(this);
    }

    /// <summary>One in-memory database: the rows of all tables, the open transactions, the configuration tree.</summary>
    public class Database
    {
        internal readonly List<Row> Wiersze = new List<Row>();
        internal readonly List<Transakcja> Transakcje = new List<Transakcja>();
        internal readonly CfgNode Konfiguracja = new CfgNode("", CfgNodeType.Attributes);
        internal int Licznik;

        internal Database()
        {
            // The host makes the Windows code pages available, as files come in windows-1250 or ISO-8859-2.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        /// <summary>
        /// Gives a transaction whose Commit, CommitUI and Dispose do nothing and opens no
        /// connection, whereas the host opens a real database connection with a transaction.
        /// </summary>
        public ITransaction OpenConnectionWithTransaction(DatabaseType type) => new Polaczenie();

        private class Polaczenie : ITransaction
        {
            public void Commit() { }
            public void CommitUI() { }
            public void Dispose() { }
        }
    }

    /// <summary>A transaction: keeps the rows added in it when committed, removes them when disposed uncommitted.</summary>
    internal class Transakcja : ITransaction
    {
        private readonly Database db;
        internal readonly List<Row> Dodane = new List<Row>();
        private bool zamknieta;

        internal Transakcja(Database db) { this.db = db; db.Transakcje.Add(this); }

        public void Commit()
        {
            if (zamknieta) return;
            zamknieta = true;
            int i = db.Transakcje.IndexOf(this);
            db.Transakcje.RemoveAt(i);
            if (i > 0) db.Transakcje[i - 1].Dodane.AddRange(Dodane);
        }

        public void CommitUI() => Commit();

        public void Dispose()
        {
            if (zamknieta) return;
            zamknieta = true;
            db.Transakcje.Remove(this);
            foreach (var row in Dodane) db.Wiersze.Remove(row);
        }
    }

    /// <summary>A login holds one new in-memory database, filled with the host's standard dictionaries.</summary>
    public class Login
    {
        public Login()
        {
            Database = new Database();
            using (var session = CreateSession(false, false))
            {
                Slowniki.Wypelnij(session);
                session.Save();
            }
        }

        public Database Database { get; }

        /// <summary>
        /// Both flags are ignored, so every session here can add rows and save; in the host a
        /// read-only session cannot save its changes.
        /// </summary>
        public Session CreateSession(bool readOnly, bool config) => new Session(this);
    }

    public class Session : IDisposable
    {
        internal Session(Login login) { Login = login; }

        public Login Login { get; }
        internal Database Database => Login.Database;

        public ITransaction Logout(bool editMode) => new Transakcja(Database);

        /// <summary>Commits the innermost open transaction.</summary>
        public void Commit() => Database.Transakcje.LastOrDefault()?.Commit();

        /// <summary>
        /// Only numbers this session's new rows, in the order they were added, by making their
        /// negative IDs positive; nothing is written to storage, whereas the host writes the
        /// session's changes to its database.
        /// </summary>
        public void Save()
        {
            foreach (var row in Database.Wiersze.Where(r => r.Session == this && r.ID < 0))
                row.ID = ++Database.Licznik;
        }

        internal void Dodaj(Row row)
        {
            row.Session = this;
            row.Guid = Guid.NewGuid();
            row.ID = -(++Database.Licznik);
            Database.Wiersze.Add(row);
            Database.Transakcje.LastOrDefault()?.Dodane.Add(row);
        }

        internal IEnumerable<T> Wiersze<T>() => Database.Wiersze.OfType<T>().ToList();

        /// <summary>
        /// Does nothing here, unlike the host's session, which releases what it holds when
        /// disposed.
        /// </summary>
        public void Dispose() { }
    }

    /// <summary>The rows of type T in the session's database.</summary>
    public class Table<T> : IEnumerable<T> where T : Row
    {
        public Table(Session session) { Session = session; }
        public Session Session { get; }
        public void AddRow(T row) => Session.Dodaj(row);
        public T this[Guid guid] => this.FirstOrDefault(r => r.Guid == guid);
        public View<T> CreateView() => new View<T>(this);
        public IEnumerator<T> GetEnumerator() => Session.Wiersze<T>().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class SubTable : IEnumerable
    {
        private readonly IEnumerable wiersze;
        public SubTable(IEnumerable wiersze) { this.wiersze = wiersze; }
        public bool IsEmpty => !wiersze.GetEnumerator().MoveNext();
        public IEnumerator GetEnumerator() => wiersze.GetEnumerator();
    }

    public class SubTable<T> : SubTable, IEnumerable<T> where T : Row
    {
        private readonly List<T> wiersze;
        public SubTable(IEnumerable<T> wiersze) : this(wiersze.ToList()) { }
        private SubTable(List<T> wiersze) : base(wiersze) { this.wiersze = wiersze; }
        public T GetNext() => wiersze.FirstOrDefault();
        public new IEnumerator<T> GetEnumerator() => wiersze.GetEnumerator();
    }

    /// <summary>A lookup by a key: searches the rows each time it is read.</summary>
    public class Indeks<K, R>
    {
        private readonly Func<K, R> szukaj;
        public Indeks(Func<K, R> szukaj) { this.szukaj = szukaj; }
        public R this[K klucz] => szukaj(klucz);
    }

    public class Indeks<K1, K2, R>
    {
        private readonly Func<K1, K2, R> szukaj;
        public Indeks(Func<K1, K2, R> szukaj) { this.szukaj = szukaj; }
        public R this[K1 klucz1, K2 klucz2] => szukaj(klucz1, klucz2);
    }

    public class View<T> : IEnumerable<T> where T : Row
    {
        private readonly IEnumerable<T> wiersze;
        internal View(IEnumerable<T> wiersze) { this.wiersze = wiersze; }
        public FieldCondition Condition { get; set; }
        public IEnumerator<T> GetEnumerator() => wiersze.Where(r => Condition == null || Condition.Spelnia(r)).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract class FieldCondition
    {
        internal abstract bool Spelnia(object row);

        public static FieldCondition operator &(FieldCondition a, FieldCondition b)
            => a == null ? b : b == null ? a : new And(a, b);

        private class And : FieldCondition
        {
            private readonly FieldCondition a, b;
            public And(FieldCondition a, FieldCondition b) { this.a = a; this.b = b; }
            internal override bool Spelnia(object row) => a.Spelnia(row) && b.Spelnia(row);
        }

        /// <summary>Keeps the rows whose named property reads as the given text.</summary>
        public class Equal : FieldCondition
        {
            private readonly string pole;
            private readonly object wartosc;
            public Equal(string pole, object wartosc) { this.pole = pole; this.wartosc = wartosc; }
            internal override bool Spelnia(object row)
                => Convert.ToString(row.GetType().GetProperty(pole)?.GetValue(row)) == Convert.ToString(wartosc);
        }
    }

    public class Context
    {
        public static readonly Context Empty = new Context(null);

        private readonly Dictionary<Type, object> obiekty = new Dictionary<Type, object>();

        private Context(Session session) { Session = session; }

        public Session Session { get; }

        public Context Clone(Session session)
        {
            var ctx = new Context(session);
            foreach (var o in obiekty) ctx.obiekty[o.Key] = o.Value;
            return ctx;
        }

        public void Set(object value) => obiekty[value.GetType()] = value;

        internal T Get<T>() => obiekty.TryGetValue(typeof(T), out var o) ? (T)o : default;

        /// <summary>Makes a worker of the given type on this context.</summary>
        public object CreateObject(object owner, Type type, object args) => Activator.CreateInstance(type, this);
    }

    public class ContextBase
    {
        private readonly Context context;
        public ContextBase(Context context) { this.context = context; }
        public Session Session => context.Session;
    }

    /// <summary>A log keeps its lines per log name; a new log of a name starts that name's lines anew.</summary>
    public class Log
    {
        private static readonly Dictionary<string, List<string>> logi = new Dictionary<string, List<string>>();
        private readonly List<string> linie = new List<string>();

        public Log(string name) : this(name, false) { }

        public Log(string name, bool show)
        {
            lock (logi) logi[name] = linie;
        }

        public void WriteLine(string text) => linie.Add(text);
        public void WriteLine(object value) => linie.Add(Convert.ToString(value));
        public void WriteLine(string format, params object[] args) => linie.Add(string.Format(format, args));

        public static IList<string> Lines(string name)
        {
            lock (logi) return logi.TryGetValue(name, out var l) ? l : new List<string>();
        }
    }

    public class NamedStream
    {
        private readonly byte[] data;
        /// <summary>
        /// The name is dropped here, whereas the host's NamedStream keeps the file name it is
        /// given.
        /// </summary>
        public NamedStream(string name, byte[] data) { this.data = data; }
        public Stream GetStream() => new MemoryStream(data, false);
    }
}

namespace Soneta.Business.UI
{
    public enum MessageBoxInformationType { Information, Warning, Error }

    public class MessageBoxInformation
    {
        public MessageBoxInformation(string caption) { Caption = caption; }
        public string Caption { get; }
        public string Text { get; set; }
        public MessageBoxInformationType Type { get; set; }
        public Func<object> OKHandler { get; set; }
    }

    public class QueryContextInformation
    {
    }
}
