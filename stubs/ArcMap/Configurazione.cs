// Stand-in of ArcMap: an add-in's Config.xml (the Config.esriaddinx packed into the .esriAddIn), as
// the host reads it. Namespace http://schemas.esri.com/Desktop/AddIns; the layout:
//
// <ESRI.Configuration xmlns="http://schemas.esri.com/Desktop/AddIns">
//   <Name>...</Name> <AddInID>{guid}</AddInID> <Description>...</Description> <Version>4.0.0</Version>
//   <Author>...</Author> <Company>...</Company> <Date>dd/MM/yyyy</Date>
//   <Targets> <Target name="Desktop" version="10.8" /> </Targets>     the oldest release it runs on
//   <AddIn language="CLR" library="Assembly.dll" namespace="Root.Namespace">   the library is in Install/
//     <ArcMap>
//       <Commands>                                       class: a type of the namespace; a nested
//         <Button id="..." class="Class" caption="..." category="..." tip="..." />   one as Outer+Inner
//         <Tool id="..." class="..." caption="..." category="..." />
//         <ComboBox id="..." class="..." caption="..." category="..." />
//       </Commands>
//       <Extensions>
//         <Extension id="..." class="..." productName="..." autoLoad="true" />   autoLoad="false": made
//       </Extensions>                                                           when first asked (FromID)
//       <Toolbars>
//         <Toolbar id="..." caption="..." showInitially="true">
//           <Items> <Button refID="command id" separator="true" /> <Tool refID="..." /> <ComboBox refID="..." /> </Items>
//         </Toolbar>
//       </Toolbars>
//       <DockableWindows>
//         <DockableWindow id="..." class="Outer+AddinImpl" caption="..." />
//       </DockableWindows>
//       <Editor> <Extensions> <Extension id="..." class="..." /> </Extensions> </Editor>   the editor's
//     </ArcMap>                                                                           extensions
//   </AddIn>
// </ESRI.Configuration>
//
// Every id is unique; a command on a toolbar is one of the Commands. Components are created in this
// order: extensions (autoLoad), editor extensions, commands, dockable windows; each once.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace ArcMap
{
    /// <summary>One component an add-in declares: Button, Tool, ComboBox, Extension, EditorExtension or DockableWindow.</summary>
    public sealed class ComponenteAddIn
    {
        public string Tipo { get; internal set; }
        public string Id { get; internal set; }
        public string Classe { get; internal set; }
        public string Caption { get; internal set; }
        public string Categoria { get; internal set; }
        public bool AutoLoad { get; internal set; }
    }

    public sealed class BarraAddIn
    {
        public string Id { get; internal set; }
        public string Caption { get; internal set; }
        public bool Visibile { get; internal set; }
        /// <summary>The ids of the toolbar's commands; a separator comes before those marked.</summary>
        public List<KeyValuePair<string, bool>> Voci { get; } = new List<KeyValuePair<string, bool>>();
    }

    public sealed class ConfigAddIn
    {
        internal static readonly XNamespace Ns = "http://schemas.esri.com/Desktop/AddIns";
        public string Nome { get; private set; }
        public string Id { get; private set; }
        public string Versione { get; private set; }
        public string Descrizione { get; private set; }
        public string Autore { get; private set; }
        public string Azienda { get; private set; }
        public string VersioneMinima { get; private set; }
        public string Libreria { get; private set; }
        public string Namespace { get; private set; }
        public List<ComponenteAddIn> Componenti { get; } = new List<ComponenteAddIn>();
        public List<BarraAddIn> Barre { get; } = new List<BarraAddIn>();
        /// <summary>The folder the package was unpacked into.</summary>
        public string Cartella { get; internal set; }

        internal static ConfigAddIn Leggi(XDocument documento)
        {
            XElement radice = documento.Root;
            string Testo(string nome) => radice.Element(Ns + nome)?.Value.Trim();
            XElement addIn = radice.Element(Ns + "AddIn") ?? throw new FormatException("Config.xml senza l'elemento AddIn");
            if ((string)addIn.Attribute("language") != "CLR") throw new NotSupportedException("Add-in in linguaggio " + (string)addIn.Attribute("language"));
            XElement arcMap = addIn.Element(Ns + "ArcMap") ?? addIn;
            var config = new ConfigAddIn
            {
                Nome = Testo("Name"), Id = Testo("AddInID") ?? throw new FormatException("Config.xml senza AddInID"), Versione = Testo("Version"),
                Descrizione = Testo("Description"), Autore = Testo("Author"), Azienda = Testo("Company"),
                VersioneMinima = (string)radice.Element(Ns + "Targets")?.Elements(Ns + "Target").FirstOrDefault(t => (string)t.Attribute("name") == "Desktop")?.Attribute("version"),
                Libreria = (string)addIn.Attribute("library") ?? throw new FormatException("Config.xml: AddIn senza library"),
                Namespace = (string)addIn.Attribute("namespace") ?? ""
            };

            void Aggiungi(XElement e, string tipo) => config.Componenti.Add(new ComponenteAddIn
            {
                Tipo = tipo, Id = (string)e.Attribute("id") ?? throw new FormatException("Config.xml: " + tipo + " senza id"),
                Classe = (string)e.Attribute("class") ?? throw new FormatException("Config.xml: " + tipo + " " + (string)e.Attribute("id") + " senza class"),
                Caption = (string)e.Attribute("caption"), Categoria = (string)e.Attribute("category"), AutoLoad = (bool?)e.Attribute("autoLoad") ?? false
            });

            foreach (XElement e in arcMap.Element(Ns + "Extensions")?.Elements(Ns + "Extension") ?? new XElement[0]) Aggiungi(e, "Extension");
            foreach (XElement e in arcMap.Element(Ns + "Editor")?.Element(Ns + "Extensions")?.Elements(Ns + "Extension") ?? new XElement[0]) Aggiungi(e, "EditorExtension");
            foreach (XElement e in arcMap.Element(Ns + "Commands")?.Elements() ?? new XElement[0])
            {
                string tipo = e.Name.LocalName;
                if (tipo != "Button" && tipo != "Tool" && tipo != "ComboBox") throw new NotSupportedException("Config.xml: comando di tipo " + tipo);
                Aggiungi(e, tipo);
            }
            foreach (XElement e in arcMap.Element(Ns + "DockableWindows")?.Elements(Ns + "DockableWindow") ?? new XElement[0]) Aggiungi(e, "DockableWindow");
            var doppi = config.Componenti.GroupBy(c => c.Id).Where(g => g.Count() > 1).Select(g => g.Key).ToList();
            if (doppi.Count > 0) throw new FormatException("Config.xml: id ripetuti: " + string.Join(", ", doppi));

            foreach (XElement t in arcMap.Element(Ns + "Toolbars")?.Elements(Ns + "Toolbar") ?? new XElement[0])
            {
                var barra = new BarraAddIn { Id = (string)t.Attribute("id"), Caption = (string)t.Attribute("caption"), Visibile = (bool?)t.Attribute("showInitially") ?? true };
                foreach (XElement voce in t.Element(Ns + "Items")?.Elements() ?? new XElement[0])
                {
                    string id = (string)voce.Attribute("refID") ?? throw new FormatException("Config.xml: voce della barra " + barra.Id + " senza refID");
                    if (!config.Componenti.Any(c => c.Id == id && (c.Tipo == "Button" || c.Tipo == "Tool" || c.Tipo == "ComboBox")))
                        throw new FormatException("Config.xml: la barra " + barra.Id + " nomina un comando non dichiarato: " + id);
                    barra.Voci.Add(new KeyValuePair<string, bool>(id, (bool?)voce.Attribute("separator") ?? false));
                }
                config.Barre.Add(barra);
            }
            return config;
        }
    }
}
