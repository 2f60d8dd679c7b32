using ESRI.ArcGIS.Geometry;
using LANRATEC.DBTopo.EditorArcGIS;
using System;
using System.Linq;
using System.Windows.Data;
using System.Windows;
using DBTopo_net;

namespace LANRATEC.DBTopo.EditorArcGIS
{
    /// <summary>
    /// Converte un classi in rapporto al valore di default presente
    /// http://support.esri.com/en/knowledgebase/techarticles/detail/43062
    /// </summary>
    public class ClassToVisibilityValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Visibility visibility = Visibility.Visible;
            if (value != null)
            {
                string classe = value.ToString();
                // Without the static extension, the value stays Visible apart from NEGATE. FONTE
                // matches in any case and is hidden only for parameter WHAT. Other classes stay
                // visible only if a default sets ID_E to [NEWGUID].
                if (AddInButton_CopiaESostituisci.estensioneStatica != null)
                    if (classe.ToUpper() == "FONTE")
                        visibility = string.Compare(parameter as string, "WHAT") == 0 ? Visibility.Collapsed : Visibility.Visible;
                    else if (AddInButton_CopiaESostituisci.estensioneStatica.ValoriDefault.Count(predicate => predicate.Classe == classe && predicate.Campo == "ID_E" && predicate.Valore == "[NEWGUID]") == 0)
                        visibility = Visibility.Collapsed;
            }

            // NEGATE inverts every outcome, including the Visible given for a null value.
            if (parameter != null)
                if (string.Compare(parameter as string, "NEGATE") == 0)
                    return visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;

            return visibility;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
