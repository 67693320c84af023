// Plain stand-in of the host ERP's value types (Soneta.Types); it is not the host.
using System;
using System.Globalization;

namespace Soneta.Types
{
    /// <summary>An amount in a currency. Values of one symbol add; a zero of any symbol adds to anything.</summary>
    public struct Currency
    {
        public static readonly Currency Zero = new Currency(0m, null);

        public Currency(decimal value, string symbol) { Value = value; Symbol = symbol; }
        public Currency(double value, string symbol) : this((decimal)value, symbol) { }

        public decimal Value { get; }
        public string Symbol { get; }

        public static Currency operator +(Currency a, Currency b)
        {
            if (a.Value == 0) return new Currency(b.Value, b.Symbol ?? a.Symbol);
            if (b.Value == 0) return new Currency(a.Value, a.Symbol ?? b.Symbol);
            if (a.Symbol != b.Symbol) throw new InvalidOperationException("Nie można dodać kwot w walutach " + a.Symbol + " i " + b.Symbol + ".");
            return new Currency(a.Value + b.Value, a.Symbol);
        }

        public static explicit operator Currency(decimal value) => new Currency(value, null);

        public static bool operator ==(Currency a, Currency b)
            => a.Value == b.Value && (a.Symbol == null || b.Symbol == null || a.Symbol == b.Symbol);
        public static bool operator !=(Currency a, Currency b) => !(a == b);
        public static bool operator >(Currency a, Currency b) => a.Value > b.Value;
        public static bool operator <(Currency a, Currency b) => a.Value < b.Value;

        public override bool Equals(object obj) => obj is Currency c && this == c;
        public override int GetHashCode() => Value.GetHashCode();
    }

    /// <summary>A day; Empty for none.</summary>
    public struct Date
    {
        public static readonly Date Empty = new Date();

        private readonly DateTime dzien;

        public Date(int year, int month, int day) { dzien = new DateTime(year, month, day); }
        private Date(DateTime dzien) { this.dzien = dzien.Date; }

        public static Date Parse(string text, IFormatProvider provider) => new Date(DateTime.Parse(text, provider));

        public Date AddDays(int days) => new Date(dzien.AddDays(days));

        public static bool operator ==(Date a, Date b) => a.dzien == b.dzien;
        public static bool operator !=(Date a, Date b) => a.dzien != b.dzien;
        public static bool operator <=(Date a, Date b) => a.dzien <= b.dzien;
        public static bool operator >=(Date a, Date b) => a.dzien >= b.dzien;

        public override bool Equals(object obj) => obj is Date d && this == d;
        public override int GetHashCode() => dzien.GetHashCode();
        public override string ToString() => this == Empty ? "" : dzien.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
    }

    public struct FromTo
    {
    }

    public struct Percent
    {
        public Percent(decimal value) { Value = value; }
        public decimal Value { get; }
    }
}

namespace Soneta.Tools
{
    public static class StringExtensions
    {
        public static bool IsNullOrEmpty(this string text) => string.IsNullOrEmpty(text);
    }
}
