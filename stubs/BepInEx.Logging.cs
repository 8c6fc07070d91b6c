// Stand-in for the BepInEx plug-in loader's logger.
namespace BepInEx.Logging;

public class ManualLogSource(string sourceName)
{
    public void LogInfo(object data) => System.Console.WriteLine($"[Info: {sourceName}] {data}");
}
