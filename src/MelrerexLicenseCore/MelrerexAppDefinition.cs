/*
 * Holds the settings DetailedMelrerexWindow reads: name and version form its title, brand texts
 * fill the sidebar, and Modules sets the navigation order.
 */
using System.Collections.Generic;

namespace MelrerexAppFramework
{
    public class MelrerexAppDefinition
    {
        public string AppName { get; set; } = "";
        public string AppVersion { get; set; } = "";
        public string Brand { get; set; } = "";
        public string Title { get; set; } = "";
        public string Subtitle { get; set; } = "";
        /// <summary>
        /// Used for styled buttons and the brand text unless replaced.
        /// </summary>
        public string AccentColor { get; set; } = "#8B5CF6";
        public string DataFileName { get; set; } = "";
        public List<MelrerexModuleDefinition> Modules { get; set; } = new();
    }
}
