using System.Configuration;
using System.IO;

namespace LANRATEC.DBTopo.EditorArcGIS.Properties {

    // L'add-in è una libreria caricata da ArcMap: le impostazioni si leggono dal suo
    // LANRATEC.DBTopo.EditorArcGIS.dll.config (quello che l'installazione modifica), non dal config di ArcMap.
    [SettingsProvider(typeof(ProviderImpostazioniDll))]
    internal sealed partial class Settings {
    }

    /// <summary>
    /// Legge la sezione applicationSettings del .dll.config accanto all'assembly; un valore assente
    /// resta quello di default del designer. I percorsi scritti con il separatore di Windows (l'installazione
    /// aggiunge \LocalRepository) si leggono con quello del sistema, come i percorsi dei workspace.
    /// </summary>
    internal class ProviderImpostazioniDll : LocalFileSettingsProvider {

        public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext context, SettingsPropertyCollection properties) {
            Configuration config = ConfigurationManager.OpenExeConfiguration(typeof(Settings).Assembly.Location);
            ClientSettingsSection sezione = config.GetSection("applicationSettings/" + typeof(Settings).FullName) as ClientSettingsSection;
            SettingsPropertyValueCollection valori = new SettingsPropertyValueCollection();
            foreach (SettingsProperty proprieta in properties) {
                SettingsPropertyValue valore = new SettingsPropertyValue(proprieta);
                SettingElement elemento = sezione != null ? sezione.Settings.Get(proprieta.Name) : null;
                if (elemento != null) valore.SerializedValue = elemento.Value.ValueXml.InnerText.Replace('\\', Path.DirectorySeparatorChar);
                valori.Add(valore);
            }
            return valori;
        }
    }
}
