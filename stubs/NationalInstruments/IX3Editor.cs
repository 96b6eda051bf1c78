// Stand-in for the editor's plug-in interface that the parts call (called members only); the host
// program implements it.
namespace NationalInstruments.X3.PluginInterfaces
{
    public interface IX3Editor
    {
        /// <summary>The family name with the editor's fallback fonts, for a FontFamily.</summary>
        string GetFontFamilyStringWithFallbacks(string family);
    }
}
