/*
 * Exports the loaded reduced update proposal to a zip file that the user picks, and shows four
 * steps in a progress form. The click handler first copies the proposal's edit mdb to the temp
 * folder and renames its datasets. It then lists the feature classes in that copy whose features
 * carry given TP_MODIF codes, serializes the proposal to XML, and zips these files with the
 * original layers folder, the mxd and any attachments. Each helper returns a file path, or an
 * empty string on failure, and an empty string stops the run at that step marked as error. The
 * class list is read from the renamed copy, so the copy step must come first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.DataManagementTools;
using ESRI.ArcGIS.DataSourcesGDB;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.Desktop.AddIns;
using ESRI.ArcGIS.EditorExt;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessor;
using Ionic.Zip;
using LANRATEC.DBTopo.EditorArcGIS.Properties;
using System.Windows.Forms;
using LANRATEC.DBTopo.EditorArcGIS.DBInterface;
using LANRATEC.DBTopo.EditorArcGIS.Utils;

namespace LANRATEC.DBTopo.EditorArcGIS
{
	/// <summary>
	/// ArcMap button that runs the reduced-proposal export; its only state is the extension
	/// reference.
	/// </summary>
	public class AddInButton_EsportaPropostaRidotta : ESRI.ArcGIS.Desktop.AddIns.Button
	{
		#region variabili

		/// <summary>
		/// Shared editor extension, looked up once in the constructor; it supplies the current
		/// proposal and the extension state that the handlers test.
		/// </summary>
		private AddInExtension_EditorDBTopo estensione = null;

		#endregion variabili

		public AddInButton_EsportaPropostaRidotta()
		{
			estensione = AddIn.FromID<AddInExtension_EditorDBTopo>(ThisAddIn.IDs.AddInExtension_EditorDBTopo);
		}

		protected override void OnClick()
		{
			EsportaProposta();
		}

		/// <summary>
		/// ArcMap calls this repeatedly to enable the button only when the extension is enabled, no
		/// edit session is open and the loaded proposal is reduced; propostaRidotta already implies
		/// a loaded proposal.
		/// </summary>
		protected override void OnUpdate()
		{
			bool enabled = estensione.State == ESRI.ArcGIS.Desktop.AddIns.ExtensionState.Enabled;
			bool isNotEditing = ArcMap.Editor.EditState == ESRI.ArcGIS.Editor.esriEditState.esriStateNotEditing;
			bool propostaCaricata = estensione.PropostaCorrente != null;
			bool propostaRidotta = estensione.PropostaCorrente != null && estensione.PropostaCorrente.Ridotta;

			Enabled = enabled & isNotEditing & propostaCaricata & propostaRidotta;
		}

		private void EsportaProposta()
		{
			frmElaborazioni elaborazioni = null;
			string output = string.Empty;
			try
			{
				// Repeats the reduced check from OnUpdate and stops with a warning, so the export
				// does not run on a full proposal.
				if (!estensione.PropostaCorrente.Ridotta)
				{
					MessageBox.Show("Impossibile esportare la Proposta di Aggiornamento Ridotta, la proposta attualmente caricata non è ridotta", "Esportazione PdA Ridotta", MessageBoxButtons.OK, MessageBoxIcon.Warning);
					return;
				}

				if (MessageBox.Show("Si è sicuri di voler esportare la Proposta di Aggiornamento Ridotta ?", "Conferma esportazione", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
					return;

				using (SaveFileDialog sfd = new SaveFileDialog())
				{
					sfd.Title = "Esporta PdA Ridotta";
					sfd.OverwritePrompt = true;
					sfd.AddExtension = true;
					sfd.Filter = "Zip file (*.zip)|*.zip";
					sfd.DefaultExt = "zip";
					// The suggested name is the normalized proposal name plus a fixed label;
					// AddExtension with DefaultExt appends .zip when the user types no extension.
					sfd.FileName = estensione.PropostaCorrente.NomeNormalizzato + " (Ridotta Esportata)";

					if (sfd.ShowDialog() != DialogResult.OK) return;
					else
						output = sfd.FileName;
				}

				// The dialog has already asked before overwriting, so an existing file is removed
				// and ZipFile.Save writes a new archive in its place.
				if (File.Exists(output))
					File.Delete(output);

				elaborazioni = new frmElaborazioni("Esportazione proposta ridotta");

				UiUtils.SettaFinestra(elaborazioni, ArcMap.Application);

				// Four labels whose indexes 0 to 3 match the values that currentstep takes below.
				elaborazioni.AggiungiOperazioni(new string[] { "Creazione personal geodatabase", "Creazione xml modifiche", "Creazione xml proprietà", "Creazione file zip" });
				elaborazioni.Show();
				// Lets the form paint before the long work that follows runs on the UI thread.
				System.Windows.Forms.Application.DoEvents();

				// Index of the step in progress. Each success marks it Passato, checks for
				// cancellation and advances it; each failure marks it Errore and returns.
				int currentstep = 0;

				elaborazioni.SetStepElaborazione(currentstep, LANRATEC.DBTopo.EditorArcGIS.Stato.InCorso);
				string classiEditate = estensione.PropostaCorrente.WorkspaceClassiEdit;

				// rinomina le classi della mdb
				classiEditate = CopiaERinominaClassi(classiEditate);
				// An empty string is the helper's failure signal. Returning here skips the Close
				// at the end, so the progress form stays open on the failed step.
				if (classiEditate != string.Empty)
				{
					elaborazioni.SetStepElaborazione(currentstep, LANRATEC.DBTopo.EditorArcGIS.Stato.Passato);
					// Cancellation is checked only between steps, not during one.
					if (elaborazioni.Annulla)
					{
						elaborazioni.Annullata();
						return;
					}

					elaborazioni.SetStepElaborazione(++currentstep, LANRATEC.DBTopo.EditorArcGIS.Stato.InCorso);
				}
				else
				{
					elaborazioni.SetStepElaborazione(currentstep, LANRATEC.DBTopo.EditorArcGIS.Stato.Errore);
					return;
				}

				// Reads the renamed copy rather than the original mdb, so the listed names are the
				// names after renaming.
				string xmlClassiEditate = CreaXmlClassiModificate(estensione.PropostaCorrente, classiEditate);

				if (xmlClassiEditate != string.Empty)
				{
					elaborazioni.SetStepElaborazione(currentstep, LANRATEC.DBTopo.EditorArcGIS.Stato.Passato);
					if (elaborazioni.Annulla)
					{
						elaborazioni.Annullata();
						return;
					}

					elaborazioni.SetStepElaborazione(++currentstep, LANRATEC.DBTopo.EditorArcGIS.Stato.InCorso);
				}
				else
				{
					elaborazioni.SetStepElaborazione(currentstep, LANRATEC.DBTopo.EditorArcGIS.Stato.Errore);
					return;
				}

				// path cartella strati originali
				string stratiOrig = Path.Combine(estensione.PropostaCorrente.WorkspaceStratiOrig, "zona");

				// path progetto mxd
				string progettoMXD = estensione.PropostaCorrente.ProgettoMXD;

				// path cartella allegati
				string cartellaAllegati = estensione.PropostaCorrente.CartellaAllegatiPdARidotta;

				// crea xml proprieta
				string pathProprieta = CreaXmlProprieta(estensione.PropostaCorrente);

				// Same pass, cancel and advance pattern, here for the properties XML at step index
				// 2.
				if (pathProprieta != string.Empty)
				{
					elaborazioni.SetStepElaborazione(currentstep, LANRATEC.DBTopo.EditorArcGIS.Stato.Passato);
					if (elaborazioni.Annulla)
					{
						elaborazioni.Annullata();
						return;
					}

					elaborazioni.SetStepElaborazione(++currentstep, LANRATEC.DBTopo.EditorArcGIS.Stato.InCorso);
				}
				else
				{
					elaborazioni.SetStepElaborazione(currentstep, LANRATEC.DBTopo.EditorArcGIS.Stato.Errore);
					return;
				}

				//creo il file zip
				try
				{
					// Archive layout: the renamed mdb goes under the edit-classes folder, the
					// original layers under the layers folder plus \zona, the mxd and both XML
					// files at the root, and any attachments under the attachments folder and the
					// proposal name.
					using (ZipFile fileZip = new ZipFile())
					{
						fileZip.AddFile(classiEditate, Resources.PATH_PRENOTAZIONE_CLASSI_EDIT);
						fileZip.AddDirectory(stratiOrig, (Resources.PATH_PRENOTAZIONE_STRATI + "\\zona"));
						fileZip.AddFile(progettoMXD, string.Empty);

						// Attachments are optional; if the folder is missing they are simply left
						// out of the archive.
						if (Directory.Exists(cartellaAllegati))
						{
							// costruiamo il path degli allegati
							string pathAlleg = string.Format("{0}/{1}", Resources.PATH_ALLEGATI, estensione.PropostaCorrente.NomeNormalizzato);
							// With normalized name P, the attachment entries sit under
							// PATH_ALLEGATI/P inside the zip.
							fileZip.AddDirectory(cartellaAllegati, pathAlleg);
						}

						fileZip.AddFile(pathProprieta, string.Empty);
						fileZip.AddFile(xmlClassiEditate, string.Empty);
						fileZip.Save(output);
					}
				}
				catch (Exception ex)
				{
					// Zip failures have their own handler so that step 3 is marked as error in the
					// form; the outer handler below only logs the error and warns the user.
					System.Windows.Forms.MessageBox.Show("ATTENZIONE: si è verificato un errore nella esportazione della proposta ridotta, verificare il file di log", "Esportazione PdA Ridotta", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
					UiUtils.log_error("Errore creazione zip", ex);
					elaborazioni.SetStepElaborazione(currentstep, LANRATEC.DBTopo.EditorArcGIS.Stato.Errore);
					return;
				}

				// All four steps are done; the form is closed after the try block.
				elaborazioni.SetStepElaborazione(currentstep, LANRATEC.DBTopo.EditorArcGIS.Stato.Passato);
			}
			catch (Exception ex)
			{
				// Any exception outside the zip step lands here. It is logged and reported, and
				// the progress form, if shown, is left open.
				UiUtils.log_error("Errore inaspettato di esportazione proposta ridotta", ex);
				System.Windows.Forms.MessageBox.Show("ATTENZIONE: si è verificato un errore nella esportazione della proposta ridotta, verificare il file di log", "Esportazione PdA Ridotta", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
				return;
			}

			// Reached only when every step passed, because every other path returns earlier.
			if (elaborazioni != null)
				elaborazioni.Close();

			System.Windows.Forms.MessageBox.Show("PdA ridotta esportata correttamente nel file\n" + output, "Esportazione PdA Ridotta", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
		}

		/// <summary>
		/// Crea un file xml contenente il nome delle classi editate nella proposta ridotta
		/// </summary>		
		/// <returns>path xml ( "" se non sono state editate classi )</returns>
		private string CreaXmlClassiModificate(PropostaAggiornamento propostaAggiornamento, string mdbPrincipale)
		{
			// Opens the mdb at mdbPrincipale, counts matching features in each feature class of
			// its first feature dataset, and serializes the names of classes with at least one
			// match as a List<string>. Returns the XML path, or an empty string if anything
			// throws.
			string result = string.Empty;

			string path = Path.GetTempPath();
			// Dots and spaces become underscores: "Zona 1.2" gives "Zona_1_2_classi_editate.xml"
			// in the temp folder, so a later export with the same name replaces it.
			string nomeFile = propostaAggiornamento.NomeNormalizzato.Replace(".", "_").Replace(" ", "_") + "_classi_editate.xml";
			string output = Path.Combine(path, nomeFile);

			try
			{
				// se è già esistente lo cancello
				if (File.Exists(output))
					File.Delete(output);
				List<string> classiEditate = new List<string>();

				Type factoryType;
				IWorkspaceFactory pWorkspaceFact = null;
				IWorkspace pWorkspace = null;
				IEnumDataset pEnumDataset = null;
				IDataset pDataset = null;
				IFeatureDataset pFeatureDataset = null;
				IQueryFilter pQueryFilter = null;
				IEnumDataset pEnumDatasetChild = null;
				IDataset pDatasetChild = null;

				factoryType = typeof(AccessWorkspaceFactoryClass);
				pWorkspaceFact = (IWorkspaceFactory)Activator.CreateInstance(factoryType);
				// Opened as an Access personal geodatabase; the caller passes the renamed temp
				// copy.
				pWorkspace = pWorkspaceFact.OpenFromFile(mdbPrincipale, 0);
				pEnumDataset = pWorkspace.get_Datasets(esriDatasetType.esriDTFeatureDataset);
				// Only the first feature dataset is examined; an mdb with none leaves
				// pFeatureDataset null, and the Subsets access below ends in the catch with an
				// empty result.
				pDataset = pEnumDataset.Next();
				// The enumerator is released as soon as its first item has been taken.
				ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(pEnumDataset);
				pEnumDataset = null;
				pFeatureDataset = pDataset as IFeatureDataset;

				pQueryFilter = new QueryFilterClass();
				// A class counts as edited when any of its features has TP_MODIF in this fixed set
				// of codes.
				pQueryFilter.WhereClause = "TP_MODIF IN (11, 12, 13, 14, 15, 110, 111, 112, 113, 114, 115)";

				pEnumDatasetChild = pFeatureDataset.Subsets;
				pDatasetChild = pEnumDatasetChild.Next();
				while (pDatasetChild != null)
				{
					IFeatureClass pFeatureClass = pDatasetChild as IFeatureClass;

					// Subsets that are not feature classes are skipped without being queried.
					if (pFeatureClass == null)
					{
						pDatasetChild = pEnumDatasetChild.Next();
						continue;
					}

					// Each class is added at most once, by its dataset name, in enumeration order.
					if (pFeatureClass.FeatureCount(pQueryFilter) > 0)
						classiEditate.Add(pDatasetChild.Name);

					pDatasetChild = pEnumDatasetChild.Next();
				}

				ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(pEnumDatasetChild);
				pEnumDatasetChild = null;
				pQueryFilter = null;
				pFeatureDataset = null;
				pDataset = null;
				pWorkspace = null;
				pWorkspaceFact = null;

				// XmlSerializer on a List<string> writes an ArrayOfString root with one string
				// element per class. An empty list still produces a file, so only an exception
				// yields an empty result.
				System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(classiEditate.GetType());

				System.Xml.XmlWriterSettings settings = new System.Xml.XmlWriterSettings();
				settings.Encoding = Encoding.UTF8;
				settings.Indent = true;
				settings.IndentChars = "\t";
				settings.NewLineChars = Environment.NewLine;
				settings.ConformanceLevel = System.Xml.ConformanceLevel.Document;

				// The XML is serialized to memory first, then decoded as UTF-8 and written through
				// a StreamWriter to the path cleared above.
				using (MemoryStream memStream = new MemoryStream())
				{
					using (System.Xml.XmlWriter xmlWriter = System.Xml.XmlWriter.Create(memStream, settings))
					{
						serializer.Serialize(xmlWriter, classiEditate);
					}

					using (TextWriter textWriter = new StreamWriter(output))
					{
						textWriter.Write(Encoding.UTF8.GetString(memStream.ToArray()));
					}
				}

				result = output;
			}
			catch (Exception ex)
			{
				UiUtils.log_error("Errore creazione xml classi modificate", ex);
				result = string.Empty;
			}
			return result;
		}

		/// <summary>
		/// Copia le classi della mdb principale in una nuova mdb e le rinomina con il suffisso RESources.SUFFISSO_CLASSI_RINOMINATE
		/// </summary>
		/// <param name="mdbPrincipale"></param>
		/// <returns>path mdb - stringa vuota se c'è stato un problema</returns>
		private string CopiaERinominaClassi(string mdbPrincipale)
		{
			// Copies the mdb to the temp folder and renames every renamable dataset in the copy by
			// appending the rename suffix. It then merges each deletion-suffixed class into its
			// base class and deletes it. Returns the copy's path, or an empty string if an
			// exception escapes.
			string result = string.Empty;

			Type factoryType;
			IWorkspaceFactory pWorkspaceFact = null;
			IWorkspace pWorkspace = null;

			try
			{
				// copia la mdb principale
				string folderMDB = Path.GetTempPath();
				string nomeFile = Path.GetFileName(mdbPrincipale);
				// The copy keeps the same file name in the temp folder. An existing copy is
				// deleted first, because File.Copy without overwrite throws when the target
				// exists.
				string mdbSecondaria = Path.Combine(folderMDB, nomeFile);

				// se già esistente la cancello
				if (File.Exists(mdbSecondaria))
					File.Delete(mdbSecondaria);

				File.Copy(mdbPrincipale, mdbSecondaria);

				// apre la mdb secondaria
				factoryType = typeof(AccessWorkspaceFactoryClass);
				pWorkspaceFact = (IWorkspaceFactory)Activator.CreateInstance(factoryType);
				pWorkspace = pWorkspaceFact.OpenFromFile(mdbSecondaria, 0);

				IEnumDataset pEnumDataset = null;
				IDataset pDataset = null;

				//preleva tutti gli elementi da rinominare
				List<IDataset> pDatasetSubFields = new List<IDataset>();
				// Collects the top-level datasets and, through AggiungiFigli, the classes inside
				// each feature dataset before any rename, so the renaming happens outside the
				// enumeration.
				pEnumDataset = pWorkspace.get_Datasets(esriDatasetType.esriDTAny);
				pDataset = pEnumDataset.Next();
				while (pDataset != null)
				{
					pDatasetSubFields.Add(pDataset);

					if (pDataset is IFeatureDataset)
						AggiungiFigli(pDatasetSubFields, pDataset as IFeatureDataset);

					pDataset = pEnumDataset.Next();
				}

				List<string> nomiOriginali = new List<string>();

				ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(pEnumDataset);
				pEnumDataset = null;

				// esegue effettivamente la rinomina
				foreach (IDataset ds in pDatasetSubFields)
				{
					// Datasets that refuse renaming keep their names.
					if (ds.CanRename())
					{
						string nomeOrig = ds.Name;

						if (nomeOrig.EndsWith(Properties.Resources.SUFFISSO_CLASSI_RINOMINATE))
						{
							// se il nome termina con RESources.SUFFISSO_CLASSI_RINOMINATE non la devo rinominare poichè
							// l'ho creata durante la rinomina di un'altra classe
							continue;
						}

						// costruisco il nome della classe
						string nomeNew = nomeOrig + Resources.SUFFISSO_CLASSI_RINOMINATE;

						// Deletion classes are recorded under their new name for the merge below:
						// with deletion suffix D and rename suffix R, NAME+D becomes NAME+D+R.
						if (nomeOrig.EndsWith(Resources.SUFFISSO_CLASSI_CANCELLAZIONE))
							nomiOriginali.Add(nomeNew);

						// A failed rename is only logged; the loop continues and that dataset
						// keeps its old name.
						try
						{
							ds.Rename(nomeNew);
						}
						catch (Exception ex)
						{
							UiUtils.log_error("Errore rinomina dataset", ex);
						}
					}
				}

				string suffissoCancellazioneRinominata = Resources.SUFFISSO_CLASSI_CANCELLAZIONE + Resources.SUFFISSO_CLASSI_RINOMINATE;

				IFeatureWorkspace pFeatureWorkspace = pWorkspace as IFeatureWorkspace;

				Geoprocessor pGP = new Geoprocessor();
				// The geoprocessor works inside the copy and adds nothing to the map.
				pGP.SetEnvironmentValue("workspace", mdbSecondaria);
				pGP.AddOutputsToMap = false;

				#region cancella le tabelle originali e tiene solamente quelle rename
				foreach (string cClasse in nomiOriginali)
				{
					// Maps NAME+D+R to NAME+R, the renamed base class that receives the deletion
					// features.
					string cClasseRename = cClasse.Replace(suffissoCancellazioneRinominata, Resources.SUFFISSO_CLASSI_RINOMINATE);

					// apro le classi
					IFeatureClass pFC1 = pFeatureWorkspace.OpenFeatureClass(cClasse);
					// OpenFeatureClass throws if either class is missing, for instance after a
					// failed rename above, and that sends the whole method to the catch.
					IFeatureClass pFC2 = pFeatureWorkspace.OpenFeatureClass(cClasseRename);

					// lancio l'append fra le due classi
					ESRI.ArcGIS.DataManagementTools.Append pAppend = new ESRI.ArcGIS.DataManagementTools.Append();
					pAppend.inputs = pFC1;
					pAppend.target = pFC2;

					// Append copies every feature of the deletion class into the base class.
					pGP.Execute(pAppend, null);

					pAppend = null;

					// cancello la classe originale Resources.SUFFISSO_CLASSI_CANCELLAZIONE and Resources.SUFFISSO_CLASSI_RINOMINATE
					IDataset pDS = pFC1 as IDataset;

					// Once its features have been appended, the deletion class is dropped, so the
					// copy keeps only the renamed base classes.
					if (pDS.CanDelete())
						pDS.Delete();

					ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(pFC2);
					ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(pFC1);
				}
				#endregion

				pGP = null;
				pFeatureWorkspace = null;
				// Released and nulled here so the finally block does not release it a second time.
				ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(pWorkspace);
				pWorkspace = null;
				pWorkspaceFact = null;

				result = mdbSecondaria;
			}
			catch (Exception ex)
			{
				UiUtils.log_error("Errore imprevisto copia e rinomina classi", ex);
				result = string.Empty;
			}
			finally
			{
				if (pWorkspace != null)
					ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(pWorkspace);
				// Forces collection of COM wrappers that were never released explicitly, such as
				// the datasets gathered in the list.
				GC.Collect();
				GC.WaitForPendingFinalizers();
			}

			return result;
		}

		/// <summary>
		/// Appends every direct subset of the feature dataset to elencoDS and releases the
		/// enumerator; deeper levels are not walked.
		/// </summary>
		private void AggiungiFigli(List<IDataset> elencoDS, IFeatureDataset pFeatureDataset)
		{
			IEnumDataset pEnumDS = pFeatureDataset.Subsets;

			IDataset pDS = pEnumDS.Next();
			while (pDS != null)
			{
				elencoDS.Add(pDS);
				pDS = pEnumDS.Next();
			}

			ESRI.ArcGIS.ADF.ComReleaser.ReleaseCOMObject(pEnumDS);
			pEnumDS = null;
		}

		/// <summary>
		/// Crea un file xml con le proprietà della PdA richiesta
		/// </summary>
		/// <returns>il path del file xml generato - stringa vuota se non è stato creato</returns>
		private string CreaXmlProprieta(PropostaAggiornamento propostaAggiornamento)
		{
			// Serializes the whole proposal with XmlSerializer, using its runtime type, into
			// <normalized name>_properties.xml in the temp folder, with the same underscore rule
			// as the class list. Returns that path, or an empty string if deleting, serializing or
			// writing throws.
			string output = string.Empty;

			string path = Path.GetTempPath();
			string nomeFile = propostaAggiornamento.NomeNormalizzato.Replace(".", "_").Replace(" ", "_") + "_properties.xml";
			output = Path.Combine(path, nomeFile);

			try
			{
				// se è già esistente lo cancello
				if (File.Exists(output))
					File.Delete(output);

				System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(propostaAggiornamento.GetType());

				System.Xml.XmlWriterSettings settings = new System.Xml.XmlWriterSettings();
				settings.Encoding = Encoding.UTF8;
				settings.Indent = true;
				settings.IndentChars = "\t";
				settings.NewLineChars = Environment.NewLine;
				settings.ConformanceLevel = System.Xml.ConformanceLevel.Document;

				using (MemoryStream memStream = new MemoryStream())
				{
					using (System.Xml.XmlWriter xmlWriter = System.Xml.XmlWriter.Create(memStream, settings))
					{
						serializer.Serialize(xmlWriter, propostaAggiornamento);
					}

					using (TextWriter textWriter = new StreamWriter(output))
					{
						textWriter.Write(Encoding.UTF8.GetString(memStream.ToArray()));
					}
				}
			}
			catch (Exception ex)
			{
				UiUtils.log_error("Errore creazione xml", ex);
				return string.Empty;
			}
			return output;
		}

	}
}
