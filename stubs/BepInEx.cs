// Stand-in for the BepInEx plug-in loader: the plug-in attribute and base class.
using System.Reflection;

namespace BepInEx;

public sealed class BepInPlugin : System.Attribute
{
    /// <summary>
    /// Drops GUID and Version, which BepInEx keeps as properties.
    /// </summary>
    public BepInPlugin(string GUID, string Name, string Version) { this.Name = Name; }
    public string Name { get; }
}
public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour
{
    protected Logging.ManualLogSource Logger { get; }
    protected BaseUnityPlugin() { Logger = new Logging.ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name); }
}
