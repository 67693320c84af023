/*
 * Stores and reads this add-on's import settings as attributes in the session's configuration
 * tree, one named attribute per setting, all under a fixed node and leaf. Each public property
 * pairs a static key string with a static default. The getter returns the default when nothing is
 * stored, and the setter writes the value in its own committed transaction. Properties of type
 * DefinicjaDokumentu, SposobZaplaty and Kontrahent keep only a symbol or Guid in configuration and
 * resolve the object through the session's modules. The list methods build filtered views of
 * document definitions to choose from. Creating an instance runs the licence check first.
 */
using PriveTec.ImporterJPK._dodatek._config.model;
using PriveTec.ImporterJPK._dodatek._licence;
using static PriveTec.ImporterJPK.Utils.Tools;
using Soneta.Business;
using Soneta.Config;
using Soneta.Core;
using Soneta.CRM;
using Soneta.Kasa;
using System;
using System.Reflection;

namespace PriveTec.ImporterJPK._dodatek._config
{	
	/// <summary>
	/// Session-bound settings object. Its instance properties route through the private GetValue
	/// and SetValue wrappers, so every read and write goes to the configuration of this object's
	/// Session.
	/// </summary>
	public class _configEJPK : ContextBase
	{
		/// <summary>
		/// Created in the constructor, so it is non-null after construction unless a caller assigns
		/// null.
		/// </summary>
		public InfoCompilation info { get; set; }
		public _configEJPK(Context context)
			:
			base(context)
		{
			// The base constructor has already bound the context, so the licence check that
			// follows receives the same context this object will use for its Session.
			info = new InfoCompilation();
			LicenceStart.CheckLicence(context);
		}
		public NamedStream Logo
		{
			get
			{
				// Reads an embedded image from this assembly. When no resource has that name, the
				// getter returns null rather than throwing.
				var assembly = Assembly.GetExecutingAssembly();
				string resourceName = "enova365.PridarexImporterJPK.Resources.logo3.png";
				using (var stream = assembly.GetManifestResourceStream(resourceName))
				{
					if (stream == null) return null;
					// The buffer is sized from stream.Length, which assumes the manifest resource
					// stream reports its length. The whole image goes into one byte array, which
					// NamedStream wraps under the resource name.
					byte[] bytes = new byte[stream.Length];
					stream.Read(bytes, 0, bytes.Length);
					return new NamedStream(resourceName, bytes);
				}
			}
		}

		#region konfigurowalne listy dokumentów
		/// <summary>
		/// Every setting is an attribute of the leaf LeafConfigS under root node NodeConfigS. The
		/// static key strings below are the attribute names. Changing a key means a value saved
		/// under the old name is no longer read, and the default comes back. Two properties sharing
		/// a key would overwrite each other.
		/// </summary>
		private static string NodeConfigS = "PridarexImportJPK";
		private static string LeafConfigS = "Ustawienia";
		//deklaracje konfiguracji
		public static string nazwadefDokZR_conf = "defDokZR";
		public static string nazwadefDokZUE_conf = "defDokZUE";
		public static string nazwadefDokSPT_conf = "defDokSPT";
		public static string nazwadefDokSPTUE_conf = "defDokSPTUE";
		/// <summary>
		/// Keys for the correction-document definitions; the purchase and sales corrections each
		/// get their own stored symbol.
		/// </summary>
		public static string nazwadefDokZRK_conf = "defDokZRK"; //korekta zakupu
		public static string nazwadefDokSPTK_conf = "defDokSPTK"; //korekta sprzedaży
		public static string nazwacbDokZR_conf = "cbDokZR";
		public static string nazwacbDokSPT_conf = "cbDokSPT";
		public static string nazwaPlatnoscKontrahenta = "platnoscKontrahenta";
		public static string nazwaNiestandardowyKonwerter = "NiestandardowyKonwerter";
		public static string nazwaDomyslnaPlatnosc = "nazwaDomyslnaPlatnosc";
		//---------opisy dokumentów
		public static string nazwaOpisDokZR_conf = "OpisDokZR";
		public static string nazwaOpisDokZUE_conf = "OpisDokZUE";
		public static string nazwaOpisDokSPT_conf = "OpisDokSPT";
		public static string nazwaOpisDokSPTUE_conf = "OpisDokSPTUE";
		public static string nazwaOpisDokZRK_conf = "OpisDokZRK";
		public static string nazwaOpisDokSPTK_conf = "OpisDokSPTK";
		/// <summary>
		/// Key for whether counterparties are handled by the standard NIP path. The next key
		/// controls splitting of counterparties that have no NIP.
		/// </summary>
		public static string nazwaStandardNIPKontrahenci = "StandardNIPKontrahenci";
		public static string nazwaCzyRozdzielacKontrahentowBezNipu = "nazwaCzyRozdzielacKontrahentowBezNipu";
		// nazwa konfiguracji z Nr Dokumentu - bez nipu ////
		public static string nazwadefDokZR_confBezNipu = "nazwadefDokZRBezNipu";
		/// <summary>
		/// Keys for the variants used when a counterparty has no NIP. These are stored separately
		/// from the NIP-based keys above, so both sets can point to different definitions and
		/// descriptions.
		/// </summary>
		public static string nazwadefDokZRK_confBezNipu = "nazwadefDokZRKBezNipu";
		public static string nazwaOpisDokZR_confBezNipu = "nazwaOpisDokZRBezNipu";
		public static string nazwaOpisDokZRK_confBezNipu = "nazwaOpisDokZRKBezNipu";
        public static string nazwaOpisDokSPT_confBezNipu = "nazwaOpisDokSPTBezNipu";
        public static string nazwaOpisDokSPTK_confBezNipu = "nazwaOpisDokSPTKBezNipu";
        public static string nazwadefDokSPT_confBezNipu = "nazwadefDokSPTBezNipu";
		public static string nazwadefDokSPTK_confBezNipu = "nazwadefDokSPTKBezNipu";
		// nazwa konfiguracji - GUS BIR
		public static string nazwaGusBirEnable_conf = "nazwaGusBirEnable";
		//kwoty z podsumowania JPK_FA (w nagłówku)
		public static string nazwaKwotyZPodsumowaniaJPK_FA_conf = "nazwaKwotyZPodsumowaniaJPK_FA";
		//procedura WNT
		public static string nazwaProceduraWNT_conf = "ProceduraWNT";
		//procedura WDT
		public static string nazwaProceduraWDT_conf = "ProceduraWDT";

		/// <summary>
		/// Each of these three keys backs a single bool property further down.
		/// </summary>
		public static string nazwaProceduraPodzielVAT_conf = "PodzielVAT";

		public static string nazwaPusteDokumenty_conf = "PusteDokumenty";

		public static string nazwaStawkaVatPLN_conf = "StawkaVatPLN";

		#region daty operacji dla dok
		/// <summary>
		/// Each date key holds an int that is cast to DataOperacjiEnum, chosen per date field of
		/// the created document.
		/// </summary>
		public static string nazwacDataWplywu = "nazwacDataWplywu";
		public static string nazwacDataDokumentu = "nazwacDataDokumentu";
		public static string nazwacDataOperacji = "nazwacDataOperacji";
		public static string nazwacDataEwidencji = "nazwacDataEwidencji";
		public static string nazwacDataKurs = "nazwacDataKurs";
		#endregion
		//deklaracje domyslnych wartości
		public static string defaultdefDokZR_conf = "ZR";
		/// <summary>
		/// Default definition symbols, used when no symbol has been saved yet.
		/// </summary>
		public static string defaultdefDokZUE_conf = "ZUE";
		public static string defaultdefDokSPT_conf = "SPT";
		public static string defaultdefDokSPTUE_conf = "SPTUE";
		/// <summary>
		/// The correction defaults reuse the base symbols. With nothing stored, defDokZRK_conf
		/// returns "ZR" just as defDokZR_conf does, so corrections and regular purchases resolve to
		/// the same definition until changed.
		/// </summary>
		public static string defaultdefDokZRK_conf = "ZR"; //korekta
		public static string defaultdefDokSPTK_conf = "SPT"; //korekta
		public static bool defaultcbDokZR = false;
		public static bool defaultcbDokSPT = false;

		/// <summary>
		/// Default payment-method choice; PokazPlatnosc is true exactly when the stored value
		/// equals this member.
		/// </summary>
		public static MetodaPlatnoscPridarex defaultPlatnoscKontr = MetodaPlatnoscPridarex.PłatnośćDomyślna;
		/// <summary>
		/// Fallback Guid for the default payment type. The same Gotówka constant is also used when
		/// looking up the stored Guid fails.
		/// </summary>
		public static Guid defaultDomyslnaPlatnosc = SposobZaplaty.Gotówka;
		//---------opisy dokumentów
		public static string defaultOpisDokZR_conf = "zakup";
		public static string defaultOpisDokZUE_conf = "zakup WNT";
		public static string defaultOpisDokSPT_conf = "sprzedaż";
		public static string defaultOpisDokSPTUE_conf = "sprzedaż WDT";
		/// <summary>
		/// Default description texts, returned as stored strings when no description has been
		/// saved.
		/// </summary>
		public static string defaultOpisDokZRK_conf = "koretka zakupu";
		public static string defaultOpisDokSPTK_conf = "korekta sprzedaży";
		/// <summary>
		/// Only the standard NIP handling defaults to true; the other two switches start off.
		/// </summary>
		public static bool defaultStandardNIPKontrahenci = true;
		public static bool defaultCzyRozdzielacKontrahentowBezNipu = false;
		public static bool defaultNiestandardowyKonwerter = false;
		//------ deklaracje domyślnych wartości dla config - bez nipu ////
		public static string defaultdefDokZR_confBezNipu = "ZR";
		public static string defaultdefDokZRK_confBezNipu = "ZR"; //korekta
		public static string defaultOpisDokZR_confBezNipu = "zakup";
		public static string defaultOpisDokZRK_confBezNipu = "koretka zakupu";
        public static string defaultOpisDokSPT_confBezNipu = "sprzedaż";
        public static string defaultOpisDokSPTK_confBezNipu = "korekta sprzedaży";
        public static string defaultdefDokSPT_confBezNipu = "SPT";
		public static string defaultdefDokSPTK_confBezNipu = "SPT"; //korekta
		// deklaracja domyślnej wartości GusBirEnable
		public static bool defaultGusBirEnable_conf = false;

		/// <summary>
		/// Of the feature switches below, only reading amounts from the JPK_FA summary defaults to
		/// on.
		/// </summary>
		public static bool defaultKwotyZPodsumowaniaJPK_FA_conf = true;
		public static bool defaultProceduraWNT_conf = false;
		public static bool defaultProceduraWDT_conf = false;
		public static bool defaultProceduraPodzielVAT_conf = false;
		public static bool defaultPusteDokumenty_conf = false;
		public static bool defaultStawkaVatPLN_conf = false;

		/// <summary>
		/// Defaults per date field. With nothing stored, the receipt, document and exchange-rate
		/// dates follow DataDokumentu, while the operation and registration dates follow
		/// DataOperacji.
		/// </summary>
		public static DataOperacjiEnum defaultcDataWplywu = DataOperacjiEnum.DataDokumentu;
		public static DataOperacjiEnum defaultcDataDokumentu = DataOperacjiEnum.DataDokumentu;
		public static DataOperacjiEnum defaultcDataOperacji = DataOperacjiEnum.DataOperacji;
		public static DataOperacjiEnum defaultcDataEwidencji = DataOperacjiEnum.DataOperacji;
		public static DataOperacjiEnum defaultcDataKurs = DataOperacjiEnum.DataDokumentu;

		/// <summary>
		/// Default for the fixed-counterparty switch.
		/// </summary>
		public static bool defaultStalyKontrahentBool = false;
		#region daty operacji
		/// <summary>
		/// Enum settings are stored as AttributeType.Int and read back through GetValue&lt;int&gt;.
		/// The int is then cast to the enum, so the numeric values of DataOperacjiEnum members must
		/// stay stable. For example, with nothing stored, (int)DataDokumentu is returned and cast
		/// back to DataDokumentu.
		/// </summary>
		public DataOperacjiEnum cDataWplywu
		{
			get { return (DataOperacjiEnum)GetValue<int>(nazwacDataWplywu, (int)defaultcDataWplywu); }
			set
			{
				SetValue<int>(nazwacDataWplywu, (int)value, AttributeType.Int);
			}
		}
		public DataOperacjiEnum cDataDokumentu
		{
			get { return (DataOperacjiEnum)GetValue<int>(nazwacDataDokumentu, (int)defaultcDataDokumentu); }
			set
			{
				SetValue<int>(nazwacDataDokumentu, (int)value, AttributeType.Int);
			}
		}

		public DataOperacjiEnum cDataOperacji
		{
			get { return (DataOperacjiEnum)GetValue<int>(nazwacDataOperacji, (int)defaultcDataOperacji); }
			set
			{
				SetValue<int>(nazwacDataOperacji, (int)value, AttributeType.Int);
			}
		}

		public DataOperacjiEnum cDataEwidencji
		{
			get { return (DataOperacjiEnum)GetValue<int>(nazwacDataEwidencji, (int)defaultcDataEwidencji); }
			set
			{
				SetValue<int>(nazwacDataEwidencji, (int)value, AttributeType.Int);
			}
		}

		public DataOperacjiEnum cDataKurs
		{
			get {
				// A C# cast from int to an enum does not check that the value is a defined member.
				// Any stored number is therefore returned as-is, and the catch below is reached
				// only by an exception thrown inside the try.
				int value= GetValue<int>(nazwacDataKurs, (int)defaultcDataKurs);
				try
				{
					return (DataOperacjiEnum)value;
				}
				catch
				{
					return defaultcDataKurs;
				}
			}
			set
			{
				SetValue<int>(nazwacDataKurs, (int)value, AttributeType.Int);
			}
		}
		#endregion

		/// <summary>
		/// Bool settings follow one pattern: a read with a static default, and a write as
		/// AttributeType.Bool. The AttributeType given on write must match the T used on read, or
		/// the cast in GetValue throws.
		/// </summary>
		public bool StawkaVatPLN
		{
			get { return GetValue<bool>(nazwaStawkaVatPLN_conf, defaultStawkaVatPLN_conf); }
			set
			{
				SetValue<bool>(nazwaStawkaVatPLN_conf, value, AttributeType.Bool);
			}
		}

		public bool ProceduraPodzielVAT
		{
			get { return GetValue<bool>(nazwaProceduraPodzielVAT_conf, defaultProceduraPodzielVAT_conf); }
			set
			{
				SetValue<bool>(nazwaProceduraPodzielVAT_conf, value, AttributeType.Bool);
			}
		}

		public bool ProceduraWNT
		{
			get { return GetValue<bool>(nazwaProceduraWNT_conf, defaultProceduraWNT_conf); }
			set
			{
				SetValue<bool>(nazwaProceduraWNT_conf, value, AttributeType.Bool);
			}
		}
		
		public bool ProceduraWDT
		{
			get{ return GetValue<bool>(nazwaProceduraWDT_conf, defaultProceduraWDT_conf); }
			set
			{
				SetValue<bool>(nazwaProceduraWDT_conf, value, AttributeType.Bool);
			}
		}
		
		public bool PusteDokumenty
		{
			get { return GetValue<bool>(nazwaPusteDokumenty_conf, defaultPusteDokumenty_conf); }
			set
			{
				SetValue<bool>(nazwaPusteDokumenty_conf, value, AttributeType.Bool);
			}
		}

		public bool NiestandardowyKonwerter
		{
			get{ return GetValue<bool>(nazwaNiestandardowyKonwerter, defaultNiestandardowyKonwerter); }
			set
			{
				SetValue<bool>(nazwaNiestandardowyKonwerter, value, AttributeType.Bool);
			}
		}


		public bool StandardNIPKontrahenci
		{
			get { return GetValue<bool>(nazwaStandardNIPKontrahenci, defaultStandardNIPKontrahenci); }
			set
			{
				SetValue<bool>(nazwaStandardNIPKontrahenci, value, AttributeType.Bool);
			}
		}

		/// <summary>
		/// Description texts are stored as AttributeType.String; with nothing stored, the matching
		/// default text is returned.
		/// </summary>
		public string OpisSprzedaz
		{
			get { return GetValue<string>(nazwaOpisDokSPT_conf, defaultOpisDokSPT_conf); }
			set
			{
				SetValue<string>(nazwaOpisDokSPT_conf, value, AttributeType.String);
			}
		}

		public string OpisSprzedazK
		{
			get { return GetValue<string>(nazwaOpisDokSPTK_conf, defaultOpisDokSPTK_conf); }
			set
			{
				SetValue<string>(nazwaOpisDokSPTK_conf, value, AttributeType.String);
			}
		}

		public string OpisSprzedazBezNipu
		{
			get { return GetValue<string>(nazwaOpisDokSPT_confBezNipu, defaultOpisDokSPT_confBezNipu); }
			set
			{
				SetValue<string>(nazwaOpisDokSPT_confBezNipu, value, AttributeType.String);
			}
		}

		public string OpisSprzedazKBezNipu
		{
			get { return GetValue<string>(nazwaOpisDokSPTK_confBezNipu, defaultOpisDokSPTK_confBezNipu); }
			set
			{
				SetValue<string>(nazwaOpisDokSPTK_confBezNipu, value, AttributeType.String);
			}
		}

		public string OpisSprzedazSPTUE
		{
			get { return GetValue<string>(nazwaOpisDokSPTUE_conf, defaultOpisDokSPTUE_conf); }
			set
			{
				SetValue<string>(nazwaOpisDokSPTUE_conf, value, AttributeType.String);
			}
		}

		public string OpisZakup
		{
			get { return GetValue<string>(nazwaOpisDokZR_conf, defaultOpisDokZR_conf); }
			set
			{
				SetValue<string>(nazwaOpisDokZR_conf, value, AttributeType.String);
			}
		}

		public string OpisZakupZUE
		{
			get { return GetValue<string>(nazwaOpisDokZUE_conf, defaultOpisDokZUE_conf); }
			set
			{
				SetValue<string>(nazwaOpisDokZUE_conf, value, AttributeType.String);
			}
		}

		public string OpisZakupK
		{
			get { return GetValue<string>(nazwaOpisDokZRK_conf, defaultOpisDokZRK_conf); }
			set
			{
				SetValue<string>(nazwaOpisDokZRK_conf, value, AttributeType.String);
			}
		}

		public string OpisZakupBezNipu
		{
			get { return GetValue<string>(nazwaOpisDokZR_confBezNipu, defaultOpisDokZR_confBezNipu); }
			set
			{
				SetValue<string>(nazwaOpisDokZR_confBezNipu, value, AttributeType.String);
			}
		}
		public string OpisZakupKBezNipu
		{
			get { return GetValue<string>(nazwaOpisDokZRK_confBezNipu, defaultOpisDokZRK_confBezNipu); }
			set
			{
				SetValue<string>(nazwaOpisDokZRK_confBezNipu, value, AttributeType.String);
			}
		}

		public bool cbDokSPT
		{
			get { return GetValue<bool>(nazwacbDokSPT_conf, defaultcbDokSPT); }
			set
			{
				SetValue<bool>(nazwacbDokSPT_conf, value, AttributeType.Bool);
			}
		}

		public bool cbDokZR
		{
			get { return GetValue<bool>(nazwacbDokZR_conf, defaultcbDokSPT); }
			set
			{
				SetValue<bool>(nazwacbDokZR_conf, value, AttributeType.Bool);
			}
		}

		/// <summary>
		/// Holds only the symbol of a document definition. The DefinicjaZakup property resolves
		/// this symbol into the definition object.
		/// </summary>
		public string defDokZR_conf
		{
			get { return GetValue<string>(nazwadefDokZR_conf, defaultdefDokZR_conf); }
			set
			{
				SetValue<string>(nazwadefDokZR_conf, value, AttributeType.String);
			}
		}

		public string defDokZUE_conf
		{
			get { return GetValue<string>(nazwadefDokZUE_conf, defaultdefDokZUE_conf); }
			set
			{
				SetValue<string>(nazwadefDokZUE_conf, value, AttributeType.String);
			}
		}

		public string defDokZRK_conf
		{
			get { return GetValue<string>(nazwadefDokZRK_conf, defaultdefDokZRK_conf); }
			set
			{
				SetValue<string>(nazwadefDokZRK_conf, value, AttributeType.String);
			}
		}

		/// <summary>
		/// Cache for the resolved definition. After a successful lookup it is not refreshed, so
		/// changing defDokZUE_conf directly does not affect this instance until the field is null
		/// again.
		/// </summary>
		private DefinicjaDokumentu _definicjaZakupZUE = null;
		public DefinicjaDokumentu DefinicjaZakupZUE
		{
			get
			{
				if (_definicjaZakupZUE == null)
				{
					try
					{
						// Looks up the definition by its stored symbol. Any exception, for example
						// from an unknown symbol, is swallowed and leaves null, so the next get
						// tries again.
						_definicjaZakupZUE = CoreModule.GetInstance(Session).DefDokumentow.WgSymbolu[defDokZUE_conf];
					}
					catch
					{
						_definicjaZakupZUE = null;
					}
				}
				return _definicjaZakupZUE;
			}
			set
			{
				_definicjaZakupZUE = value;
				// Setting null clears only the cache and leaves the stored symbol, so the next get
				// resolves the previously saved definition again. A non-null value persists its
				// Symbol.
				if (_definicjaZakupZUE != null)
				{
					defDokZUE_conf = _definicjaZakupZUE.Symbol;
				}
			}
		}
		/// <summary>
		/// Offers the same purchase list as the other purchase pickers.
		/// </summary>
		public object GetListDefinicjaZakupZUE()
		{
			return ListDefinicjaZakup();
		}
		public object ListDefinicjaZakup()
		{
			var co = CoreModule.GetInstance(Session);
			var View = co.DefDokumentow.CreateView();
			// Narrows the view of all document definitions to those whose Typ field equals the
			// text "Zakup ewidencja". Every purchase picker, including the correction and no-NIP
			// ones, delegates here.
			View.Condition &= new FieldCondition.Equal("Typ", "Zakup ewidencja");
			return View;
		}
		private DefinicjaDokumentu _definicjaZakup = null;
		public DefinicjaDokumentu DefinicjaZakup
		{
			get
			{
				if (_definicjaZakup == null)
				{
					try
					{
						_definicjaZakup = CoreModule.GetInstance(Session).DefDokumentow.WgSymbolu[defDokZR_conf];
					}
					catch
					{
						_definicjaZakup = null;
					}
				}
				return _definicjaZakup;
			}
			set
			{
				_definicjaZakup = value;
				if (_definicjaZakup != null)
				{
					defDokZR_conf = _definicjaZakup.Symbol;
				}
			}
		}
		public object GetListDefinicjaZakup()
		{
			return ListDefinicjaZakup();
		}

		/// <summary>
		/// Purchase-correction definition, resolved and cached the same way from defDokZRK_conf.
		/// </summary>
		private DefinicjaDokumentu _definicjaZakupK = null;
		public DefinicjaDokumentu DefinicjaZakupK
		{
			get
			{
				if (_definicjaZakupK == null)
				{
					try
					{
						_definicjaZakupK = CoreModule.GetInstance(Session).DefDokumentow.WgSymbolu[defDokZRK_conf];
					}
					catch
					{
						_definicjaZakupK = null;
					}
				}
				return _definicjaZakupK;
			}
			set
			{
				_definicjaZakupK = value;
				if (_definicjaZakupK != null)
				{
					defDokZRK_conf = _definicjaZakupK.Symbol;
				}
			}
		}
		public object GetListDefinicjaZakupK()
		{
			return ListDefinicjaZakup();
		}
		// Konfiguracja z nr dokumentu - zakup /////
		public string defDokZR_confBezNipu
		{
			get { return GetValue<string>(nazwadefDokZR_confBezNipu, defaultdefDokZR_confBezNipu); }
			set
			{
				SetValue<string>(nazwadefDokZR_confBezNipu, value, AttributeType.String);
			}
		}

		public string defDokZRK_confBezNipu
		{
			get { return GetValue<string>(nazwadefDokZRK_confBezNipu, defaultdefDokZRK_confBezNipu); }
			set
			{
				SetValue<string>(nazwadefDokZRK_confBezNipu, value, AttributeType.String);
			}
		}

		private DefinicjaDokumentu _definicjaZakupBezNipu = null;
		/// <summary>
		/// Definition for purchases without NIP. It resolves from its own stored symbol, which
		/// defaults to "ZR", the same as the NIP-based one.
		/// </summary>
		public DefinicjaDokumentu DefinicjaZakupBezNipu
		{
			get
			{
				if (_definicjaZakupBezNipu == null)
				{
					try
					{
						_definicjaZakupBezNipu = CoreModule.GetInstance(Session).DefDokumentow.WgSymbolu[defDokZR_confBezNipu];
					}
					catch
					{
						_definicjaZakupBezNipu = null;
					}
				}
				return _definicjaZakupBezNipu;
			}
			set
			{
				_definicjaZakupBezNipu = value;
				if (_definicjaZakupBezNipu != null)
				{
					defDokZR_confBezNipu = _definicjaZakupBezNipu.Symbol;
				}
			}
		}
		public object GetListDefinicjaZakupBezNipu()
		{
			return ListDefinicjaZakup();
		}
		private DefinicjaDokumentu _definicjaZakupKBezNipu = null;
		/// <summary>
		/// Purchase correction without NIP, resolved from defDokZRK_confBezNipu with the same cache
		/// and null rules.
		/// </summary>
		public DefinicjaDokumentu DefinicjaZakupKBezNipu
		{
			get
			{
				if (_definicjaZakupKBezNipu == null)
				{
					try
					{
						_definicjaZakupKBezNipu = CoreModule.GetInstance(Session).DefDokumentow.WgSymbolu[defDokZRK_confBezNipu];
					}
					catch
					{
						_definicjaZakupKBezNipu = null;
					}
				}
				return _definicjaZakupKBezNipu;
			}
			set
			{
				_definicjaZakupKBezNipu = value;
				if (_definicjaZakupKBezNipu != null)
				{
					defDokZRK_confBezNipu = _definicjaZakupKBezNipu.Symbol;
				}
			}
		}
		public object GetListDefinicjaZakupKBezNipu()
		{
			return ListDefinicjaZakup();
		}

		// END: Konfiguracja z nr dok - zakup
		public string defDokSPT_conf
		{
			get { return GetValue<string>(nazwadefDokSPT_conf, defaultdefDokSPT_conf); }
			set
			{
				SetValue<string>(nazwadefDokSPT_conf, value, AttributeType.String);
			}
		}

		public string defDokSPTUE_conf
		{
			get { return GetValue<string>(nazwadefDokSPTUE_conf, defaultdefDokSPTUE_conf); }
			set
			{
				SetValue<string>(nazwadefDokSPTUE_conf, value, AttributeType.String);
			}
		}

		public string defDokSPTK_conf
		{
			get { return GetValue<string>(nazwadefDokSPTK_conf, defaultdefDokSPTK_conf); }
			set
			{
				SetValue<string>(nazwadefDokSPTK_conf, value, AttributeType.String);
			}
		}

		private DefinicjaDokumentu _definicjaSprzedaz = null;
		/// <summary>
		/// Sales definition, resolved lazily from defDokSPT_conf. A null assignment keeps the
		/// stored symbol.
		/// </summary>
		public DefinicjaDokumentu DefinicjaSprzedaz
		{
			get
			{
				if (_definicjaSprzedaz == null)
				{
					try
					{
						_definicjaSprzedaz = CoreModule.GetInstance(Session).DefDokumentow.WgSymbolu[defDokSPT_conf];
					}
					catch
					{
						_definicjaSprzedaz = null;
					}
				}
				return _definicjaSprzedaz;
			}
			set
			{
				_definicjaSprzedaz = value;
				if (_definicjaSprzedaz != null)
				{
					defDokSPT_conf = _definicjaSprzedaz.Symbol;
				}
			}
		}
		public object GetListDefinicjaSprzedaz()
		{
			var co = CoreModule.GetInstance(Session);
			var View = co.DefDokumentow.CreateView();
			// Sales pickers filter Typ by "Sprzedaż ewidencja". This method,
			// GetListDefinicjaSprzedazK and the two no-NIP variants each build the same filter
			// separately.
			View.Condition &= new FieldCondition.Equal("Typ", "Sprzedaż ewidencja");
			return View;
		}
		private DefinicjaDokumentu _definicjaSprzedazSPTUE = null;
		public DefinicjaDokumentu DefinicjaSprzedazSPTUE
		{
			get
			{
				if (_definicjaSprzedazSPTUE == null)
				{
					try
					{
						_definicjaSprzedazSPTUE = CoreModule.GetInstance(Session).DefDokumentow.WgSymbolu[defDokSPTUE_conf];
					}
					catch
					{
						_definicjaSprzedazSPTUE = null;
					}
				}
				return _definicjaSprzedazSPTUE;
			}
			set
			{
				_definicjaSprzedazSPTUE = value;
				if (_definicjaSprzedazSPTUE != null)
				{
					defDokSPTUE_conf = _definicjaSprzedazSPTUE.Symbol;
				}
			}
		}
		/// <summary>
		/// The EU sales picker offers the same list as regular sales.
		/// </summary>
		public object GetListDefinicjaSprzedazUE()
		{
			return GetListDefinicjaSprzedaz();
		}

		private DefinicjaDokumentu _definicjaSprzedazK = null;
		/// <summary>
		/// Sales correction, resolved from defDokSPTK_conf, whose default is "SPT".
		/// </summary>
		public DefinicjaDokumentu DefinicjaSprzedazK
		{
			get
			{
				if (_definicjaSprzedazK == null)
				{
					try
					{
						_definicjaSprzedazK = CoreModule.GetInstance(Session).DefDokumentow.WgSymbolu[defDokSPTK_conf];
					}
					catch
					{
						_definicjaSprzedazK = null;
					}
				}
				return _definicjaSprzedazK;
			}
			set
			{
				_definicjaSprzedazK = value;
				if (_definicjaSprzedazK != null)
				{
					defDokSPTK_conf = _definicjaSprzedazK.Symbol;
				}
			}
		}
		public object GetListDefinicjaSprzedazK()
		{
			var co = CoreModule.GetInstance(Session);
			var View = co.DefDokumentow.CreateView();
			View.Condition &= new FieldCondition.Equal("Typ", "Sprzedaż ewidencja");
			return View;
		}
		// Konfiguracja z Nr dokumentu - bez Nipu /////
		public string defDokSPT_confBezNipu
		{
			get { return GetValue<string>(nazwadefDokSPT_confBezNipu, defaultdefDokSPT_confBezNipu); }
			set
			{
				SetValue<string>(nazwadefDokSPT_confBezNipu, value, AttributeType.String);
			}
		}
		public string defDokSPTK_confBezNipu
		{
			get { return GetValue<string>(nazwadefDokSPTK_confBezNipu, defaultdefDokSPTK_confBezNipu); }
			set
			{
				SetValue<string>(nazwadefDokSPTK_confBezNipu, value, AttributeType.String);
			}
		}

		private DefinicjaDokumentu _definicjaSprzedazBezNipu = null;
		/// <summary>
		/// Sales without NIP, stored under its own key so it can differ from the NIP-based sales
		/// definition.
		/// </summary>
		public DefinicjaDokumentu DefinicjaSprzedazBezNipu
		{
			get
			{
				if (_definicjaSprzedazBezNipu == null)
				{
					try
					{
						_definicjaSprzedazBezNipu = CoreModule.GetInstance(Session).DefDokumentow.WgSymbolu[defDokSPT_confBezNipu];
					}
					catch
					{
						_definicjaSprzedazBezNipu = null;
					}
				}
				return _definicjaSprzedazBezNipu;
			}
			set
			{
				_definicjaSprzedazBezNipu = value;
				if (_definicjaSprzedazBezNipu != null)
				{
					defDokSPT_confBezNipu = _definicjaSprzedazBezNipu.Symbol;
				}
			}
		}
		public object GetListDefinicjaSprzedazBezNipu()
		{
			var co = CoreModule.GetInstance(Session);
			var View = co.DefDokumentow.CreateView();
			View.Condition &= new FieldCondition.Equal("Typ", "Sprzedaż ewidencja");
			return View;
		}
		private DefinicjaDokumentu _definicjaSprzedazKBezNipu = null;
		/// <summary>
		/// Sales correction without NIP, with the same lazy lookup and the same setter rules.
		/// </summary>
		public DefinicjaDokumentu DefinicjaSprzedazKBezNipu
		{
			get
			{
				if (_definicjaSprzedazKBezNipu == null)
				{
					try
					{
						_definicjaSprzedazKBezNipu = CoreModule.GetInstance(Session).DefDokumentow.WgSymbolu[defDokSPTK_confBezNipu];
					}
					catch
					{
						_definicjaSprzedazKBezNipu = null;
					}
				}
				return _definicjaSprzedazKBezNipu;
			}
			set
			{
				_definicjaSprzedazKBezNipu = value;
				if (_definicjaSprzedazKBezNipu != null)
				{
					defDokSPTK_confBezNipu = _definicjaSprzedazKBezNipu.Symbol;
				}
			}
		}
		public object GetListDefinicjaSprzedazKBezNipu()
		{
			var co = CoreModule.GetInstance(Session);
			var View = co.DefDokumentow.CreateView();
			View.Condition &= new FieldCondition.Equal("Typ", "Sprzedaż ewidencja");
			return View;
		}
		// konfiguracja Korekta ujemna
		public bool cKorektaUjemnaKwota
		{
			// The key and the default false are literals here rather than static fields.
			get { return GetValue<bool>("cKorektaUjemnaKwota", false); }
			set
			{
				SetValue<bool>("cKorektaUjemnaKwota", value, AttributeType.Bool);
			}
		}

		// Konfiguracja platnosci
		public MetodaPlatnoscPridarex cbPlatnoscKartaKontrahenta
		{
			// Read directly as the enum type but written as AttributeType.Int. The read relies on
			// the stored boxed int being cast to the enum in GetValue.
			get { return GetValue<MetodaPlatnoscPridarex>(nazwaPlatnoscKontrahenta, defaultPlatnoscKontr); }
			set
			{
				SetValue<int>(nazwaPlatnoscKontrahenta, (int)value, AttributeType.Int);
			}
		}
		// deklaracja domyślnej płatności
		public Guid domyslnaPlat_conf
		{
			// Stores the Guid of the chosen payment type. The DomyslnySposobZaplaty property turns
			// it into an object.
			get { return GetValue<Guid>(nazwaDomyslnaPlatnosc, defaultDomyslnaPlatnosc); }
			set
			{
				SetValue<Guid>(nazwaDomyslnaPlatnosc, value, AttributeType.Guid);
			}
		}

		//Włącz płatności
		public bool WlaczPlatnosciBool
		{
			// Payments default to enabled when nothing is stored.
			get { return GetValue<bool>("WlaczPlatnosciBool", true); }
			set
			{
				SetValue<bool>("WlaczPlatnosciBool", value, AttributeType.Bool);
			}
		}

		public bool CzyRozdzielacKontrahentowBezNipu
		{
			get { return GetValue<bool>(nazwaCzyRozdzielacKontrahentowBezNipu, defaultCzyRozdzielacKontrahentowBezNipu); }
			set
			{
				SetValue<bool>(nazwaCzyRozdzielacKontrahentowBezNipu, value, AttributeType.Bool);
			}
		}

		/// <summary>
		/// The field is overwritten on every get, so an object set through the setter is not
		/// returned as-is. The getter always looks up the stored Guid again.
		/// </summary>
		SposobZaplaty _domyslnySposobZaplaty = null;
		public SposobZaplaty DomyslnySposobZaplaty
		{
			get
			{
				try
				{
					// A failed lookup of the stored Guid falls back to the Gotówka payment type.
					// That fallback lookup is not guarded, so an exception there propagates to the
					// caller.
					_domyslnySposobZaplaty = KasaModule.GetInstance(Session).SposobyZaplaty[domyslnaPlat_conf];
				}
				catch
				{
					_domyslnySposobZaplaty = KasaModule.GetInstance(Session).SposobyZaplaty[SposobZaplaty.Gotówka];
				}

				return _domyslnySposobZaplaty;
			}
			set
			{
				_domyslnySposobZaplaty = value;
				if (_domyslnySposobZaplaty != null)
				{
					// Only a non-null value is persisted. Assigning null leaves the previously
					// stored Guid, which the next get reads again.
					domyslnaPlat_conf = _domyslnySposobZaplaty.Guid;
				}
			}
		}
		/// <summary>
		/// Derived, read-only, never stored: true only for the default-payment method.
		/// </summary>
		public bool PokazPlatnosc
		{
			get { return cbPlatnoscKartaKontrahenta == MetodaPlatnoscPridarex.PłatnośćDomyślna; }
		}

		// Konfiguracja GUS BIR
		public bool GusBirEnable
		{
			get { return GetValue<bool>(nazwaGusBirEnable_conf, defaultGusBirEnable_conf); }
			set
			{
				SetValue<bool>(nazwaGusBirEnable_conf, value, AttributeType.Bool);
			}
		}

		// konfiguracja Staly Kontrahent
		public bool StalyKontrahentBool
		{
			get { return GetValue<bool>("StalyKontrahentBool", defaultStalyKontrahentBool); }
			set
			{
				SetValue<bool>("StalyKontrahentBool", value, AttributeType.Bool);
			}
		}
		public bool StalyKontrahentNadpiszDaneBool
		{
			get { return GetValue<bool>("StalyKontrahentNadpiszDaneBool", true); }
			set
			{
				SetValue<bool>("StalyKontrahentNadpiszDaneBool", value, AttributeType.Bool);
			}
		}
		public Guid StalyKontrahent_conf
		{
			// Guid.Empty means no counterparty has been chosen.
			get { return GetValue<Guid>("StalyKontrahent_conf", Guid.Empty); }
			set
			{
				SetValue<Guid>("StalyKontrahent_conf", value, AttributeType.Guid);
			}
		}  
		
		/// <summary>
		/// Mirrors StalyKontrahentBool and stores nothing of its own.
		/// </summary>
		public bool PokazKontrahenta
		{
			get { 
					return StalyKontrahentBool; 
			} 
		}
		Kontrahent _StalyKontrahent = null;
		public Kontrahent StalyKontrahent
		{
			get
			{
				try
				{
					// With an empty Guid the lookup is skipped, and the field keeps whatever it
					// held before, whether null or an earlier result. A failed lookup sets it to
					// null.
					if(StalyKontrahent_conf != Guid.Empty)
					{ 
						_StalyKontrahent = CRMModule.GetInstance(Session).Kontrahenci[StalyKontrahent_conf];
					}
				}
				catch
				{
					_StalyKontrahent = null;
				}

				return _StalyKontrahent;
			}
			set
			{
				_StalyKontrahent = value;
				if (_StalyKontrahent != null)
				{
					StalyKontrahent_conf = _StalyKontrahent.Guid;
				} else
				{
					// Assigning null writes Guid.Empty, so later gets skip the lookup.
					StalyKontrahent_conf = Guid.Empty;
				}
			}
		}
		#endregion

		#region metody pomocnicze

		/// <summary>
		/// Instance wrappers bind the static helpers to this object's Session.
		/// </summary>
		private void SetValue<T>(string name, T value, AttributeType type) => SetValue(this.Session, name, value, type);
		private T GetValue<T>(string name, T def) => GetValue<T>(this.Session, name, def);

		/// <summary>
		/// Finds or creates the node and leaf, then adds the attribute or overwrites its value. All
		/// of this happens inside a transaction opened by session.Logout(true).
		/// </summary>
		public static void SetValue<T>(Session session, string name, T value, AttributeType type)
		{

			using (var t = session.Logout(true))
			{
				var cfg = new CfgManager(session);

				// The root node is created with CfgNodeType.Attributes and the leaf with
				// CfgNodeType.Values, only when the FindSubNode lookup returns null. Repeated
				// saves therefore reuse the same nodes.
				var nodeConfig = cfg.Root.FindSubNode(NodeConfigS, false) ?? cfg.Root.AddNode(NodeConfigS, CfgNodeType.Attributes);
				var leafConfig = nodeConfig.FindSubNode(LeafConfigS, false) ?? nodeConfig.AddNode(LeafConfigS, CfgNodeType.Values);
				// The type argument matters only when the attribute is new. An existing attribute
				// just has its Value replaced, keeping the type it was created with.
				var attr = leafConfig.FindAttribute(name, false);

				// jeżeli nie ma jeszcze takiego atrybutu, to dodaje, jak jest to nadpisuje wartość
				if (attr == null)
					leafConfig.AddAttribute(name, type, value);
				else
					attr.Value = value;
				// The writes are confirmed only here. An exception before this line leaves the
				// using block without CommitUI.
				t.CommitUI();
			}
		}


		/// <summary>
		/// Reads without a transaction. It walks root, then node, then leaf, then attribute, and
		/// each missing level returns def. For example, before any setting is saved, the node is
		/// absent and every getter returns its static default.
		/// </summary>
		public static T GetValue<T>(Session session, string name, T def)
		{

			var cfg = new CfgManager(session);

			var nodeConfig = cfg.Root.FindSubNode(NodeConfigS, false);
			if (nodeConfig == null)
				return def;

			var leafConfig = nodeConfig.FindSubNode(LeafConfigS, false);
			if (leafConfig == null)
				return def;

			var attr = leafConfig.FindAttribute(name, false);
			if (attr == null)
				return def;

			// A stored null also yields the default, so a string setting saved as null reads back
			// as its default text.
			if (attr.Value == null)
				return def;

			// A plain cast. If the stored value's type does not match T, for example an Int
			// attribute read as bool, an InvalidCastException reaches the caller.
			return (T)attr.Value;
		}

		#endregion

	}
}
