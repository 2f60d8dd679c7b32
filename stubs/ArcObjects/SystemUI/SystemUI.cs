// Stand-in of ArcObjects' SystemUI: a command, as ArcMap's command items are.
namespace ESRI.ArcGIS.SystemUI
{
    public interface ICommand
    {
        bool Enabled { get; }
    }
}
