// Stand-in for the maker's TS.MvvmLight library: its BindBase is handed on to the MvvmLightLibs
// package, whose ObservableObject raises PropertyChanged by name and by property expression.
namespace TS.MvvmLight
{
    public class BindBase : GalaSoft.MvvmLight.ObservableObject
    {
    }
}
