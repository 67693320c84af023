using PriveTec.ImporterJPK._dodatek._config;
using PriveTec.ImporterJPK._dodatek._config.model;
using PriveTec.ImporterJPK._dodatek.model._Enova;
using Soneta.Business;

namespace PriveTec.ImporterJPK._dodatek._impPage
{
	/// <summary>
	/// Import page called by the host: imports the chosen JPK file with the settings of its
	/// parameters.
	/// </summary>
	public class PridarexImportJPK
	{
		/// <summary>
		/// The page's parameters are the settings context itself, with the settings snapshot of
		/// their session made when first read.
		/// </summary>
		public class ImportParams : _configEJPK
		{
			public ImportParams(Context context) : base(context)
			{
			}

			private UstawieniaEnova _prmsEnova = null;
			public UstawieniaEnova prmsEnova
			{
				get
				{
					if (_prmsEnova == null) _prmsEnova = new UstawieniaEnova(Session);
					return _prmsEnova;
				}
			}
		}

		public ImportParams Params { get; set; }

		public Session Session
		{
			get { return Params.Session; }
		}

		public object Importuj(NamedStream plik)
		{
			var import = new PridarexImportXmlJPK(this);
			import.WczytajXml(plik);
			var info = import.ReadXml(plik);
			if (info != null) return info;

			var stats = new ImportJPKImportStat();
			import.Save(stats, import.importLog);
			return stats.GetMessageBoxInformation();
		}
	}
}
