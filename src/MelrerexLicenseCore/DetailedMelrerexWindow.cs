/*
 * Builds a WPF window from a MelrerexAppDefinition, with a left sidebar of brand texts, one
 * navigation button per module, a bottom status bar and a central host for the selected module's
 * page. A button click calls ShowModule. On the first visit ShowModule builds a scrollable page,
 * lets the module's CustomViewBuilder fill its inner panel and caches the result. Builders receive
 * the window itself so they can call AddStyledButton and SetStatusText.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MelrerexAppFramework
{
    public class DetailedMelrerexWindow : Window
    {
        /// <summary>
        /// Keyed by module reference, since the module class defines no equality of its own, so two
        /// definitions with the same Key get separate views.
        /// </summary>
        private readonly Dictionary<MelrerexModuleDefinition, ScrollViewer> _moduleViews = new();
        /// <summary>
        /// Added last to the DockPanel, so it fills whatever space the docked sidebar and status
        /// bar leave.
        /// </summary>
        private readonly ContentControl _moduleHost = new();
        private readonly TextBlock _statusText;

        public Brush AccentBrush { get; }

        public DetailedMelrerexWindow(MelrerexAppDefinition definition)
        {
            // Set first because the sidebar brand text and every non-danger styled button read it;
            // an unparsable color string makes the constructor throw.
            AccentBrush = BrushFromHex(definition.AccentColor);
            // For example AppName "Demo" and AppVersion "1.2" give the title "Demo v1.2".
            Title = $"{definition.AppName} v{definition.AppVersion}";
            Width = 1280;
            Height = 820;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Background = BrushFromHex("#0F172A");
            Foreground = Brushes.White;

            var root = new DockPanel();
            Content = root;

            // Yan menü: marka, başlık ve modül düğmeleri
            var sideBar = new StackPanel { Width = 260, Background = BrushFromHex("#111827") };
            DockPanel.SetDock(sideBar, Dock.Left);
            root.Children.Add(sideBar);

            sideBar.Children.Add(new TextBlock { Text = definition.Brand, Foreground = AccentBrush, FontSize = 22, FontWeight = FontWeights.Bold, Margin = new Thickness(20, 24, 20, 6) });
            sideBar.Children.Add(new TextBlock { Text = definition.Title, Foreground = Brushes.White, FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(20, 0, 20, 4) });
            sideBar.Children.Add(new TextBlock { Text = definition.Subtitle, Foreground = BrushFromHex("#94A3B8"), FontSize = 11.5, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(20, 0, 20, 20) });

            // Buttons appear in list order, and each click lambda captures its own module
            // instance.
            foreach (var module in definition.Modules)
            {
                var navButton = new Button { Content = module.Title, Height = 40, Margin = new Thickness(12, 0, 12, 8), HorizontalContentAlignment = HorizontalAlignment.Left };
                navButton.Click += (s, e) => ShowModule(module);
                sideBar.Children.Add(navButton);
            }

            // Alt durum çubuğu
            _statusText = new TextBlock { Text = "Hazır", Foreground = BrushFromHex("#94A3B8") };
            var statusBar = new Border
            {
                Background = BrushFromHex("#111827"),
                BorderBrush = BrushFromHex("#1E293B"),
                BorderThickness = new Thickness(0, 1, 0, 0),
                Padding = new Thickness(16, 6, 16, 6),
                Child = _statusText
            };
            // Both docked children must be added before _moduleHost, because the DockPanel
            // stretches its last child over the remaining area.
            DockPanel.SetDock(statusBar, Dock.Bottom);
            root.Children.Add(statusBar);
            root.Children.Add(_moduleHost);

            // İlk modül, alt sınıfın kurucusunda eklenen stiller yerleştikten sonra gösterilir
            Loaded += (s, e) =>
            {
                // An empty Modules list leaves the host blank until nothing is ever selected.
                if (definition.Modules.Count > 0) ShowModule(definition.Modules[0]);
            };
        }

        // Her modülün görünümü ilk gösterildiğinde kurulur ve sonra saklanır
        private void ShowModule(MelrerexModuleDefinition module)
        {
            // A cached view is shown unchanged, so the builder runs once per module and control
            // state survives switching.
            if (!_moduleViews.TryGetValue(module, out var view))
            {
                var page = new StackPanel { Margin = new Thickness(24) };
                page.Children.Add(new TextBlock { Text = module.Title, FontSize = 26, FontWeight = FontWeights.Bold, Foreground = Brushes.White });
                page.Children.Add(new TextBlock { Text = module.Subtitle, Foreground = BrushFromHex("#94A3B8"), TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 4, 0, 12) });
                page.Children.Add(new Border
                {
                    Background = BrushFromHex("#1E293B"),
                    BorderBrush = BrushFromHex("#334155"),
                    BorderThickness = new Thickness(1),
                    CornerRadius = new CornerRadius(6),
                    Padding = new Thickness(12, 8, 12, 8),
                    Margin = new Thickness(0, 0, 0, 18),
                    Child = new TextBlock { Text = module.WorkflowHint, Foreground = Brushes.LightGray, TextWrapping = TextWrapping.Wrap }
                });

                var panel = new StackPanel();
                page.Children.Add(panel);
                view = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Content = page };
                // Cached before the builder runs, so if the builder throws, the partly filled view
                // stays cached and later clicks show it without retrying.
                _moduleViews[module] = view;
                // With no builder the page shows only its header and hint box.
                module.CustomViewBuilder?.Invoke(panel, this);
            }
            _moduleHost.Content = view;
        }

        public void SetStatusText(string text)
        {
            _statusText.Text = text;
        }

        /// <summary>
        /// The caller gets the button back to change it later; danger buttons are red, all others
        /// use AccentBrush.
        /// </summary>
        public Button AddStyledButton(Panel parent, string text, RoutedEventHandler onClick, bool isDanger)
        {
            var button = new Button
            {
                Content = text,
                Height = 40,
                Padding = new Thickness(18, 0, 18, 0),
                Margin = new Thickness(0, 0, 10, 10),
                FontWeight = FontWeights.Bold,
                Background = isDanger ? BrushFromHex("#DC2626") : AccentBrush,
                Foreground = Brushes.White,
                BorderThickness = new Thickness(0)
            };
            button.Click += onClick;
            parent.Children.Add(button);
            return button;
        }

        /// <summary>
        /// Parses any string BrushConverter accepts, such as "#RRGGBB", "#AARRGGBB" or a named
        /// color.
        /// </summary>
        private static Brush BrushFromHex(string hex)
        {
            return (Brush)new BrushConverter().ConvertFromString(hex)!;
        }
    }
}
