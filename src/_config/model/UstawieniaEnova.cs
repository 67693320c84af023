/*
 * Loads the importer's settings from a business session once, in the constructor, and then exposes
 * them read-only. Each value is fetched with _configEJPK.GetValue by key, with a default supplied
 * alongside it. Stored document-definition symbols are resolved through CoreModule's
 * DefDokumentow.WgSymbolu into definition objects. A stored Guid is resolved into a SposobZaplaty
 * through KasaModule. Everything else is kept as read: booleans, description strings and
 * date-choice enums cast back from stored ints. Since nothing is re-read later, a fresh instance
 * is needed to see changed settings.
 */
using System;
using Soneta.Business;
using Soneta.Core;
using Soneta.Kasa;
using PriveTec.ImporterJPK.Utils;

namespace PriveTec.ImporterJPK._dodatek._config.model
{
	public class UstawieniaEnova
	{
		/// <summary>
		/// All lookups in the session happen here, once per instance. The getters below only return
		/// the fields set in this constructor.
		/// </summary>
		public UstawieniaEnova(Session session)
		{
			// Most key names and defaults come from _configEJPK constants, so renaming a key there
			// changes which stored value this class picks up.
			this._cbDokSPT = _configEJPK.GetValue<bool>(session, _configEJPK.nazwacbDokSPT_conf, _configEJPK.defaultcbDokSPT);
			this._cbDokZR = _configEJPK.GetValue<bool>(session, _configEJPK.nazwacbDokZR_conf, _configEJPK.defaultcbDokZR);

			// Date choices are stored as ints and cast to Tools.DataOperacjiEnum. A C# int-to-enum
			// cast does not check that the number is a defined member, so any stored number passes
			// through as is.
			this._DOEcbDataWplywu = (Tools.DataOperacjiEnum)_configEJPK.GetValue<int>(session, _configEJPK.nazwacDataWplywu, (int)_configEJPK.defaultcDataWplywu);
			this._DOEcbDataDokumentu = (Tools.DataOperacjiEnum)_configEJPK.GetValue<int>(session, _configEJPK.nazwacDataDokumentu, (int)_configEJPK.defaultcDataDokumentu);
			this._DOEcbDataOperacji = (Tools.DataOperacjiEnum)_configEJPK.GetValue<int>(session, _configEJPK.nazwacDataOperacji, (int)_configEJPK.defaultcDataOperacji);
			this._DOEcbDataEwidencji = (Tools.DataOperacjiEnum)_configEJPK.GetValue<int>(session, _configEJPK.nazwacDataEwidencji, (int)_configEJPK.defaultcDataEwidencji);
			int dataKursInt = _configEJPK.GetValue<int>(session, _configEJPK.nazwacDataKurs, (int)_configEJPK.defaultcDataKurs);

			try
			{
				this._DOEcbDataKurs = (Tools.DataOperacjiEnum)dataKursInt;
			}
			catch
			{
				this._DOEcbDataKurs = _configEJPK.defaultcDataKurs;
			}
			this._DOEcbDataKurs = (Tools.DataOperacjiEnum)_configEJPK.GetValue<int>(session, _configEJPK.nazwacDataKurs, (int)_configEJPK.defaultcDataKurs);

			// Sales side: three symbols (standard, K and UE) are read first. Each is then resolved
			// to a DefinicjaDokumentu by symbol through the core module of the same session.
			string definicjaDokSPT = _configEJPK.GetValue<string>(session, _configEJPK.nazwadefDokSPT_conf, _configEJPK.defaultdefDokSPT_conf);
			string definicjaDokSPTK = _configEJPK.GetValue<string>(session, _configEJPK.nazwadefDokSPTK_conf, _configEJPK.defaultdefDokSPTK_conf);
			string definicjaDokSPTUE = _configEJPK.GetValue<string>(session, _configEJPK.nazwadefDokSPTUE_conf, _configEJPK.defaultdefDokSPTUE_conf);
			this._definicjaSprzedaz = CoreModule.GetInstance(session).DefDokumentow.WgSymbolu[definicjaDokSPT];
			this._definicjaSprzedazK = CoreModule.GetInstance(session).DefDokumentow.WgSymbolu[definicjaDokSPTK];
			this._DefinicjaSprzedazSPTUE = CoreModule.GetInstance(session).DefDokumentow.WgSymbolu[definicjaDokSPTUE];
			// The purchase side follows the same pattern. The ZR, ZRK and ZUE symbols map to
			// DefinicjaZakup, DefinicjaZakupK and DefinicjaZakupZUE.
			string definicjaDokZR = _configEJPK.GetValue<string>(session, _configEJPK.nazwadefDokZR_conf, _configEJPK.defaultdefDokZR_conf);
			string definicjaDokZRK = _configEJPK.GetValue<string>(session, _configEJPK.nazwadefDokZRK_conf, _configEJPK.defaultdefDokZRK_conf);
			string definicjaDokZUE = _configEJPK.GetValue<string>(session, _configEJPK.nazwadefDokZUE_conf, _configEJPK.defaultdefDokZUE_conf);
			this._definicjaZakup = CoreModule.GetInstance(session).DefDokumentow.WgSymbolu[definicjaDokZR];
			this._definicjaZakupK = CoreModule.GetInstance(session).DefDokumentow.WgSymbolu[definicjaDokZRK];
			this._definicjaZakupZUE = CoreModule.GetInstance(session).DefDokumentow.WgSymbolu[definicjaDokZUE];
			// Descriptions are plain strings with no lookup, one for each sales and purchase
			// variant resolved above.
			this._OpisSprzedaz = _configEJPK.GetValue<string>(session, _configEJPK.nazwaOpisDokSPT_conf, _configEJPK.defaultOpisDokSPT_conf);
			this._OpisSprzedazK = _configEJPK.GetValue<string>(session, _configEJPK.nazwaOpisDokSPTK_conf, _configEJPK.defaultOpisDokSPTK_conf);
			this._OpisSprzedazSPTUE = _configEJPK.GetValue<string>(session, _configEJPK.nazwaOpisDokSPTUE_conf, _configEJPK.defaultOpisDokSPTUE_conf);
			this._OpisZakup = _configEJPK.GetValue<string>(session, _configEJPK.nazwaOpisDokZR_conf, _configEJPK.defaultOpisDokZR_conf);
			this._OpisZakupK = _configEJPK.GetValue<string>(session, _configEJPK.nazwaOpisDokZRK_conf, _configEJPK.defaultOpisDokZRK_conf);
			this._OpisZakupZUE = _configEJPK.GetValue<string>(session, _configEJPK.nazwaOpisDokZUE_conf, _configEJPK.defaultOpisDokZUE_conf);

			// The payment choice is read directly as the Tools.MetodaPlatnoscPridarex type,
			// whereas the date choices above go through int.
			this._cbPlatnoscKartaKontrahenta = _configEJPK.GetValue<Tools.MetodaPlatnoscPridarex>(session, _configEJPK.nazwaPlatnoscKontrahenta, _configEJPK.defaultPlatnoscKontr);
			// The default payment method is stored as a Guid and turned into the object by the
			// cash module's SposobyZaplaty indexer. DomyslnySposobZaplaty therefore holds the
			// object, not the key.
			this._DomyslnySposobZaplaty = KasaModule.GetInstance(session).SposobyZaplaty[_configEJPK.GetValue<Guid>(session, _configEJPK.nazwaDomyslnaPlatnosc, _configEJPK.defaultDomyslnaPlatnosc)];

			// This key and the constant-contractor keys below are literal strings rather than
			// _configEJPK names. Whatever writes these values must use the same literals for them
			// to be read back. The default given here is true.
			this.WlaczPlatnosciBool = _configEJPK.GetValue<bool>(session, "WlaczPlatnosciBool", true);

			this._StandardNipKontrahenci = _configEJPK.GetValue<bool>(session, _configEJPK.nazwaStandardNIPKontrahenci, _configEJPK.defaultStandardNIPKontrahenci);


			// A parallel set with BezNipu key names is resolved the same way as the sets above. It
			// has only a standard and a K variant for each side, with no UE variant.
			string definicjaDokSPTBezNipu = _configEJPK.GetValue<string>(session, _configEJPK.nazwadefDokSPT_confBezNipu, _configEJPK.defaultdefDokSPT_confBezNipu);
			string definicjaDokSPTKbezNipu = _configEJPK.GetValue<string>(session, _configEJPK.nazwadefDokSPTK_confBezNipu, _configEJPK.defaultdefDokSPTK_confBezNipu);
			this._DefinicjaSprzedazBezNipu = CoreModule.GetInstance(session).DefDokumentow.WgSymbolu[definicjaDokSPTBezNipu];
			this._DefinicjaSprzedazKBezNipu = CoreModule.GetInstance(session).DefDokumentow.WgSymbolu[definicjaDokSPTKbezNipu];
			string definicjaDokZRBezNipu = _configEJPK.GetValue<string>(session, _configEJPK.nazwadefDokZR_confBezNipu, _configEJPK.defaultdefDokZR_confBezNipu);
			string definicjaDokZRKBezNipu = _configEJPK.GetValue<string>(session, _configEJPK.nazwadefDokZRK_confBezNipu, _configEJPK.defaultdefDokZRK_confBezNipu);
			this._DefinicjaZakupBezNipu = CoreModule.GetInstance(session).DefDokumentow.WgSymbolu[definicjaDokZRBezNipu];
			this._DefinicjaZakupKBezNipu = CoreModule.GetInstance(session).DefDokumentow.WgSymbolu[definicjaDokZRKBezNipu];
			this._OpisSprzedazBezNipu = _configEJPK.GetValue<string>(session, _configEJPK.nazwaOpisDokSPT_confBezNipu, _configEJPK.defaultOpisDokSPT_confBezNipu);
			this._OpisSprzedazKBezNipu = _configEJPK.GetValue<string>(session, _configEJPK.nazwaOpisDokSPTK_confBezNipu, _configEJPK.defaultOpisDokSPTK_confBezNipu);
			this._OpisZakupBezNipu = _configEJPK.GetValue<string>(session, _configEJPK.nazwaOpisDokZR_confBezNipu, _configEJPK.defaultOpisDokZR_confBezNipu);
			this._OpisZakupKBezNipu = _configEJPK.GetValue<string>(session, _configEJPK.nazwaOpisDokZRK_confBezNipu, _configEJPK.defaultOpisDokZRK_confBezNipu);
			// Only stored here, next to the BezNipu set it is read with.
			this._CzyRozdzielacKontrahentowBezNipu = _configEJPK.GetValue<bool>(session, _configEJPK.nazwaCzyRozdzielacKontrahentowBezNipu, _configEJPK.defaultCzyRozdzielacKontrahentowBezNipu);


			// The remaining switches are independent booleans, each with its own _configEJPK key
			// and default. They are only stored.
			this._niestandardowyKonwerter = _configEJPK.GetValue<bool>(session, _configEJPK.nazwaNiestandardowyKonwerter, _configEJPK.defaultNiestandardowyKonwerter);
            
			this._GusBirEnable = _configEJPK.GetValue<bool>(session, _configEJPK.nazwaGusBirEnable_conf, _configEJPK.defaultGusBirEnable_conf);
			this._ProceduraWNT = _configEJPK.GetValue<bool>(session, _configEJPK.nazwaProceduraWNT_conf, _configEJPK.defaultProceduraWNT_conf);
			this._ProceduraWDT = _configEJPK.GetValue<bool>(session, _configEJPK.nazwaProceduraWDT_conf, _configEJPK.defaultProceduraWDT_conf);
			this._ProceduraPodzielVAT = _configEJPK.GetValue<bool>(session, _configEJPK.nazwaProceduraPodzielVAT_conf, _configEJPK.defaultProceduraPodzielVAT_conf);
			this._PusteDokumenty = _configEJPK.GetValue<bool>(session, _configEJPK.nazwaPusteDokumenty_conf, _configEJPK.defaultPusteDokumenty_conf);
			this._StawkaVatPLN = _configEJPK.GetValue<bool>(session, _configEJPK.nazwaStawkaVatPLN_conf, _configEJPK.defaultStawkaVatPLN_conf);


			
			// The contractor Guid is kept raw, unlike the payment Guid, so callers must resolve it
			// themselves.
			this.StalyKontrahentBool = _configEJPK.GetValue<bool>(session, "StalyKontrahentBool", _configEJPK.defaultStalyKontrahentBool);
			this.StalyKontrahentGuid = _configEJPK.GetValue<Guid>(session, "StalyKontrahent_conf", Guid.Empty);
			// The defaults passed here are false for cKorektaUjemnaKwota and true for
			// StalyKontrahentNadpiszDaneBool.
			this.cKorektaUjemnaKwota = _configEJPK.GetValue<bool>(session, "cKorektaUjemnaKwota", false);
			this.StalyKontrahentNadpiszDaneBool = _configEJPK.GetValue<bool>(session, "StalyKontrahentNadpiszDaneBool", true);
		}
        

		/// <summary>
		/// Settings live in readonly fields behind get-only properties, so they cannot change after
		/// the constructor has run.
		/// </summary>
		private readonly Tools.MetodaPlatnoscPridarex _cbPlatnoscKartaKontrahenta;

		private readonly SposobZaplaty _DomyslnySposobZaplaty;
        
		public Tools.MetodaPlatnoscPridarex cbPlatnoscKartaKontrahenta
		{
			get
			{
				return this._cbPlatnoscKartaKontrahenta;
			}
		}

		public SposobZaplaty DomyslnySposobZaplaty
		{
			get
			{
				return this._DomyslnySposobZaplaty;
			}
		}
        
		/// <summary>
		/// Auto-properties with private setters could be set by any member of this class. Only the
		/// constructor sets them.
		/// </summary>
		public bool WlaczPlatnosciBool { get; private set; }
        
		private readonly bool _cbDokSPT;
        
		private readonly bool _cbDokZR;
        
		/// <summary>
		/// Definition fields hold objects resolved at construction, so every read returns the same
		/// instance fetched then.
		/// </summary>
		private readonly DefinicjaDokumentu _definicjaZakup;
        
		private readonly DefinicjaDokumentu _definicjaZakupZUE;
        
		private readonly DefinicjaDokumentu _DefinicjaZakupBezNipu;
        
		private readonly DefinicjaDokumentu _definicjaSprzedaz;
        
		private readonly DefinicjaDokumentu _DefinicjaSprzedazBezNipu;
        
		private readonly DefinicjaDokumentu _DefinicjaSprzedazSPTUE;
        
		private readonly DefinicjaDokumentu _definicjaZakupK;
        
		private readonly DefinicjaDokumentu _DefinicjaZakupKBezNipu;
        
		private readonly DefinicjaDokumentu _definicjaSprzedazK;
        
		private readonly DefinicjaDokumentu _DefinicjaSprzedazKBezNipu;

		public bool cKorektaUjemnaKwota { get; private set; }

		public bool cbDokSPT
		{
			get
			{
				return this._cbDokSPT;
			}
		}

		public bool cbDokZR
		{
			get
			{
				return this._cbDokZR;
			}
		}
        
		public DefinicjaDokumentu DefinicjaZakup
		{
			get
			{
				return this._definicjaZakup;
			}
		}
        
		public DefinicjaDokumentu DefinicjaZakupZUE
		{
			get
			{
				return this._definicjaZakupZUE;
			}
		}

		public DefinicjaDokumentu DefinicjaZakupBezNipu
		{
			get
			{
				return this._DefinicjaZakupBezNipu;
			}
		}

		public DefinicjaDokumentu DefinicjaSprzedaz
		{
			get
			{
				return this._definicjaSprzedaz;
			}
		}
        
		public DefinicjaDokumentu DefinicjaSprzedazBezNipu
		{
			get
			{
				return this._DefinicjaSprzedazBezNipu;
			}
		}
        
		public DefinicjaDokumentu DefinicjaSprzedazSPTUE
		{
			get
			{
				return this._DefinicjaSprzedazSPTUE;
			}
		}
        
		public DefinicjaDokumentu DefinicjaZakupK
		{
			get
			{
				return this._definicjaZakupK;
			}
		}

		public DefinicjaDokumentu DefinicjaZakupKBezNipu
		{
			get
			{
				return this._DefinicjaZakupKBezNipu;
			}
		}
        
		public DefinicjaDokumentu DefinicjaSprzedazK
		{
			get
			{
				return this._definicjaSprzedazK;
			}
		}
        
		public DefinicjaDokumentu DefinicjaSprzedazKBezNipu
		{
			get
			{
				return this._DefinicjaSprzedazKBezNipu;
			}
		}
        
		/// <summary>
		/// Description strings are returned exactly as read, with no trimming or validation.
		/// </summary>
		private readonly string _OpisSprzedaz;
        
		private readonly string _OpisSprzedazSPTUE;
        
		private readonly string _OpisSprzedazK;
        
		private readonly string _OpisZakup;
        
		private readonly string _OpisZakupZUE;
        
		private readonly string _OpisZakupK;
        
		/// <summary>
		/// Both flags are exposed as the StandardNipKontrahenci and niestandardowyKonwerter
		/// properties.
		/// </summary>
		private readonly bool _StandardNipKontrahenci;
        
		private readonly bool _niestandardowyKonwerter;
        
		public string OpisSprzedaz
		{
			get
			{
				return this._OpisSprzedaz;
			}
		}
        
		public string OpisSprzedazSPTUE
		{
			get
			{
				return this._OpisSprzedazSPTUE;
			}
		}
        
		public string OpisSprzedazK
		{
			get
			{
				return this._OpisSprzedazK;
			}
		}
        
		public string OpisZakup
		{
			get
			{
				return this._OpisZakup;
			}
		}
        
		public string OpisZakupZUE
		{
			get
			{
				return this._OpisZakupZUE;
			}
		}
        
		public string OpisZakupK
		{
			get
			{
				return this._OpisZakupK;
			}
		}
        
		public bool StandardNipKontrahenci
		{
			get
			{
				return this._StandardNipKontrahenci;
			}
		}



		/// <summary>
		/// Descriptions for the BezNipu definition set, read in the constructor right after those
		/// definitions.
		/// </summary>
		private readonly string _OpisSprzedazBezNipu;
		private readonly string _OpisSprzedazKBezNipu;
		private readonly string _OpisZakupBezNipu;
		private readonly string _OpisZakupKBezNipu;

		public string OpisSprzedazBezNipu
		{
			get
			{
				return this._OpisSprzedazBezNipu;
			}
		}
        
		public string OpisSprzedazKBezNipu
		{
			get
			{
				return this._OpisSprzedazKBezNipu;
			}
		}
        
		public string OpisZakupBezNipu
		{
			get
			{
				return this._OpisZakupBezNipu;
			}
		}
        
		public string OpisZakupKBezNipu
		{
			get
			{
				return this._OpisZakupKBezNipu;
			}
		}
        
		
		/// <summary>
		/// Set from its own _configEJPK key and default, independently of the BezNipu definitions
		/// read beside it.
		/// </summary>
		private readonly bool _CzyRozdzielacKontrahentowBezNipu;
		public bool CzyRozdzielacKontrahentowBezNipu
		{
			get
			{
				return this._CzyRozdzielacKontrahentowBezNipu;
			}
		}

		public bool niestandardowyKonwerter
		{
			get
			{
				return this._niestandardowyKonwerter;
			}
		}
        
		public bool GusBirEnable
		{
			get
			{
				return this._GusBirEnable;
			}
		}
        
		public bool ProceduraWNT
		{
			get
			{
				return this._ProceduraWNT;
			}
		}
        
		public bool ProceduraWDT
		{
			get
			{
				return this._ProceduraWDT;
			}
		}
        
		public bool ProceduraPodzielVAT
		{
			get
			{
				return this._ProceduraPodzielVAT;
			}
		}

		public bool PusteDokumenty
		{
			get
			{
				return this._PusteDokumenty;
			}
		}

		public bool StawkaVatPLN
		{
			get
			{
				return this._StawkaVatPLN;
			}
		}
        
		/// <summary>
		/// These procedure and document flags back the read-only properties above.
		/// </summary>
		private readonly bool _GusBirEnable;
        
		private readonly bool _ProceduraWNT;
        
		private readonly bool _ProceduraWDT;
        
		private readonly bool _ProceduraPodzielVAT;
        
		private readonly bool _PusteDokumenty;
        
		private readonly bool _StawkaVatPLN;
        
		/// <summary>
		/// Each of these holds an enum value cast from an int in the constructor.
		/// </summary>
		private readonly Tools.DataOperacjiEnum _DOEcbDataWplywu;
        
		private readonly Tools.DataOperacjiEnum _DOEcbDataDokumentu;
        
		private readonly Tools.DataOperacjiEnum _DOEcbDataOperacji;
        
		private readonly Tools.DataOperacjiEnum _DOEcbDataEwidencji;
        
		private readonly Tools.DataOperacjiEnum _DOEcbDataKurs;
        
		public Tools.DataOperacjiEnum DOEcbDataWplywu
		{
			get
			{
				return this._DOEcbDataWplywu;
			}
		}
        
		public Tools.DataOperacjiEnum DOEcbDataDokumentu
		{
			get
			{
				return this._DOEcbDataDokumentu;
			}
		}
        
		public Tools.DataOperacjiEnum DOEcbDataOperacji
		{
			get
			{
				return this._DOEcbDataOperacji;
			}
		}
        
		public Tools.DataOperacjiEnum DOEcbDataEwidencji
		{
			get
			{
				return this._DOEcbDataEwidencji;
			}
		}
        
		public Tools.DataOperacjiEnum DOEcbDataKurs
		{
			get
			{
				return this._DOEcbDataKurs;
			}
		}
		/// <summary>
		/// The constant-contractor values are written only in the constructor, from literal keys.
		/// </summary>
		public bool StalyKontrahentBool { get; private set; }
		public Guid StalyKontrahentGuid { get; private set; }
		public bool StalyKontrahentNadpiszDaneBool { get; private set; }
    }
}
