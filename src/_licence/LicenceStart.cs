using Licencje;
using PriveTec.ImporterJPK.Utils;
using Soneta.Business;
using System;

namespace PriveTec.ImporterJPK._dodatek._licence
{
	/// <summary>
	/// Licence check of the add-on: the licence server is asked whether this add-on is licensed.
	/// </summary>
	public static class LicenceStart
	{
		public static string NazwaDodatku = "PridarexImportJPK";

		public static void CheckLicence(Context context)
		{
			if (!SerwerLicencji.CzyLicencjonowany(NazwaDodatku, Tools.Version))
			{
				throw new Exception("Brak licencji na dodatek Import PRIDAREX JPK (wersja " + Tools.Version + "). Skontaktuj się z dostawcą dodatku.");
			}
		}
	}
}
