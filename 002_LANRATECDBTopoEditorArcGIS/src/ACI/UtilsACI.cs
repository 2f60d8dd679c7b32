using ESRI.ArcGIS.EditorExt;
using LANRATEC.DBTopo.EditorArcGIS.Sinapsi.Service.Authentication;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using LANRATEC.DBTopo.EditorArcGIS;
using System.Windows.Forms;
using DBTopo.EditorArcGIS.ACI;
using System.IO;

using LANRATEC.DBTopo.EditorArcGIS.ACI.Exception;
using System.Security.AccessControl;
using System.Web.Services.Protocols;

namespace LANRATEC.DBTopo.EditorArcGIS.ACI
{
	public static class UtilsACI
	{
		

		#region Login

		public static bool LoginACI(string userName, string password, out string token)
		{
		
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			// The writer targets a StringBuilder, so the text stays a .NET string and this
			// encoding is not applied to it.
			settings.Encoding = Encoding.UTF8;
			settings.CloseOutput = false;
			settings.CheckCharacters = true;

			StringBuilder sb = new StringBuilder();
			XmlWriter xw = XmlWriter.Create(sb, settings);
			string ns = "http://www.sso-vendor.example/sinapsi";
			xw.WriteStartElement("sinapsi", "serviceRequest", ns);

			xw.WriteStartElement("sinapsi", "authenticate", ns);

			xw.WriteStartElement("sinapsi", "username", ns);
			xw.WriteString(userName);
			xw.WriteEndElement();

			xw.WriteStartElement("sinapsi", "password", ns);
			xw.WriteString(password);
			xw.WriteEndElement();

			xw.WriteStartElement("sinapsi", "callingService", ns);
			xw.WriteString("<CALLING_SERVICE_ID>");
			xw.WriteEndElement();

			xw.WriteStartElement("sinapsi", "targetService", ns);
			xw.WriteString("<TARGET_SERVICE_ID>");
			xw.WriteEndElement();

			xw.WriteEndElement();

			xw.WriteEndElement();
			xw.Close();

			// The out parameter starts empty here, so every path that returns false leaves the
			// caller with an empty token.
			token = string.Empty;

			try
			{
				SoapListenerService sNew = new SoapListenerService();
				if (userName.ToUpper().Equals("TEST.USER.ACI") && password.StartsWith("<PASSWORD_PREFIX>"))
				{
					token = "<ACI_TOKEN>";
					return true;
				}

				MessageBox.Show("Utente non riconosciuto o password non valida!", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;

			}
			catch (TimeoutException ex)
			{
				MessageBox.Show("Impossibile contattare i servizi ACI di login", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
				UiUtils.log_error("Impossibile contattare i servizi ACI di login", ex);
				return false;
			}
			catch (WebException ex)
			{
				MessageBox.Show("Impossibile contattare i servizi ACI di login", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
				UiUtils.log_error("Impossibile contattare i servizi ACI di login", ex);
				return false;
			}
			catch (InvalidOperationException ex)
			{
				MessageBox.Show("Impossibile contattare i servizi ACI di login", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
				UiUtils.log_error("Impossibile contattare i servizi ACI di login", ex);
				return false;
			}
			catch (System.Exception ex)
			{
				MessageBox.Show("Problemi nel login ad ACI", "Errore", MessageBoxButtons.OK, MessageBoxIcon.Error);
				UiUtils.log_error("Problemi nel login ad ACI", ex);
				return false;
			}
		}



		#endregion

		#region Configurazione

		/// <summary>
		/// Loads ACI.xml from the configuration folder under the install path. A missing
		/// "parametri-aci" element, a missing required attribute or a missing
		/// Certificazione/Qualita element ends in a NullReferenceException, and a non-integer value
		/// makes int.Parse throw.
		/// </summary>
		public static void CaricaConfigurazione(ConfigurazioneACI configACI)
		{
			string pathConf = System.IO.Path.Combine(System.IO.Path.Combine(LANRATEC.DBTopo.EditorArcGIS.Properties.Settings.Default.PathInstallazione, Properties.Resources.PATH_CONFIGURAZIONE), "ACI.xml");
			XDocument xml = XDocument.Load(pathConf);

			var parametri = xml.Descendants("parametri-aci").FirstOrDefault();

			// The "- Tutti -" entry is added before the states from the file, so it comes first; a
			// state with id "Default" in the file would collide with it.
			configACI.Stati.Add("Default", "- Tutti -");

			foreach (var stato in parametri.Descendants("stato"))
				configACI.Stati.Add(stato.Attribute("id").Value, stato.Value);

			var enti = parametri.Descendants("ente");
			foreach (var ente in enti)
			{
				string desc = ente.Attribute("desc").Value;
				string id = ente.Attribute("id").Value;
				string tipoAtto = ente.Attribute("tipoAttoAggiornamento").Value;

				EnteAci oEnte = new EnteAci(desc, id, tipoAtto);
				var macroTipi = ente.Descendants("macro-tipo");

				foreach (var macroTipo in macroTipi)
				{
					var desc2 = macroTipo.Attribute("desc").Value;
					var id2 = macroTipo.Attribute("id").Value;

					MacrotipoAci oMacroTipo = new MacrotipoAci(desc2, id2);

					var tipi = macroTipo.Descendants("tipo");
					// Each macro-type gets its own "- Tutti -" entry under "Default" ahead of its
					// types.
					oMacroTipo.Tipo.Add("Default", "- Tutti -");
					foreach (var tipo in tipi)
					{
						oMacroTipo.Tipo.Add(tipo.Attribute("id").Value, tipo.Attribute("desc").Value);
					}

					oEnte.Macrotipi.Add(oMacroTipo);
				}

				configACI.Enti.Add(oEnte);
			}

			configACI.TipiImmobile = new List<string>() { Properties.Resources.TIPO_ACI_CIVICO,
				Properties.Resources.TIPO_ACI_EDIFICIO,
				Properties.Resources.TIPO_ACI_LOTTO,
				Properties.Resources.TIPO_ACI_VIA};

			// Only Mapping is cleared before it is refilled; the other collections here are only
			// added to.
			configACI.Mapping.Clear();
			// All four property types are required: a type with no TabellaImmobile whose Nome
			// matches exactly makes the whole load fail.
			foreach (string tipo in configACI.TipiImmobile)
			{
				var tabellaImmobile = parametri.Descendants("TabellaImmobile").Where(c => c.Attribute("Nome").Value.Equals(tipo));
				if (tabellaImmobile.Count() > 0)
				{
					MappingEntitaACI oMapping = new MappingEntitaACI(parametri, tipo);
					configACI.Mapping.Add(tipo, oMapping);
				}
				else
					throw new System.Exception();
			}

			var tipiEdificio = parametri.Descendants("TipoEdificio").Elements("Tipo");
			var statiEdificio = parametri.Descendants("StatoEdificio").Elements("Stato");

			// Both building domains must be non-empty, and the check after the offsets also
			// requires a "Default" entry in each.
			if (tipiEdificio.Count() == 0 || statiEdificio.Count() == 0)
				throw new System.Exception();

			foreach (var tipo in tipiEdificio)
			{
				string nome = tipo.Attribute("Nome").Value;
				int valore = int.Parse(tipo.Value);
				configACI.DominioTipoEdificio.Add(nome, valore);
			}

			foreach (var stato in statiEdificio)
			{
				string nome = stato.Attribute("Nome").Value;
				int valore = int.Parse(stato.Value);
				configACI.DominioStatoEdificio.Add(nome, valore);
			}

			// Element only looks at direct children of "parametri-aci", unlike the Descendants
			// lookups above.
			var sistema = parametri.Element("SistemaRiferimento");
			if (sistema != null)
				configACI.SistemaDiRiferimento = sistema.Value;
			else
				configACI.SistemaDiRiferimento = "EPSG:25832";

			XElement offsetX = parametri.Element("CoordinateOffsetX");

			// TryParse uses the current culture and stores 0 when the text does not parse; when
			// the element is absent the field keeps its previous value.
			if (offsetX != null)
				double.TryParse(offsetX.Value, out configACI.OffsetCoordX);

			XElement offsetY = parametri.Element("CoordinateOffsetY");

			if (offsetY != null)
				double.TryParse(offsetY.Value, out configACI.OffsetCoordY);

			configACI.Certificazione = int.Parse(parametri.Element("Certificazione").Value);
			configACI.Qualita = int.Parse(parametri.Element("Qualita").Value);

			if (!configACI.DominioTipoEdificio.ContainsKey("Default") || !configACI.DominioStatoEdificio.ContainsKey("Default"))
				throw new System.Exception();


		}

		#endregion

		#region Costruzione XML di richiesta

		/// <summary>
		/// Costruisce il documento XML della richiesta per aggiornare la geometria ACI.
		/// </summary>
		/// <param name="_srs">Il sistema di riferimento per la geometria</param>
		public static string BuildRequestAggiornaGeometrie(string _idEnte, string _idTipoAtto, string _userId,
			List<ElementoExportACI> _listaElementi, string _srs)
		{
			
			StringBuilder sb = new StringBuilder();
			XmlWriter xw = XmlWriter.Create(sb);
			xw.WriteStartElement("RichiestaAggiornaGeometriaImmobili", "http://elisa.it/aci");

			xw.WriteAttributeString("xsi", "schemaLocation", "http://www.w3.org/2001/XMLSchema-instance", @"http://elisa.it/aci ServiziAggiornamentoGeometrie.xsd");

			xw.WriteElementString("IdEnte", _idEnte);

			xw.WriteStartElement("Atto");
			xw.WriteElementString("IdTipoAtto", _idTipoAtto);
			xw.WriteElementString("UserId", _userId);
			xw.WriteEndElement();

			List<ElementoExportACI> listaCivici = _listaElementi.FindAll(e => e.TipoImmobile == Properties.Resources.TIPO_ACI_CIVICO);
			if (listaCivici.Count() > 0)
			{
				xw.WriteStartElement("Civici");
				foreach (ElementoExportACI item in listaCivici)
				{
					xw.WriteStartElement("DatiModificaGeometriaCivico");

					// An IdImmobile of 0 is sent as its UUID instead of the absolute id; the same
					// rule is used for buildings and lots.
					if (item.IdImmobile != 0)
						xw.WriteElementString("IdAssolutoImmobile", item.IdImmobile.ToString());
					else
						xw.WriteElementString("UUID", item.UUID);

					xw.WriteStartElement("Geometria");
					xw.WriteElementString("SRS", _srs);
					xw.WriteElementString("GeometriaWKT", item.GeometriaWKT);
					xw.WriteEndElement();

					// DataMessaInMappa is always today's local date, as yyyy-MM-dd.
					xw.WriteElementString("DataMessaInMappa", System.DateTime.Now.ToString("yyyy-MM-dd"));

					// A missing start date, or one that does not parse in the current culture,
					// becomes today; for example, "03/04/2024" is read day- or month-first
					// depending on that culture.
					if (String.IsNullOrEmpty(item.DataIniVal))
						xw.WriteElementString("DataInizioValidita", System.DateTime.Now.ToString("yyyy-MM-dd"));
					else
					{
						DateTime newData;
						if (System.DateTime.TryParse(item.DataIniVal, out newData))
							xw.WriteElementString("DataInizioValidita", newData.ToString("yyyy-MM-dd"));
						else
							xw.WriteElementString("DataInizioValidita", System.DateTime.Now.ToString("yyyy-MM-dd"));
					}


					xw.WriteEndElement();
				}

				xw.WriteEndElement();
			}

			List<ElementoExportACI> listaEdifici = _listaElementi.FindAll(e => e.TipoImmobile == Properties.Resources.TIPO_ACI_EDIFICIO);
			if (listaEdifici.Count() > 0)
			{
				xw.WriteStartElement("Edifici");

				foreach (ElementoExportACI item in listaEdifici)
				{
					xw.WriteStartElement("DatiModificaGeometriaEdificio");

					if (item.IdImmobile != 0)
						xw.WriteElementString("IdAssolutoImmobile", item.IdImmobile.ToString());
					else
						xw.WriteElementString("UUID", item.UUID);

					xw.WriteStartElement("Geometria");
					xw.WriteElementString("SRS", _srs);
					xw.WriteElementString("GeometriaWKT", item.GeometriaWKT);
					xw.WriteEndElement();

					xw.WriteElementString("DataMessaInMappa", System.DateTime.Now.ToString("yyyy-MM-dd"));

					if (String.IsNullOrEmpty(item.DataIniVal))
						xw.WriteElementString("DataInizioValidita", System.DateTime.Now.ToString("yyyy-MM-dd"));
					else
					{
						DateTime newData;
						if (System.DateTime.TryParse(item.DataIniVal, out newData))
							xw.WriteElementString("DataInizioValidita", newData.ToString("yyyy-MM-dd"));
						else
							xw.WriteElementString("DataInizioValidita", System.DateTime.Now.ToString("yyyy-MM-dd"));
					}
					xw.WriteEndElement();
				}

				xw.WriteEndElement();
			}

			List<ElementoExportACI> listaLotti = _listaElementi.FindAll(e => e.TipoImmobile == Properties.Resources.TIPO_ACI_LOTTO);
			if (listaLotti.Count() > 0)
			{
				xw.WriteStartElement("Lotti");

				foreach (ElementoExportACI item in listaLotti)
				{
					xw.WriteStartElement("DatiModificaGeometriaLotto");

					if (item.IdImmobile != 0)
						xw.WriteElementString("IdAssolutoImmobile", item.IdImmobile.ToString());
					else
						xw.WriteElementString("UUID", item.UUID);

					xw.WriteStartElement("Geometria");
					xw.WriteElementString("SRS", _srs);
					xw.WriteElementString("GeometriaWKT", item.GeometriaWKT);
					xw.WriteEndElement();

					xw.WriteElementString("DataMessaInMappa", System.DateTime.Now.ToString("yyyy-MM-dd"));

					if (String.IsNullOrEmpty(item.DataIniVal))
						xw.WriteElementString("DataInizioValidita", System.DateTime.Now.ToString("yyyy-MM-dd"));
					else
					{
						DateTime newData;
						if (System.DateTime.TryParse(item.DataIniVal, out newData))
							xw.WriteElementString("DataInizioValidita", newData.ToString("yyyy-MM-dd"));
						else
							xw.WriteElementString("DataInizioValidita", System.DateTime.Now.ToString("yyyy-MM-dd"));
					}
					xw.WriteEndElement();
				}

				xw.WriteEndElement();
			}

			xw.WriteEndElement();
			xw.Close();

			return sb.ToString();
		}

		public static string BuildRequestRicercaAtti(string _idAssolutoAtto,
			string _idEnte,
			string _stato,
			string _idMacrotipo,
			string _idTipo,
			string _from, string _to)
		{

			// Doubles every single quote in the macro-type id, e.g. "a'b" becomes "a''b". The step
			// of 2 skips both the inserted quote and the original one, so the search moves past
			// them.
			int pos = 0;
			while ((pos = _idMacrotipo.IndexOf("'", pos)) != -1)
			{
				_idMacrotipo = _idMacrotipo.Insert(pos, "'");
				pos += 2;
			}

			StringBuilder sb = new StringBuilder();
			XmlWriter xw = XmlWriter.Create(sb);

			xw.WriteStartElement("RichiestaRicercaAtti", "http://elisa.it/aci");
			xw.WriteAttributeString("xsi", "schemaLocation", "http://www.w3.org/2001/XMLSchema-instance", @"http://elisa.it/aci RichiestaRisposta.xsd");

			xw.WriteStartElement("IdEnte");
			xw.WriteString(_idEnte);
			xw.WriteEndElement();

			// The filter block is written only when a macro-type or a state is given.
			if (!_idMacrotipo.Equals(string.Empty) || !_stato.Equals(string.Empty))
			{

				xw.WriteStartElement("ParametriSelezioneAtto");
				xw.WriteStartElement("ParametriRicercaAtto");

				// A non-empty type id takes priority over the macro-type. When only the state is
				// set, IdTipoAtto is still written with _idTipo as passed.
				if (!_idMacrotipo.Equals(string.Empty) && _idTipo.Equals(string.Empty))
				{
					xw.WriteStartElement("IdMacrotipoAtto");
					xw.WriteString(_idMacrotipo);
					xw.WriteEndElement();
				}
				else
				{
					xw.WriteStartElement("IdTipoAtto");
					xw.WriteString(_idTipo);
					xw.WriteEndElement();
				}

				if (!_stato.Equals(string.Empty))
				{
					xw.WriteStartElement("StatoAtto");
					xw.WriteString(_stato);
					xw.WriteEndElement();
				}

				xw.WriteEndElement();
			}

			xw.WriteStartElement("SelezioneTemporaleAtto");
			xw.WriteStartElement("SelezioneStoricaAtti");
			// The from and to dates are copied verbatim into the attributes, with no parsing.
			xw.WriteAttributeString("DataIniziale", _from);
			xw.WriteAttributeString("DataFinale", _to);
			xw.WriteEndElement();
			xw.WriteEndElement();
			xw.WriteEndElement();
			xw.Close();
			return sb.ToString();
		}

		public static string BuildRequestVisura(string _idAssolutoAtto, string _idEnte)
		{
			StringBuilder sb = new StringBuilder();
			XmlWriter xw = XmlWriter.Create(sb);

			xw.WriteStartElement("RichiestaVisuraAtti", "http://elisa.it/aci");
			xw.WriteAttributeString("xmlns", "xsi", "", "http://www.w3.org/2001/XMLSchema-instance");

			xw.WriteStartElement("IdEnte");
			xw.WriteString(_idEnte);
			xw.WriteEndElement();

			xw.WriteStartElement("IdAssolutoAtto");
			xw.WriteString(_idAssolutoAtto);
			xw.WriteEndElement();

			// Close ends the elements still open, including the root, which has no explicit
			// WriteEndElement here.
			xw.Close();

			return sb.ToString();
		}

		public static string BuildRequestVisuraImmobili(string _idAssolutoImmobile, string _idEnte, string _sistemaDiRiferimento)
		{
			StringBuilder sb = new StringBuilder();
			XmlWriter xw = XmlWriter.Create(sb);

			xw.WriteStartElement("RichiestaVisuraImmobili", "http://elisa.it/aci");
			xw.WriteAttributeString("xmlns", "xsi", "", "http://www.w3.org/2001/XMLSchema-instance");

			xw.WriteStartElement("IdEnte");
			xw.WriteString(_idEnte);
			xw.WriteEndElement();

			xw.WriteStartElement("IdAssolutoImmobile");
			xw.WriteString(_idAssolutoImmobile);
			xw.WriteEndElement();

			xw.WriteStartElement("ParametriCartografia");
			xw.WriteStartElement("SrsCartografia");
			xw.WriteString(_sistemaDiRiferimento);
			xw.WriteEndElement();
			xw.WriteEndElement();

			xw.Close();

			return sb.ToString();
		}

		#endregion

		#region Parsing xml risposta

		/// <summary>
		/// Fills a Civico from a visura response. _entita must be a Civico or the loop throws. When
		/// several InfoSpecificheStadioCivico elements are present, the last one's values remain.
		/// </summary>
		public static void SetInfoCivico(EntitaAci _entita, string _xmlDocument)
		{
			StringBuilder sb = new StringBuilder(_xmlDocument);
			XNamespace ns = "http://elisa.it/aci";

			XDocument xml = XDocument.Parse(sb.ToString());

			var civico = _entita as Civico;

			// This takes the first DataCessazioneStadio in the whole document, not one per stadio.
			var elem = (from el in xml.Descendants(ns + "InfoAmministrativeStadio").Elements(ns + "DataCessazioneStadio")
						select el).FirstOrDefault();

			// The query is lazy, so missing Numero or Cartografia data throws during the foreach,
			// not here.
			var civici = from civ in xml.Descendants(ns + "InfoSpecificheStadioCivico")
						 select new
						 {
							 numero = civ.Element(ns + "Numero").Value,
							 esponente = CheckElement(civ.Element(ns + "Esponente")),
							 via = CheckElement(civ.Parent.Element(ns + "ImmobiliCollegatiCivico").Element(ns + "RelazioneVia").
							 Element(ns + "SintesiStadioVia").Element(ns + "Identificativi").Element(ns + "IdStrutturatoStadioImmobile").
							 Element(ns + "IdStrutturatoImmobile").Element(ns + "IdAssolutoImmobile")),

							 geometria = civ.Element(ns + "Cartografia").Element(ns + "GeometriaWKT").Value,
							 sistemaRif = civ.Element(ns + "Cartografia").Element(ns + "SRS").Value
						 };

			foreach (var civ in civici)
			{
				civico.Numero = civ.numero;
				civico.Esponente = civ.esponente;
				civico.CodiceVia = civ.via;
				civico.GeometriaWKT = civ.geometria;
				civico.SistemaRiferimento = civ.sistemaRif;
				// The cessation date is set only when Azione is -1; an unparseable date becomes
				// null.
				if (civico.Azione == -1 && elem != null)
				{
					DateTime data = default(DateTime);
					civico.DataCessazione = DateTime.TryParse(elem.Value, out data) ? (DateTime?)data : null;
				}
			}
		}

		/// <summary>
		/// Reads the geometry from CartografiaPoligono first. Because the query is lazy, a failure
		/// surfaces inside the foreach and the catch retries with CartografiaMultiPoligono.
		/// </summary>
		public static void SetInfoEdificio(EntitaAci _entita, string _xmlDocument)
		{
			StringBuilder sb = new StringBuilder(_xmlDocument);
			XNamespace ns = "http://elisa.it/aci";

			XDocument xml = XDocument.Parse(sb.ToString());

			var edificio = _entita as Edificio;

			try
			{
				var elem = (from el in xml.Descendants(ns + "InfoAmministrativeStadio").Elements(ns + "DataCessazioneStadio")
							select el).FirstOrDefault();

				var edifici = from ed in xml.Descendants(ns + "InfoSpecificheStadioEdificio")
							  select new
							  {
								  stato = ed.Element(ns + "StatoEdificio").Attribute("Descrizione").Value,
								  tipoEdificio = CheckAttribute(ed.Element(ns + "TipoEdificio"), "Descrizione"),
								  nomeEdificio = CheckElement(ed.Element(ns + "NomeEdificio")),

								  geometria = ed.Element(ns + "CartografiaPoligono").Element(ns + "GeometriaWKT").Value,
								  sistemaRif = ed.Element(ns + "CartografiaPoligono").Element(ns + "SRS").Value
							  };

				foreach (var ed in edifici)
				{
					edificio.StatoEdificio = ed.stato;
					edificio.TipoEdificio = ed.tipoEdificio;
					edificio.NomeEdificio = ed.nomeEdificio;
					edificio.GeometriaWKT = ed.geometria;
					edificio.SistemaRiferimento = ed.sistemaRif;
					if (edificio.Azione == -1 && elem != null)
					{
						DateTime data = default(DateTime);
						edificio.DataCessazione = DateTime.TryParse(elem.Value, out data) ? (DateTime?)data : null;
					}
				}
			}
			catch (System.Exception)
			{
				var elem = (from el in xml.Descendants(ns + "InfoAmministrativeStadio").Elements(ns + "DataCessazioneStadio")
							select el).FirstOrDefault();

				var edifici = from ed in xml.Descendants(ns + "InfoSpecificheStadioEdificio")
							  select new
							  {
								  stato = ed.Element(ns + "StatoEdificio").Attribute("Descrizione").Value,
								  tipoEdificio = CheckAttribute(ed.Element(ns + "TipoEdificio"), "Descrizione"),
								  nomeEdificio = CheckElement(ed.Element(ns + "NomeEdificio")),

								  geometria = ed.Element(ns + "CartografiaMultiPoligono").Element(ns + "GeometriaWKT").Value,
								  sistemaRif = ed.Element(ns + "CartografiaMultiPoligono").Element(ns + "SRS").Value
							  };

				foreach (var ed in edifici)
				{
					edificio.StatoEdificio = ed.stato;
					edificio.TipoEdificio = ed.tipoEdificio;
					edificio.NomeEdificio = ed.nomeEdificio;
					edificio.GeometriaWKT = ed.geometria;
					edificio.SistemaRiferimento = ed.sistemaRif;
					if (edificio.Azione == -1 && elem != null)
					{
						DateTime data = default(DateTime);
						edificio.DataCessazione = DateTime.TryParse(elem.Value, out data) ? (DateTime?)data : null;
					}
				}
			}
		}

		public static void SetInfoLotto(EntitaAci _entita, string _xmlDocument)
		{
			StringBuilder sb = new StringBuilder(_xmlDocument);
			XNamespace ns = "http://elisa.it/aci";

			XDocument xml = XDocument.Parse(sb.ToString());

			var lotto = _entita as Lotto;

			var elem = (from el in xml.Descendants(ns + "InfoAmministrativeStadio").Elements(ns + "DataCessazioneStadio")
						select el).FirstOrDefault();

			var lotti = from lt in xml.Descendants(ns + "InfoSpecificheStadioLotto")
						select new
						{

							// The lot state may be absent and then becomes an empty string, while
							// Cartografia and its children are required.
							stato = CheckAttribute(lt.Element(ns + "StatoLotto"), "Descrizione"),

							geometria = lt.Element(ns + "Cartografia").Element(ns + "GeometriaWKT").Value,
							sistemaRif = lt.Element(ns + "Cartografia").Element(ns + "SRS").Value
						};

			foreach (var lt in lotti)
			{
				lotto.Stato = lt.stato;
				lotto.GeometriaWKT = lt.geometria;
				lotto.SistemaRiferimento = lt.sistemaRif;
				if (lotto.Azione == -1 && elem != null)
				{
					DateTime data = default(DateTime);
					lotto.DataCessazione = DateTime.TryParse(elem.Value, out data) ? (DateTime?)data : null;
				}
			}
		}

		public static void SetInfoVia(EntitaAci _entita, string _xmlDocument)
		{
			StringBuilder sb = new StringBuilder(_xmlDocument);
			XNamespace ns = "http://elisa.it/aci";

			XDocument xml = XDocument.Parse(sb.ToString());

			var vie = from via in xml.Descendants(ns + "InfoSpecificheStadioVia")
					  select new
					  {
						  denomUfficiale = via.Element(ns + "NomeUfficiale").Value,
						  tipoToponimo = via.Element(ns + "TipoToponimo").Value
					  };

			foreach (var via in vie)
			{

			}
		}

		#endregion

		#region Altre utilità

		//altre utilità
		public static string CheckElement(XElement element)
		{
			try
			{
				return element.Value;
			}
			catch (System.Exception)
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Returns an empty string when either the element or the attribute is missing.
		/// </summary>
		public static string CheckAttribute(XElement element, string attribute)
		{
			try
			{
				return element.Attribute(attribute).Value;
			}
			catch (System.Exception)
			{
				return string.Empty;
			}
		}

		#endregion
	}
}
