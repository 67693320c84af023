/*
 * Splits free-text postal addresses into postal code, post town, town, street, house number and
 * flat number. The constructor splits the text on commas and newlines and looks for the first part
 * holding a postal code in one of three forms. Text before that code is gathered as street
 * candidates. Only the first candidate goes to ParseUlicaNumer, which cuts off the trailing
 * number. The town is finally filled from the post town.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace PriveTec.ImporterJPK._dodatek.model
{
	public class AdresE
	{
		public string kodPocztowy { get; set; } = "";
		public string miastoPoczta { get; set; } = "";
		public string miasto { get; set; } = "";

		public string ulica { get; set; } = "";
		public string nrDomu { get; set; } = "";
		public string nrLokalu { get; set; } = "";

		private static Regex rxKod = new Regex(@"\d\d\-\d\d\d");
		private static Regex rxUl = new Regex(@"UL\.|OS\.|PL\.|AL\.");
		private static Regex rxNum = new Regex(@"[1-9]([0-9]*[a-zA-Z]?)?(/[1-9]([0-9]*[a-zA-Z]?)?)?", RegexOptions.RightToLeft);

		/// <summary>
		/// Null or empty input leaves every field as an empty string.
		/// </summary>
		public AdresE(string stringAdres)
		{
            
			kodPocztowy = "";
			miastoPoczta = "";
			miasto = "";

			ulica = "";
			nrDomu = "";
			nrLokalu = "";

			if (string.IsNullOrEmpty(stringAdres))
				return;

			List<string> lOdciete = new List<string>();
			List<string> lPoOdcieciu = new List<string>();

			// Newlines count as separators, so multi-line and comma-separated addresses split
			// alike. Parts that are blank after trimming are dropped.
			string stringUpdated = stringAdres.Replace("\n", ",");

			bool pierwszeZnalezione = false;
            

			string[] textSplit = stringUpdated.Split(new char[]{ ','});
			foreach (string czesc in textSplit)
			{
				string czescPrzycieta = czesc.TrimStart().TrimEnd();
				if (czescPrzycieta != "")
				{
					lOdciete.Add(czescPrzycieta);
				}
			}

			Regex rx1 = new Regex(@"\d{2}-\d{3}");
			Regex rx2 = new Regex(@"\d{2} - \d{3}");
			Regex rx3 = new Regex(@"\d{5}");

            
			// The flag is checked before the search, so the part holding the postal code is not
			// added whole. The parts before it, the text before the code and every later part go
			// in.
			foreach (string adresPar in lOdciete)
			{

				if (pierwszeZnalezione)
				{
					lPoOdcieciu.Add(adresPar);
				}

				// The hyphenated form is tried first. For example, part "Abc 1 12-345 Xyz" gives
				// code "12-345", street candidate "Abc 1 " and post town "Xyz".
				if (string.IsNullOrEmpty(this.kodPocztowy))
				{
					foreach (Match m in rx1.Matches(adresPar))
					{
						kodPocztowy = m.Value;
						int index = adresPar.IndexOf(kodPocztowy, 0);
						if (index > 0)
						{
							lPoOdcieciu.Add(adresPar.Substring(0, index));
						}

						string poczta = adresPar.Substring(index);

						miastoPoczta = poczta.Replace(kodPocztowy, "").TrimStart(new char[]{ ' ', ',', '.' });
						miastoPoczta = miastoPoczta.TrimEnd(new char[]{ ' ', ',' });

						pierwszeZnalezione = true;
						break;
					}
				}

				if (string.IsNullOrEmpty(this.kodPocztowy))
				{
					// The spaced form is tried only when rx1 found nothing. All other text in the
					// part, before or after the code, becomes the post town, and the code keeps
					// its spaces.
					foreach (Match m in rx2.Matches(adresPar))
					{
						this.kodPocztowy = m.Value;
						this.miastoPoczta = adresPar.Replace(this.kodPocztowy, "").TrimStart(new char[] { ' ', ',', '.' });
						this.miastoPoczta = this.miastoPoczta.TrimEnd(new char[] { ' ', ',' });

						pierwszeZnalezione = true;
						break;
					}
				}

				if (string.IsNullOrEmpty(this.kodPocztowy))
				{
					// Five bare digits are tried last, and the code is rewritten with " - " after
					// two digits, so 12345 becomes "12 - 345". Text before the digits is kept as a
					// street candidate, and text after them becomes the post town.
					foreach (Match m in rx3.Matches(adresPar))
					{
						kodPocztowy = m.Value.Insert(2, " - ");
						string[] splitArr = adresPar.Replace(m.Value, ";").Split(';');
						miastoPoczta = splitArr.LastOrDefault().Trim();
						if (splitArr[0] != "")
						{
							lPoOdcieciu.Add(splitArr[0]);
						}

						pierwszeZnalezione = true;
						break;
					}
				}

				// Until a code is found, each whole part is kept as a street candidate.
				if (!pierwszeZnalezione)
				{
					lPoOdcieciu.Add(adresPar);
				}
			}

			// Without a postal code no part is taken as the street.
			if (!pierwszeZnalezione)
			{
				lPoOdcieciu.Clear();
			}

			// -----------------------

			Regex rxUl = new Regex(@"UL\.|OS\.|PL\.|AL\.");
			Regex rx1U = new Regex(@"^UL|^OS|^PL|^AL");

			pierwszeZnalezione = false;

			// Only the first candidate is ever parsed, because every path through the body ends
			// the loop after one ParseUlicaNumer call.
			foreach (string adresPar in lPoOdcieciu)
			{
				foreach (Match m in rxUl.Matches(adresPar.ToUpper()))
				{
					this.ParseUlicaNumer(adresPar);
					pierwszeZnalezione = true;
					break;
				}

				if (!pierwszeZnalezione)
				{
					foreach (Match m in rx1U.Matches(adresPar.ToUpper()))
					{
						this.ParseUlicaNumer(adresPar);
						pierwszeZnalezione = true;
						break;
					}
				}

				if (!pierwszeZnalezione)
				{
					this.ParseUlicaNumer(adresPar);
					pierwszeZnalezione = true;
					break;
				}

				if (pierwszeZnalezione)
				{
					break;
				}
			}

			// miasto is assigned nowhere else in this class, so it takes the post town's value
			// here.
			if (this.miasto == "")
			{
				this.miasto = this.miastoPoczta;
			}
		}

		/// <summary>
		/// Because rxNum runs right to left, the last number-like token is taken. For example, "Abc
		/// 12/3a" gives street "Abc ", then house "12" and flat "3a".
		/// </summary>
		private void ParseUlicaNumer(string ulica_numer)
		{
			if (ulica_numer == null || ulica_numer == "")
			{
				this.ulica = "";
				this.nrDomu = "";
				this.nrLokalu = "";
			}
			else
			{
				ulica_numer = ulica_numer.Trim();

				Match m = rxNum.Match(ulica_numer);

				string numerDomu = "";
				string ulica;

				if (!m.Success)
				{
					ulica = ulica_numer;
				}
				else
				{
					ulica = Left(ulica_numer, m.Index);
					numerDomu = ulica_numer.Substring(m.Index);
				}

				// Only a leading "ul." is removed, in any letter case; other prefixes such as
				// "os." stay in the street.
				if (ulica.ToLower().StartsWith("ul."))
					ulica = ulica.Substring(3).Trim();

				// Lengths are capped at 65 characters for the street, 9 for the house number and
				// 10 for the flat number.
				this.ulica = Left(ulica, 65);

				// Without a slash the whole number is the house number, and nrLokalu keeps its
				// earlier value.
				int p = numerDomu.IndexOf("/");
				if (p < 0)
				{
					nrDomu = Left(numerDomu, 9);
				}
				else
				{
                    
					nrDomu = Left(numerDomu.Substring(0, p), 9);
					nrLokalu = Left(numerDomu.Substring(p + 1), 10);
				}
			}
		}

		/// <summary>
		/// Returns null, or any string of c characters or fewer, unchanged; otherwise it returns
		/// the first c characters.
		/// </summary>
		public static string Left(string ss, int c)
		{
			if (ss == null || ss.Length <= c)
				return ss;
			return ss.Substring(0, c);
		}
	}

}
