/*
 * Produces display strings for a version, an update stamp and a credit line. The version is read
 * from the file metadata of the running assembly. Both update strings come from one formatter that
 * works from a fixed date.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using PriveTec.ImporterJPK.Utils;

namespace PriveTec.ImporterJPK._dodatek._config.model
{
	public class InfoCompilation
	{
		public string Wersja
		{
			get
			{
				return this.PobierWersje();
			}
		}
		public string Aktualizacja
		{
			get
			{
				return InfoCompilation.PobierzDateKompilacji(false);
			}
		}
		public static string WersjaDzien
		{
			get
			{
				return InfoCompilation.PobierzDateKompilacji(true);
			}
		}
		public string Copyright
		{
			get
			{
				return this.PobierzCopyright();
			}
		}
        
		/// <summary>
		/// With OnlyNumber true this returns eight digits, as year, month and day with no
		/// separators. Otherwise it returns the labelled yyyy-MM-dd HH:mm text. The two static
		/// getters above differ only in this flag.
		/// </summary>
		private static string PobierzDateKompilacji(bool OnlyNumber = false)
		{
			DateTime dataAktualizacji = new DateTime(2025, 1, 25);
			string dane = "Aktualizacja: " + dataAktualizacji.Year.ToString("0000") + "-" + dataAktualizacji.Month.ToString("00") + "-" + dataAktualizacji.Day.ToString("00");
			dane = dane + " " + dataAktualizacji.Hour.ToString("00") + ":" + dataAktualizacji.Minute.ToString("00");
			string cyfryDaty = dataAktualizacji.Year.ToString("0000") + dataAktualizacji.Month.ToString("00") + dataAktualizacji.Day.ToString("00");
			if (OnlyNumber)
			{
				return cyfryDaty;
			}
			return dane;
		}
        
		private string PobierzCopyright()
		{
			return "created by PRIDAREX 2025";
		}
        
		private string PobierWersje()
		{
			// ProductVersion is read from the file found at the executing assembly's Location, so
			// the text shows the file's version resource after the label.
			return "Wersja: " + FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion;
		}
	}
}
