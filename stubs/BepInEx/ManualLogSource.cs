// Stand-in for BepInEx's log source: each line goes to standard output as "[Level:Source] text".
using System;

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public string SourceName { get; }

        public void LogInfo(object data)
        {
            Log("Info", data);
        }

        public void LogWarning(object data)
        {
            Log("Warning", data);
        }

        public void LogError(object data)
        {
            Log("Error", data);
        }

        public void LogDebug(object data)
        {
            Log("Debug", data);
        }

        void Log(string level, object data)
        {
            // Writes straight to standard output, whereas BepInEx raises a log event for its
            // listeners.
            Console.WriteLine($"[{level}:{SourceName}] {data}");
        }
    }
}
