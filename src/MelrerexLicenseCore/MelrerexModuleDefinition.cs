/*
 * Describes one navigable module: the window turns Title, Subtitle and WorkflowHint into its page
 * header, then calls CustomViewBuilder once to fill the content panel below.
 */
using System;
using System.Windows.Controls;

namespace MelrerexAppFramework
{
    public class MelrerexModuleDefinition
    {
        public string Key { get; set; } = "";
        public string Title { get; set; } = "";
        public string Subtitle { get; set; } = "";
        public string SingularName { get; set; } = "";
        public string MetricLabel { get; set; } = "";
        public string WorkflowHint { get; set; } = "";

        // Modülün görünümünü dolduran kurucu: (içerik paneli, pencere)
        public Action<StackPanel, DetailedMelrerexWindow>? CustomViewBuilder { get; set; }
    }
}
