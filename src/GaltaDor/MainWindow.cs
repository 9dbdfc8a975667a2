/*
 * Builds a three-module WPF window for managing installed programs. It lists installed programs
 * read from the Windows uninstall registry keys and runs the chosen program's uninstall command
 * with elevation. It then scans top-level folders under Program Files, ProgramData and the user's
 * AppData for leftovers matching a keyword, and deletes the ones left checked. It can also ask
 * PowerShell to create a restore point. The base window gets its module definitions from
 * BuildDefinition and calls back into BuildAppsView, BuildCleanerView and BuildRestoreView to fill
 * each module's panel. Modules share state through fields: the scanned app list, the current
 * selection, the last uninstalled name that seeds the residual keyword box, and the folders found
 * by the latest scan. Slow work runs inside Task.Run, while AppendLog sends log text back to the
 * UI thread, and control updates and message boxes follow each await.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MelrerexAppFramework;

namespace GaltaDor
{
    /// <summary>
    /// Derives from DetailedMelrerexWindow, which takes the module list in its constructor and
    /// hands each module's CustomViewBuilder a panel together with this window.
    /// </summary>
    public class MainWindow : DetailedMelrerexWindow
    {
        // Kaldırıcı (Uninstaller) Bileşenleri
        private InstalledApp? _selectedApp;
        /// <summary>
        /// These controls stay null until BuildAppsView runs, which is why every handler
        /// null-checks them before touching them.
        /// </summary>
        private DataGrid? _appsGrid;
        private TextBox? _searchBox;
        private TextBlock? _detailAppName;
        private TextBlock? _detailAppPublisher;
        private TextBlock? _detailAppVersion;
        private TextBlock? _detailAppSize;
        private Border? _sysWarningCard;
        private Button? _btnUninstall;
        private readonly List<ComboBox> _driveCombos = new();

        // Artık Klasör (Residuals) Bileşenleri
        private ListBox? _residualsList;
        /// <summary>
        /// Starts disabled and is enabled only after a scan lists at least one folder.
        /// </summary>
        private Button? _btnCleanResiduals;
        /// <summary>
        /// Keyword box for the residual scan; prefilled from _lastUninstalledAppName when the
        /// cleaner view is built and overwritten after each later uninstall.
        /// </summary>
        private TextBox? _txtCleanSearch;

        /// <summary>
        /// Shared log output created by the apps view; until that view exists, AppendLog has
        /// nowhere to write and drops the message.
        /// </summary>
        private TextBox? _logBox;

        /// <summary>
        /// Full, deduplicated registry scan result; _filteredApps is the subset bound to the grid
        /// and is replaced, not edited, on every filter pass.
        /// </summary>
        private List<InstalledApp> _allApps = new();
        private List<InstalledApp> _filteredApps = new();
        /// <summary>
        /// Name of the most recently uninstalled app, kept so a cleaner view built after the
        /// uninstall starts with it as the keyword.
        /// </summary>
        private string _lastUninstalledAppName = "";
        /// <summary>
        /// Folders found by the latest residual scan; cleared at the start of each scan and filled
        /// from the worker thread.
        /// </summary>
        private readonly List<string> _foundResidualFolders = new();

        /// <summary>
        /// Passes the module definitions to the base constructor, then layers two resource
        /// dictionaries onto this window's Resources so they reach every view built afterwards.
        /// </summary>
        public MainWindow() : base(BuildDefinition())
        {
            // A missing theme assembly or a bad resource throws here; the empty catch lets the
            // window open with default styling instead of failing.
            try
            {
                // The pack URI names a XAML resource inside the MelrerexLicenseCore assembly, so
                // loading it needs that assembly at runtime.
                var sharedTheme = new ResourceDictionary
                {
                    Source = new Uri("pack://application:,,,/MelrerexLicenseCore;component/MelrerexTheme.xaml", UriKind.RelativeOrAbsolute)
                };
                this.Resources.MergedDictionaries.Add(sharedTheme);
            }
            catch { }

            // Parsing the XAML at runtime keeps the styles in code; a parse failure is swallowed
            // and only these styles are lost.
            try
            {
                // The replacement TextBox template has to keep the ScrollViewer named
                // PART_ContentHost, because TextBox renders its editable text into that named
                // part.
                var customStyles = (ResourceDictionary)System.Windows.Markup.XamlReader.Parse(
                @"
                <ResourceDictionary xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'>
                    <!-- Custom Bordered Dark TextBox -->
                    <Style TargetType='TextBox'>
                        <Setter Property='Background' Value='#0F172A'/>
                        <Setter Property='Foreground' Value='White'/>
                        <Setter Property='BorderBrush' Value='#334155'/>
                        <Setter Property='BorderThickness' Value='1'/>
                        <Setter Property='Padding' Value='8,6'/>
                        <Setter Property='CaretBrush' Value='White'/>
                        <Setter Property='SelectionBrush' Value='#8B5CF6'/>
                        <Setter Property='Template'>
                            <Setter.Value>
                                <ControlTemplate TargetType='TextBox'>
                                    <Border x:Name='border' Background='{TemplateBinding Background}' BorderBrush='{TemplateBinding BorderBrush}' BorderThickness='{TemplateBinding BorderThickness}' CornerRadius='6'>
                                        <ScrollViewer x:Name='PART_ContentHost' Focusable='false' Margin='2'/>
                                    </Border>
                                    <ControlTemplate.Triggers>
                                        <Trigger Property='IsMouseOver' Value='true'>
                                            <Setter TargetName='border' Property='BorderBrush' Value='#8B5CF6'/>
                                        </Trigger>
                                        <Trigger Property='IsFocused' Value='true'>
                                            <Setter TargetName='border' Property='BorderBrush' Value='#8B5CF6'/>
                                            <Setter TargetName='border' Property='BorderThickness' Value='1.5'/>
                                        </Trigger>
                                        <Trigger Property='IsReadOnly' Value='true'>
                                            <Setter Property='Background' Value='#1E293B'/>
                                            <Setter Property='Foreground' Value='#94A3B8'/>
                                            <Setter TargetName='border' Property='BorderBrush' Value='#334155'/>
                                        </Trigger>
                                    </ControlTemplate.Triggers>
                                </ControlTemplate>
                            </Setter.Value>
                        </Setter>
                    </Style>

                    <!-- Custom ComboBox Dropdown Styling -->
                    <Style TargetType='ComboBox'>
                        <Setter Property='Background' Value='#0F172A'/>
                        <Setter Property='Foreground' Value='White'/>
                        <Setter Property='BorderBrush' Value='#334155'/>
                        <Setter Property='BorderThickness' Value='1'/>
                        <Setter Property='Padding' Value='8,6'/>
                        <Setter Property='HorizontalContentAlignment' Value='Left'/>
                        <Setter Property='VerticalContentAlignment' Value='Center'/>
                    </Style>

                    <Style TargetType='ComboBoxItem'>
                        <Setter Property='Background' Value='#0F172A'/>
                        <Setter Property='Foreground' Value='White'/>
                        <Setter Property='Padding' Value='10,8'/>
                        <Style.Triggers>
                            <Trigger Property='IsMouseOver' Value='true'>
                                <Setter Property='Background' Value='#1E293B'/>
                                <Setter Property='Foreground' Value='White'/>
                            </Trigger>
                            <Trigger Property='IsSelected' Value='true'>
                                <Setter Property='Background' Value='#8B5CF6'/>
                                <Setter Property='Foreground' Value='White'/>
                            </Trigger>
                        </Style.Triggers>
                    </Style>

                    <!-- Custom Radio Button Style -->
                    <Style TargetType='RadioButton'>
                        <Setter Property='Foreground' Value='White'/>
                        <Setter Property='Margin' Value='0,6'/>
                    </Style>
                </ResourceDictionary>");
                // Added after the shared theme, and later merged dictionaries are searched first,
                // so these implicit styles win where both define one for the same control type.
                this.Resources.MergedDictionaries.Add(customStyles);
            }
            catch { }
        }

        /// <summary>
        /// Static because it runs inside the base constructor call, before this instance exists;
        /// the view builder lambdas instead cast the window they receive back to MainWindow when
        /// the view is built.
        /// </summary>
        private static MelrerexAppDefinition BuildDefinition()
        {
            // Modules are shown in the order of the Add calls below: apps, residuals, restore.
            var def = new MelrerexAppDefinition
            {
                AppName = "GaltaDor",
                AppVersion = "2.6.0",
                Brand = "GALTADOR",
                Title = "Program Kaldırma ve Temizleme Merkezi",
                Subtitle = "Yüklü programları güvenle kaldırın ve sistem kalıntılarını temizleyin",
                AccentColor = "#8B5CF6", // Viyole
                DataFileName = "galtador.json",
                Modules = new List<MelrerexModuleDefinition>()
            };

            // Modül 1: Program Kaldırma
            var appsModule = new MelrerexModuleDefinition
            {
                Key = "apps",
                Title = "Yüklü Programlar",
                Subtitle = "Sisteminizdeki programları filtreleyin ve güvenle kaldırın",
                SingularName = "Kaldırıcı",
                MetricLabel = "Yüklü Programlar",
                WorkflowHint = "Kaldırılacak programı listeden seçin. Sistem bileşenleri için uyarılar gösterilecektir."
            };
            // The builder gets the window as its base type, so this cast holds only while this
            // definition is used by a MainWindow instance.
            appsModule.CustomViewBuilder = (panel, window) =>
            {
                ((MainWindow)window).BuildAppsView(panel);
            };
            def.Modules.Add(appsModule);

            // Modül 2: Artık Dosya Temizliği
            var cleanerModule = new MelrerexModuleDefinition
            {
                Key = "residuals",
                Title = "Artık Dosya Temizliği",
                Subtitle = "Kaldırılan programların sistemde bıraktığı klasör artıkları",
                SingularName = "Temizleyici",
                MetricLabel = "Temizlenen Kalıntılar",
                WorkflowHint = "Orphan (yetim) klasör kalıntılarını tarayıp güvenli bir şekilde silin."
            };
            // Same pattern as the apps module: the framework supplies the panel and this instance
            // fills it.
            cleanerModule.CustomViewBuilder = (panel, window) =>
            {
                ((MainWindow)window).BuildCleanerView(panel);
            };
            def.Modules.Add(cleanerModule);

            // Modül 3: Geri Yükleme Noktası
            var restoreModule = new MelrerexModuleDefinition
            {
                Key = "restore",
                Title = "Geri Yükleme & Güvenlik",
                Subtitle = "Kaldırma öncesi sistem geri yükleme noktası oluşturucu",
                SingularName = "Geri Yükleme",
                MetricLabel = "Oluşturulan Noktalar",
                WorkflowHint = "Büyük sistem değişikliklerinden veya program kaldırmalarından önce yedek noktası oluşturun."
            };
            restoreModule.CustomViewBuilder = (panel, window) =>
            {
                ((MainWindow)window).BuildRestoreView(panel);
            };
            def.Modules.Add(restoreModule);

            return def;
        }

        // --- UI View Builders ---

        public void BuildAppsView(StackPanel panel)
        {
            var header = new TextBlock
            {
                Text = "Sistem Yüklü Program Listesi",
                FontSize = 22,
                FontWeight = FontWeights.Bold,
                Foreground = Brushes.White,
                Margin = new Thickness(0, 0, 0, 15)
            };
            panel.Children.Add(header);

            // Two-column split where the list side takes 2.2 star parts and the details side 1,
            // with a 360 pixel floor. At 1000 pixels, 1000 / 3.2 gives the details side 312.5,
            // below the floor, so it gets 360 and the list side gets 640.
            var splitGrid = new Grid();
            splitGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2.2, GridUnitType.Star) });
            splitGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), MinWidth = 360 });
            panel.Children.Add(splitGrid);

            // Sol Panel: Grid
            var listStack = new StackPanel { Margin = new Thickness(0, 0, 15, 0) };
            Grid.SetColumn(listStack, 0);
            splitGrid.Children.Add(listStack);

            // CreateCard returns a new Border on every call, and each card here holds its own
            // StackPanel child.
            var searchBorder = CreateCard();
            var searchStack = new StackPanel();
            searchBorder.Child = searchStack;
            listStack.Children.Add(searchBorder);

            searchStack.Children.Add(new TextBlock { Text = "Hızlı Program Arama:", Foreground = Brushes.LightGray, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 0, 0, 6) });
            var searchGrid = new Grid();
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            searchGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // TextChanged reruns FilterAppsList on every keystroke, filtering the in-memory list
            // without rescanning the registry.
            _searchBox = new TextBox { Height = 34 };
            _searchBox.VerticalContentAlignment = VerticalAlignment.Center;
            _searchBox.TextChanged += (s, e) => FilterAppsList();
            Grid.SetColumn(_searchBox, 0);
            searchGrid.Children.Add(_searchBox);

            var btnClearSearch = new Button { Content = "Temizle", Width = 80, Height = 34, Margin = new Thickness(10, 0, 0, 0), FontWeight = FontWeights.Bold };
            // Setting the text to empty raises TextChanged, which brings back the full list
            // through FilterAppsList.
            btnClearSearch.Click += (s, e) => { if (_searchBox != null) _searchBox.Text = ""; };
            Grid.SetColumn(btnClearSearch, 1);
            searchGrid.Children.Add(btnClearSearch);
            searchStack.Children.Add(searchGrid);

            var gridBorder = CreateCard();
            var gridStack = new StackPanel();
            gridBorder.Child = gridStack;
            listStack.Children.Add(gridBorder);

            // Read-only, single-selection grid with explicit columns; AutoGenerateColumns is off
            // so only the four bound properties appear.
            _appsGrid = new DataGrid
            {
                Height = 380,
                AutoGenerateColumns = false,
                CanUserAddRows = false,
                IsReadOnly = true,
                SelectionMode = DataGridSelectionMode.Single,
                Background = ParseBrush("#0F172A"),
                BorderBrush = ParseBrush("#1E293B"),
                Foreground = Brushes.White,
                GridLinesVisibility = DataGridGridLinesVisibility.Horizontal,
                RowHeight = 36
            };

            // Bindings name InstalledApp properties by string, so renaming one of those properties
            // blanks the matching column without a compile error.
            _appsGrid.Columns.Add(new DataGridTextColumn { Header = "Program Adı", Binding = new System.Windows.Data.Binding("Name"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
            _appsGrid.Columns.Add(new DataGridTextColumn { Header = "Yayıncı", Binding = new System.Windows.Data.Binding("Publisher"), Width = new DataGridLength(150) });
            // InstallDate and SizeDisplay are preformatted strings, so sorting these columns
            // compares text: dd.MM.yyyy values order by day first, and '9.0 MB' sorts after '10.0
            // MB'.
            _appsGrid.Columns.Add(new DataGridTextColumn { Header = "Kurulum", Binding = new System.Windows.Data.Binding("InstallDate"), Width = new DataGridLength(100) });
            _appsGrid.Columns.Add(new DataGridTextColumn { Header = "Boyut", Binding = new System.Windows.Data.Binding("SizeDisplay"), Width = new DataGridLength(80) });

            // Selection fills the details panel and sets _selectedApp, which the uninstall button
            // reads.
            _appsGrid.SelectionChanged += AppsGrid_SelectionChanged;
            gridStack.Children.Add(_appsGrid);

            // Sağ Panel: Detaylar
            var detailsStack = new StackPanel();
            Grid.SetColumn(detailsStack, 1);
            splitGrid.Children.Add(detailsStack);

            var detailCard = CreateCard();
            var detailInner = new StackPanel();
            detailCard.Child = detailInner;
            detailsStack.Children.Add(detailCard);

            detailInner.Children.Add(new TextBlock { Text = "PROGRAM DETAYLARI", Foreground = AccentBrush, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 0, 0, 10) });
            
            _detailAppName = new TextBlock { Text = "Seçim Yapılmadı", FontSize = 18, FontWeight = FontWeights.Bold, Foreground = Brushes.White, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 8) };
            detailInner.Children.Add(_detailAppName);

            // AddDetailRow returns the value TextBlock so the selection handler can overwrite the
            // placeholder text later.
            _detailAppPublisher = AddDetailRow(detailInner, "Yayıncı:", "Bilinmiyor");
            _detailAppVersion = AddDetailRow(detailInner, "Sürüm:", "Bilinmiyor");
            _detailAppSize = AddDetailRow(detailInner, "Tahmini Boyut:", "Bilinmiyor");

            // Collapsed until an app flagged as a system component is selected;
            // AppsGrid_SelectionChanged switches it on and off.
            _sysWarningCard = new Border
            {
                Background = ParseBrush("#7F1D1D"),
                BorderBrush = ParseBrush("#B91C1C"),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(12),
                Margin = new Thickness(0, 12, 0, 12),
                Visibility = Visibility.Collapsed
            };
            var warningStack = new StackPanel();
            warningStack.Children.Add(new TextBlock { Text = "⚠ KRİTİK SİSTEM UYGULAMASI", FontWeight = FontWeights.Bold, Foreground = Brushes.White, Margin = new Thickness(0, 0, 0, 4) });
            warningStack.Children.Add(new TextBlock { Text = "Bu program bir sistem bileşeni, sürücü veya Microsoft Windows kütüphanesidir. Kaldırılması sistem kararlılığını bozabilir veya bazı donanımların çalışmasını durdurabilir!", Foreground = ParseBrush("#FCA5A5"), TextWrapping = TextWrapping.Wrap, FontSize = 11.5 });
            _sysWarningCard.Child = warningStack;
            detailInner.Children.Add(_sysWarningCard);

            _btnUninstall = new Button
            {
                Content = "Seçilen Programı Kaldır",
                Height = 42,
                FontWeight = FontWeights.Bold,
                Background = AccentBrush,
                Foreground = Brushes.White,
                BorderThickness = new Thickness(0),
                Margin = new Thickness(0, 15, 0, 0)
            };
            // The async handler keeps the window responsive while the uninstaller process runs and
            // the list reloads.
            _btnUninstall.Click += async (s, e) => await ExecuteUninstallAsync();
            detailInner.Children.Add(_btnUninstall);

            // Log shell
            var logBorder = CreateCard();
            var logStack = new StackPanel();
            logBorder.Child = logStack;
            detailsStack.Children.Add(logBorder);

            logStack.Children.Add(new TextBlock { Text = "Operasyon Logu:", Foreground = Brushes.LightGray, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 0, 0, 5) });
            // Read-only only blocks typing; AppendText still writes, and AcceptsReturn with
            // wrapping keeps each log entry on its own line.
            _logBox = new TextBox 
            { 
                Height = 100, 
                IsReadOnly = true, 
                AcceptsReturn = true, 
                TextWrapping = TextWrapping.Wrap,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                Padding = new Thickness(6),
                Background = ParseBrush("#0F172A"),
                Foreground = Brushes.LightGreen,
                BorderBrush = ParseBrush("#334155")
            };
            logStack.Children.Add(_logBox);

            // Scans the registry on the UI thread each time this view is built, then fills the
            // grid and logs the total count.
            LoadAppsList();
        }

        /// <summary>
        /// Builds the residual scanner: a keyword box, a scan button, a checkbox list of results
        /// and a delete button that starts disabled.
        /// </summary>
        public void BuildCleanerView(StackPanel panel)
        {
            var header = new TextBlock
            {
                Text = "Kaldırma Sonrası Kalıntı Temizliği",
                FontSize = 22,
                FontWeight = FontWeights.Bold,
                Foreground = Brushes.White,
                Margin = new Thickness(0, 0, 0, 15)
            };
            panel.Children.Add(header);

            // Info card
            var infoCard = CreateCard();
            var infoStack = new StackPanel();
            infoCard.Child = infoStack;
            panel.Children.Add(infoCard);

            infoStack.Children.Add(new TextBlock { Text = "Hedefli Kalıntı Tarayıcı", Foreground = AccentBrush, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 0, 0, 6) });
            infoStack.Children.Add(new TextBlock { Text = "Bilgisayarınızdan yeni kaldırdığınız programın AppData, ProgramData ve Program Files klasörlerindeki artık dosyalarını güvenli ve nokta atışı bir şekilde bulup temizler.", Foreground = Brushes.LightGray, TextWrapping = TextWrapping.Wrap });

            var scanCard = CreateCard();
            var scanStack = new StackPanel();
            scanCard.Child = scanStack;
            panel.Children.Add(scanCard);

            scanStack.Children.Add(new TextBlock { Text = "Kalıntı Arama Filtresi", FontSize = 16, FontWeight = FontWeights.Bold, Foreground = Brushes.White, Margin = new Thickness(0, 0, 0, 8) });
            scanStack.Children.Add(new TextBlock { Text = "Kalıntısı Aranacak Program Adı (Anahtar Kelime):", Foreground = Brushes.LightGray, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 5, 0, 4) });
            // Takes _lastUninstalledAppName at build time; later uninstalls write into this box
            // through the _txtCleanSearch field.
            _txtCleanSearch = new TextBox { Text = _lastUninstalledAppName, Height = 34, VerticalContentAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 0, 10) };
            scanStack.Children.Add(_txtCleanSearch);
            
            var scanBtnWrap = new WrapPanel();
            // The scan handler awaits ScanResidualsAsync, which checks the keyword before touching
            // the file system.
            AddStyledButton(scanBtnWrap, "Artık Kalıntıları Tara", async (s, e) => await ScanResidualsAsync(), false);
            scanStack.Children.Add(scanBtnWrap);

            // Results list
            var resultsCard = CreateCard();
            var resultsStack = new StackPanel();
            resultsCard.Child = resultsStack;
            panel.Children.Add(resultsCard);

            resultsStack.Children.Add(new TextBlock { Text = "Tespit Edilen Artık Klasörler:", Foreground = Brushes.LightGray, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 0, 0, 6) });
            // Items are CheckBoxes whose Content is the full folder path;
            // CleanSelectedResidualsAsync reads the path back from Content, so that content must
            // stay a plain string.
            _residualsList = new ListBox
            {
                Height = 220,
                Background = ParseBrush("#0F172A"),
                BorderBrush = ParseBrush("#1E293B"),
                Foreground = Brushes.White,
                Padding = new Thickness(8)
            };
            resultsStack.Children.Add(_residualsList);

            // Enabled only by a scan that found folders; its click path collects the checked boxes
            // and asks for confirmation before deleting.
            _btnCleanResiduals = new Button
            {
                Content = "Seçilen Tüm Kalıntıları Kalıcı Olarak Temizle",
                Height = 40,
                FontWeight = FontWeights.Bold,
                Background = ParseBrush("#DC2626"),
                Foreground = Brushes.White,
                BorderThickness = new Thickness(0),
                Margin = new Thickness(0, 12, 0, 0),
                IsEnabled = false
            };
            _btnCleanResiduals.Click += async (s, e) => await CleanSelectedResidualsAsync();
            resultsStack.Children.Add(_btnCleanResiduals);
        }

        /// <summary>
        /// Builds one card whose button runs PowerShell Checkpoint-Computer through
        /// CreateSystemRestorePointAsync.
        /// </summary>
        public void BuildRestoreView(StackPanel panel)
        {
            var header = new TextBlock
            {
                Text = "Geri Yükleme & Güvenlik Paneli",
                FontSize = 22,
                FontWeight = FontWeights.Bold,
                Foreground = Brushes.White,
                Margin = new Thickness(0, 0, 0, 15)
            };
            panel.Children.Add(header);

            var restoreCard = CreateCard();
            var restoreStack = new StackPanel();
            restoreCard.Child = restoreStack;
            panel.Children.Add(restoreCard);

            restoreStack.Children.Add(new TextBlock { Text = "Sistem Geri Yükleme Noktası (Restore Point)", FontSize = 16, FontWeight = FontWeights.Bold, Foreground = Brushes.White, Margin = new Thickness(0, 0, 0, 8) });
            restoreStack.Children.Add(new TextBlock 
            { 
                Text = "Windows üzerinde kaldıracağınız büyük veya karmaşık programların öncesinde güvenli bir 'Geri Yükleme Noktası' oluşturarak olası arızalarda sisteminizi saniyeler içinde eski kararlı haline döndürebilirsiniz.", 
                Foreground = Brushes.LightGray, 
                Margin = new Thickness(0, 0, 0, 12),
                TextWrapping = TextWrapping.Wrap
            });
            
            // The view keeps no field for this button; its handler is the only link to the restore
            // logic.
            AddStyledButton(restoreStack, "Geri Yükleme Noktası Oluştur (PowerShell Checkpoint)", async (s, e) => await CreateSystemRestorePointAsync(), false);
        }

        // --- Engine Operations ---

        private List<InstalledApp> ScanInstalledApps()
        {
            // Fills one list from three uninstall roots in a fixed order: machine 64-bit, machine
            // 32-bit view, then current user.
            var list = new List<InstalledApp>();

            // 1. HKLM 64-bit
            ScanRegistryKey(Microsoft.Win32.Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall", list);
            // 2. HKLM 32-bit on 64-bit OS
            ScanRegistryKey(Microsoft.Win32.Registry.LocalMachine, @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall", list);
            // 3. HKCU
            ScanRegistryKey(Microsoft.Win32.Registry.CurrentUser, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall", list);

            // Grouping on the lowercased name keeps the first hit in scan order, so a machine-wide
            // entry beats a per-user one with the same name; 'Foo Tool' and 'foo tool' collapse to
            // whichever was added first. OrderBy then sorts by the original-case Name.
            return list.GroupBy(a => a.Name.ToLowerInvariant())
                       .Select(g => g.First())
                       .OrderBy(a => a.Name)
                       .ToList();
        }

        /// <summary>
        /// Appends one InstalledApp for each subkey that has a display name, is not an update and
        /// has an uninstall command. Each subkey is read inside its own try, so one unreadable
        /// entry skips only itself.
        /// </summary>
        private void ScanRegistryKey(Microsoft.Win32.RegistryKey rootKey, string subKeyPath, List<InstalledApp> list)
        {
            try
            {
                // OpenSubKey opens read-only and returns null for a path that does not exist, in
                // which case nothing is added from this root.
                using var key = rootKey.OpenSubKey(subKeyPath);
                if (key == null) return;

                foreach (var subKeyName in key.GetSubKeyNames())
                {
                    try
                    {
                        using var subKey = key.OpenSubKey(subKeyName);
                        if (subKey == null) continue;

                        // Entries with a missing or blank DisplayName are skipped.
                        var name = subKey.GetValue("DisplayName")?.ToString() ?? "";
                        if (string.IsNullOrWhiteSpace(name)) continue;

                        // Patches are filtered two ways: ReleaseType containing 'Update' in any
                        // case, or a display name starting with 'KB', so a name like 'KB Tools' is
                        // hidden too.
                        var releaseType = subKey.GetValue("ReleaseType")?.ToString() ?? "";
                        if (releaseType.Contains("Update", StringComparison.OrdinalIgnoreCase) || name.StartsWith("KB", StringComparison.OrdinalIgnoreCase))
                        {
                            continue; // Update/KB patch'leri gizle
                        }

                        // A missing Publisher or DisplayVersion falls back to placeholder text so
                        // the grid and search always get a string; the version fallback is a fixed
                        // '1.0.0', not a value read from the entry.
                        var publisher = subKey.GetValue("Publisher")?.ToString() ?? "Bilinmiyor";
                        var version = subKey.GetValue("DisplayVersion")?.ToString() ?? "1.0.0";
                        var installDateRaw = subKey.GetValue("InstallDate")?.ToString() ?? "";
                        var uninstallString = subKey.GetValue("UninstallString")?.ToString() ?? "";
                        var installLocation = subKey.GetValue("InstallLocation")?.ToString() ?? "";

                        // Format install date
                        string formattedDate = "Bilinmiyor";
                        // Only an eight-character value that parses as an integer is reformatted:
                        // characters 6-7, 4-5 and 0-3 are joined with dots, turning yyyyMMdd into
                        // dd.MM.yyyy. Any other value stays 'Bilinmiyor'.
                        if (installDateRaw.Length == 8 && int.TryParse(installDateRaw, out _))
                        {
                            formattedDate = $"{installDateRaw.Substring(6, 2)}.{installDateRaw.Substring(4, 2)}.{installDateRaw.Substring(0, 4)}";
                        }

                        // Format estimated size
                        long sizeKb = 0;
                        // EstimatedSize is treated as kilobytes and shown as megabytes with one
                        // decimal in the current culture, so 51200 becomes '50.0 MB' (or '50,0
                        // MB'); zero, negative or unparsable values show 'Bilinmiyor'.
                        var sizeRaw = subKey.GetValue("EstimatedSize");
                        if (sizeRaw != null && long.TryParse(sizeRaw.ToString(), out long size)) sizeKb = size;
                        string formattedSize = sizeKb > 0 ? $"{(sizeKb / 1024.0):0.0} MB" : "Bilinmiyor";

                        // Checked after all values are read; dropping entries without an
                        // UninstallString means every listed app has a command for
                        // ExecuteUninstallAsync to run.
                        if (string.IsNullOrWhiteSpace(uninstallString)) continue;

                        // System component heuristic
                        int systemComponentVal = 0;
                        // SystemComponent counts only when it parses as the integer 1; a missing
                        // or non-numeric value leaves it at 0.
                        var scRaw = subKey.GetValue("SystemComponent");
                        if (scRaw != null && int.TryParse(scRaw.ToString(), out int sc)) systemComponentVal = sc;

                        // A heuristic flag: the registry flag, one of several name fragments, or a
                        // Windows-related name from one particular publisher string. It changes
                        // only the warning card, the button colour and the confirmation dialog;
                        // the user can still go ahead.
                        bool isSystemComponent = systemComponentVal == 1 ||
                            name.Contains("Microsoft Visual C++", StringComparison.OrdinalIgnoreCase) ||
                            name.Contains("Windows Driver Package", StringComparison.OrdinalIgnoreCase) ||
                            name.Contains("Update for Windows", StringComparison.OrdinalIgnoreCase) ||
                            name.Contains("AMD Software", StringComparison.OrdinalIgnoreCase) ||
                            name.Contains("NVIDIA Graphics Driver", StringComparison.OrdinalIgnoreCase) ||
                            name.Contains("Realtek High Definition", StringComparison.OrdinalIgnoreCase) ||
                            (publisher.Contains("Microsoft Corporation", StringComparison.OrdinalIgnoreCase) && name.Contains("Windows", StringComparison.OrdinalIgnoreCase));

                        // RegistryKeyPath and RegistryHive record where the entry came from; the
                        // hive is 'HKLM' for the LocalMachine root and 'HKCU' for any other root.
                        var app = new InstalledApp
                        {
                            Name = name,
                            Publisher = publisher,
                            Version = version,
                            InstallDate = formattedDate,
                            SizeDisplay = formattedSize,
                            UninstallString = uninstallString,
                            InstallLocation = installLocation,
                            IsSystemComponent = isSystemComponent,
                            RegistryKeyPath = subKeyPath + "\\" + subKeyName,
                            RegistryHive = rootKey == Microsoft.Win32.Registry.LocalMachine ? "HKLM" : "HKCU"
                        };

                        list.Add(app);
                    }
                    catch { }
                }
            }
            catch { }
        }

        /// <summary>
        /// Rescans the registry, reapplies the current search text, and logs the unfiltered total.
        /// </summary>
        private void LoadAppsList()
        {
            _allApps = ScanInstalledApps();
            FilterAppsList();
            AppendLog($"Sistem tarandı: {_allApps.Count} program yüklü bulundu.");
        }

        private void FilterAppsList()
        {
            if (_appsGrid == null) return;
            // The query is trimmed and lowercased; an empty or whitespace-only box shows every
            // app.
            var query = _searchBox?.Text.Trim().ToLowerInvariant() ?? "";
            if (string.IsNullOrEmpty(query))
            {
                // Copies _allApps, so the grid's ItemsSource is a separate list from the master
                // list.
                _filteredApps = new List<InstalledApp>(_allApps);
            }
            else
            {
                // Matches a substring of the name or the publisher, both lowercased with the
                // invariant culture; 'tool' matches the name 'Foo Tool' and also the publisher
                // 'Toolworks'.
                _filteredApps = _allApps.Where(a =>
                    a.Name.ToLowerInvariant().Contains(query) ||
                    a.Publisher.ToLowerInvariant().Contains(query)).ToList();
            }
            // Assigning a new list rebinds the grid; if the selection turns null,
            // AppsGrid_SelectionChanged returns early, so _selectedApp and the details panel keep
            // the last picked app.
            _appsGrid.ItemsSource = _filteredApps;
        }

        /// <summary>
        /// Copies the selected app into _selectedApp and the details panel; a null selection leaves
        /// both as they were.
        /// </summary>
        private void AppsGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var app = _appsGrid?.SelectedItem as InstalledApp;
            if (app == null) return;
            _selectedApp = app;

            if (_detailAppName != null) _detailAppName.Text = app.Name;
            if (_detailAppPublisher != null) _detailAppPublisher.Text = app.Publisher;
            if (_detailAppVersion != null) _detailAppVersion.Text = app.Version;
            if (_detailAppSize != null) _detailAppSize.Text = app.SizeDisplay;

            // System components show the red warning card and turn the uninstall button dark red;
            // other apps hide the card and restore the accent brush.
            if (_sysWarningCard != null)
            {
                _sysWarningCard.Visibility = app.IsSystemComponent ? Visibility.Visible : Visibility.Collapsed;
            }

            if (_btnUninstall != null)
            {
                _btnUninstall.Background = app.IsSystemComponent ? ParseBrush("#B91C1C") : AccentBrush;
            }
        }

        /// <summary>
        /// Confirms with the user, splits the stored uninstall command into executable and
        /// arguments, runs it elevated on a worker thread and waits for it to exit. Afterwards it
        /// seeds the residual keyword with the app name and reloads the app list.
        /// </summary>
        private async Task ExecuteUninstallAsync()
        {
            if (_selectedApp == null)
            {
                MessageBox.Show("Lütfen kaldırılacak programı seçin.", "Melrerex", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // System components get a stronger Yes/No dialog and a logged refusal; refusing the
            // ordinary dialog returns without a log entry.
            if (_selectedApp.IsSystemComponent)
            {
                var sysResult = MessageBox.Show(
                    $"Kritik Sistem Bileşeni Olan '{_selectedApp.Name}' programını kaldırmayı seçtiniz.\n\n" +
                    "Bu işlem sistem kararlılığını BOZABİLİR. Devam etmek istediğinizden emin misiniz?",
                    "SİSTEM UYARISI", MessageBoxButton.YesNo, MessageBoxImage.Error);

                if (sysResult != MessageBoxResult.Yes)
                {
                    AppendLog($"Kritik sistem bileşeni kaldırma engellendi: {_selectedApp.Name}");
                    return;
                }
            }
            else
            {
                var confirmResult = MessageBox.Show(
                    $"'{_selectedApp.Name}' uygulaması bilgisayarınızdan kaldırılacaktır.\n\nDevam edilsin mi?",
                    "Kaldırma Onayı", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (confirmResult != MessageBoxResult.Yes) return;
            }

            SetStatusText("Program kaldırılıyor...");
            AppendLog($"Kaldırma operasyonu başladı: {_selectedApp.Name}");

            // Copied to a local before Task.Run so the worker uses the command chosen now, even if
            // the grid selection changes during the await.
            var cmdStr = _selectedApp.UninstallString;
            // Task.Run with an async lambda returns a task that finishes when the inner process
            // wait ends, so the code after this await runs only once the uninstaller has exited or
            // failed.
            await Task.Run(async () =>
            {
                try
                {
                    string exe = cmdStr;
                    string args = "";

                    // MSI case: everything after 'MsiExec.exe' becomes the arguments, and any '/I'
                    // switch is rewritten to '/X', so 'MsiExec.exe /I{ProductCode}' runs
                    // MsiExec.exe with '/X{ProductCode}'. A path-qualified MsiExec command does
                    // not match here and goes to the later branches.
                    if (cmdStr.StartsWith("MsiExec.exe", StringComparison.OrdinalIgnoreCase))
                    {
                        exe = "MsiExec.exe";
                        args = cmdStr.Substring("MsiExec.exe".Length).Trim();
                        if (args.Contains("/I", StringComparison.OrdinalIgnoreCase))
                        {
                            args = args.Replace("/I", "/X", StringComparison.OrdinalIgnoreCase);
                        }
                    }
                    else if (cmdStr.StartsWith("\""))
                    {
                        int endQuote = cmdStr.IndexOf("\"", 1);
                        if (endQuote > 0)
                        {
                            exe = cmdStr.Substring(1, endQuote - 1);
                            args = cmdStr.Substring(endQuote + 1).Trim();
                        }
                    }
                    else
                    {
                        // Unquoted case: splits at the first space at or after '.exe', or from the
                        // start if '.exe' is absent. 'C:\My App\x.exe /S' splits correctly into
                        // 'C:\My App\x.exe' and '/S' because the search starts past the space
                        // inside the path; with no space, the whole string runs as the executable.
                        int space = cmdStr.IndexOf(" ", Math.Max(0, cmdStr.IndexOf(".exe", StringComparison.OrdinalIgnoreCase)));
                        if (space > 0)
                        {
                            exe = cmdStr.Substring(0, space);
                            args = cmdStr.Substring(space + 1).Trim();
                        }
                    }

                    AppendLog($"Komut çalıştırılıyor: {exe} {args}");

                    // UseShellExecute with the 'runas' verb asks Windows for elevation through a
                    // UAC prompt; declining the prompt throws, and the catch below logs it.
                    var psi = new ProcessStartInfo
                    {
                        FileName = exe,
                        Arguments = args,
                        UseShellExecute = true,
                        Verb = "runas"
                    };

                    // Process.Start can return null when no new process is started, and then
                    // nothing is waited on or logged.
                    using var proc = Process.Start(psi);
                    if (proc != null)
                    {
                        await proc.WaitForExitAsync();
                        // The exit code is logged whatever its value; the completion dialog
                        // further down follows in every case.
                        AppendLog($"✔ Kaldırma işlemi tamamlandı (Süreç Kodu: {proc.ExitCode})");
                    }
                }
                catch (Exception ex)
                {
                    AppendLog($"Kaldırma Sırasında Hata: {ex.Message}");
                }
            });

            // Runs on the thread that started the method, after the worker has finished, so the
            // status text and controls can be updated directly.
            SetStatusText("Kaldırma işlemi bitti.");
            
            // Kaldırma sonrası Kalıntı Tarama odağına program adını koy
            _lastUninstalledAppName = _selectedApp.Name;
            // _txtCleanSearch exists only if the cleaner view was built; otherwise the name waits
            // in _lastUninstalledAppName for BuildCleanerView.
            if (_txtCleanSearch != null)
            {
                _txtCleanSearch.Text = _lastUninstalledAppName;
            }

            MessageBox.Show("Uygulama kaldırma işlemi tamamlandı. Kalıntılar sekmesinden artık temizliği yapabilirsiniz.", "Kaldırma Başarılı", MessageBoxButton.OK, MessageBoxImage.Information);
            // Rescans the registry so a removed entry drops out, and keeps the current search
            // filter.
            LoadAppsList(); // Listeyi yenile
        }

        /// <summary>
        /// Lists top-level folders under five roots whose names contain the keyword and that no
        /// installed program claims, by install path or by name.
        /// </summary>
        private async Task ScanResidualsAsync()
        {
            if (_residualsList == null || _btnCleanResiduals == null) return;
            var keyword = _txtCleanSearch?.Text.Trim().ToLowerInvariant() ?? "";
            // Keywords shorter than three characters are rejected: 'ab' stops here, while 'abc'
            // continues.
            if (string.IsNullOrEmpty(keyword) || keyword.Length < 3)
            {
                MessageBox.Show("Lütfen taranacak program adı veya anahtar kelime girin (En az 3 karakter).", "Tarama Hatası", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Blocks exact keywords only, compared without case: 'tool' is refused, but 'tools' or
            // 'mytool' passes.
            var genericKeywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase) 
            { 
                "pro", "app", "soft", "win", "sys", "run", "free", "tool", "game", "data", "test", "temp", "file", "code", "libs"
            };
            if (genericKeywords.Contains(keyword))
            {
                MessageBox.Show($"'{keyword}' çok genel bir anahtar kelimedir ve sistem dosyalarına zarar verebilir. Lütfen daha belirgin bir program adı girin.", "Güvenlik Engeli", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Clearing both lists and disabling the delete button before scanning means an empty
            // scan leaves nothing selectable.
            _residualsList.Items.Clear();
            _foundResidualFolders.Clear();
            _btnCleanResiduals.IsEnabled = false;
            SetStatusText("Kalıntılar taranıyor...");
            AppendLog($"'{keyword}' anahtar kelimesi için artık klasör taraması başlatıldı (Program Files, ProgramData, AppData)...");

            // Aktif yüklü programları topla (kesinlikle silinmeyecek olanlar)
            var activeApps = ScanInstalledApps();
            // ScanInstalledApps runs here on the calling thread before the worker starts; names
            // are lowercased once for the name test inside the loop.
            var activeAppNames = activeApps.Select(a => a.Name.ToLowerInvariant()).ToList();
            // Install directories come from GetParsedInstallDirectory; apps that resolve to '' are
            // dropped from the path test.
            var activeInstallDirs = activeApps.Select(a => a.GetParsedInstallDirectory().ToLowerInvariant())
                                              .Where(dir => !string.IsNullOrEmpty(dir))
                                              .ToList();

            await Task.Run(() =>
            {
                // The five roots are both Program Files folders, ProgramData, and the current
                // user's Local and Roaming AppData built from the profile path; any root that does
                // not exist is skipped by the Exists check.
                var scanRoots = new List<string>();
                var progFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                var progFilesX86 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
                var commonAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                var localAppData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "AppData", "Local");
                var roamingAppData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "AppData", "Roaming");

                scanRoots.Add(progFiles);
                scanRoots.Add(progFilesX86);
                scanRoots.Add(commonAppData);
                scanRoots.Add(localAppData);
                scanRoots.Add(roamingAppData);

                foreach (var root in scanRoots)
                {
                    if (!Directory.Exists(root)) continue;

                    // Enumeration is lazy, so an access error part-way through a root ends only
                    // that root's loop and the remaining roots are still scanned.
                    try
                    {
                        // TopDirectoryOnly: only the direct children of each root are candidates,
                        // never nested folders.
                        var dirs = Directory.EnumerateDirectories(root, "*", SearchOption.TopDirectoryOnly);
                        foreach (var dir in dirs)
                        {
                            // GetFileName on a directory path returns its last segment, which is
                            // what the exclusion set and the name checks compare.
                            var dirName = Path.GetFileName(dir);
                            if (string.IsNullOrWhiteSpace(dirName)) continue;

                            // Önemli sistem klasörlerini atla
                            if (ExcludedFolders.Contains(dirName)) continue;

                            var dirNameLower = dirName.ToLowerInvariant();
                            // Ownership test on the full lowercase path: a candidate is skipped if
                            // it equals an install directory, lies inside one, or contains one.
                            // With the install directory 'c:\program files\foo\bin', the candidate
                            // 'c:\program files\foo' is skipped because the install directory
                            // starts with it plus a backslash.
                            var subPathLower = dir.ToLowerInvariant();

                            // Kritik Kontrol: Bu klasör veya üst/alt kök yolu yüklü herhangi bir programa aitse ASLA silme!
                            bool isPartOfActivePath = activeInstallDirs.Any(activeDir => 
                                subPathLower == activeDir || 
                                subPathLower.StartsWith(activeDir + "\\") || 
                                activeDir.StartsWith(subPathLower + "\\"));

                            if (isPartOfActivePath) continue;

                            // Yetim Kalıntı (Orphan) filtresi
                            bool isAlive = false;
                            // Name test for each installed app: an exact match ignoring case, the
                            // app name containing a folder name of at least 4 characters, or the
                            // folder name containing an app name of at least 4 characters. Folder
                            // 'Foo' against app 'foo editor' does not match (3 characters), but
                            // folder 'FooBar' against app 'foobar suite' does.
                            foreach (var appName in activeAppNames)
                            {
                                if (string.Equals(dirName, appName, StringComparison.OrdinalIgnoreCase))
                                {
                                    isAlive = true;
                                    break;
                                }
                                if (appName.Contains(dirNameLower) && dirNameLower.Length >= 4)
                                {
                                    isAlive = true;
                                    break;
                                }
                                if (dirNameLower.Contains(appName) && appName.Length >= 4)
                                {
                                    isAlive = true;
                                    break;
                                }
                            }

                            // A folder is kept only when no installed app claims it and its
                            // lowercased name contains the keyword; 'FooData' with the keyword
                            // 'foo' qualifies.
                            if (!isAlive && dirNameLower.Contains(keyword))
                            {
                                lock (_foundResidualFolders) { _foundResidualFolders.Add(dir); }
                            }
                        }
                    }
                    catch { /* Erişim hataları atlanır */ }
                }
            });

            SetStatusText("Tarama tamamlandı.");
            // The count covers every match, but only the first 150 become checkboxes: 170 matches
            // show 150 boxes and a note for the other 20.
            if (_foundResidualFolders.Count == 0)
            {
                AppendLog("Sistem temiz! Kalıntı bulunamadı.");
                MessageBox.Show("Sistem temiz! Yetim kalıntı klasör bulunamadı.", "Kalıntı Tarayıcı", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                AppendLog($"Taramada {_foundResidualFolders.Count} adet yetim kalıntı klasör tespit edildi.");
                // Listeye güvenli checkbox olarak ekle
                foreach (var f in _foundResidualFolders.Take(150)) // Aşırı büyük listelerde UI donmasın diye 150 ile sınırla
                {
                    var cb = new CheckBox
                    {
                        Content = f,
                        Foreground = Brushes.White,
                        Margin = new Thickness(0, 2, 0, 2),
                        IsChecked = true
                    };
                    _residualsList.Items.Add(cb);
                }

                if (_foundResidualFolders.Count > 150)
                {
                    _residualsList.Items.Add(new TextBlock { Text = $"... ve {_foundResidualFolders.Count - 150} klasör daha listelenmedi.", Foreground = ParseBrush("#94A3B8"), Margin = new Thickness(5, 5, 0, 5) });
                }

                // Enabled whenever at least one folder was listed.
                _btnCleanResiduals.IsEnabled = true;
            }
        }

        /// <summary>
        /// Deletes each checked folder recursively on a worker thread, reports how many succeeded,
        /// then reruns the scan with the same keyword.
        /// </summary>
        private async Task CleanSelectedResidualsAsync()
        {
            if (_residualsList == null || _btnCleanResiduals == null) return;
            var checkedFolders = new List<string>();
            foreach (var item in _residualsList.Items)
            {
                // Collects only CheckBox items with string content; the trailing overflow
                // TextBlock fails the type test and is ignored.
                if (item is CheckBox cb && cb.IsChecked == true && cb.Content is string path)
                {
                    checkedFolders.Add(path);
                }
            }

            // With every box unchecked, the method stops before the confirmation dialog.
            if (checkedFolders.Count == 0)
            {
                MessageBox.Show("Lütfen temizlenecek kalıntıları seçin.", "Hata", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var confirm = MessageBox.Show($"Seçilen {checkedFolders.Count} artık klasör kalıcı olarak silinecektir.\n\nOnaylıyor musunuz?", "Temizlik Onayı", MessageBoxButton.YesNo, MessageBoxImage.Warning);
            if (confirm != MessageBoxResult.Yes) return;

            SetStatusText("Artıklar temizleniyor...");
            AppendLog($"{checkedFolders.Count} artık klasör siliniyor...");

            // Incremented only inside the worker's sequential loop and read after the await has
            // finished.
            int success = 0;
            await Task.Run(() =>
            {
                foreach (var f in checkedFolders)
                {
                    try
                    {
                        // Folders already gone are skipped and not counted. A recursive
                        // Directory.Delete can remove part of a tree before throwing; the error is
                        // logged and the next folder is tried.
                        if (Directory.Exists(f))
                        {
                            Directory.Delete(f, true);
                            AppendLog($"Silindi: {f}");
                            success++;
                        }
                    }
                    catch (Exception ex)
                    {
                        AppendLog($"Silme Hatası ({Path.GetFileName(f)}): {ex.Message}");
                    }
                }
            });

            SetStatusText("Temizlik bitti.");
            MessageBox.Show($"{success} adet artık klasör başarıyla temizlendi!", "Temizlik Tamamlandı", MessageBoxButton.OK, MessageBoxImage.Information);
            // The rescan refreshes the list: deleted folders drop out, and ones that failed appear
            // again if still present. When nothing remains, the rescan shows its own message box.
            await ScanResidualsAsync(); // Listeyi yenile
        }

        /// <summary>
        /// Runs PowerShell Checkpoint-Computer elevated, waits for it to exit, and logs success
        /// only for exit code 0.
        /// </summary>
        private async Task CreateSystemRestorePointAsync()
        {
            SetStatusText("Geri yükleme noktası oluşturuluyor...");
            AppendLog("Sistem Geri Yükleme Noktası oluşturuluyor (Bu işlem 1-2 dakika sürebilir)...");
            
            await Task.Run(async () =>
            {
                try
                {
                    var cmd = "Checkpoint-Computer -Description \"GaltaDor_Yedek\" -RestorePointType APPLICATION_UNINSTALL";
                    // Uses the shell with the runas verb so PowerShell starts elevated, which
                    // Checkpoint-Computer needs.
                    var psi = new ProcessStartInfo
                    {
                        FileName = "powershell.exe",
                        Arguments = $"-NoProfile -Command \"{cmd}\"",
                        UseShellExecute = true,
                        Verb = "runas",
                        CreateNoWindow = true
                    };
                    using var proc = Process.Start(psi);
                    if (proc != null)
                    {
                        await proc.WaitForExitAsync();
                        if (proc.ExitCode == 0)
                        {
                            AppendLog("✔ Sistem Geri Yükleme Noktası başarıyla oluşturuldu.");
                        }
                        else
                        {
                            AppendLog($"Geri yükleme noktası oluşturulamadı (Hata Kodu: {proc.ExitCode}).");
                        }
                    }
                }
                catch (Exception ex)
                {
                    AppendLog($"Restore Point Hatası: {ex.Message}");
                }
            });

            SetStatusText("Geri yükleme işlemi tamamlandı.");
            MessageBox.Show("Sistem geri yükleme noktası başarıyla oluşturuldu!", "Geri Yükleme Noktası", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        // --- Helpers ---
        private Border CreateCard()
        {
            // Each card gets new brushes from ParseBrush; the 12-pixel bottom margin spaces out
            // stacked cards.
            return new Border
            {
                Background = ParseBrush("#111827"),
                BorderBrush = ParseBrush("#1E293B"),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(18),
                Margin = new Thickness(0, 0, 0, 12)
            };
        }

        /// <summary>
        /// Adds a label-over-value pair to parent and returns only the value TextBlock, which the
        /// caller keeps to update later.
        /// </summary>
        private TextBlock AddDetailRow(StackPanel parent, string label, string defaultValue)
        {
            var labelTb = new TextBlock { Text = label, Foreground = ParseBrush("#94A3B8"), FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 4, 0, 2) };
            var valueTb = new TextBlock { Text = defaultValue, Foreground = Brushes.White, FontWeight = FontWeights.Bold, Margin = new Thickness(10, 0, 0, 8), TextWrapping = TextWrapping.Wrap };
            var row = new StackPanel();
            row.Children.Add(labelTb);
            row.Children.Add(valueTb);
            parent.Children.Add(row);
            return valueTb;
        }

        /// <summary>
        /// Can be called from worker threads: off the UI thread it queues itself with BeginInvoke
        /// and returns. Queued lines keep their call order, but the timestamp is taken when the
        /// queued call runs, not when the message was produced.
        /// </summary>
        private void AppendLog(string message)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(() => AppendLog(message));
                return;
            }
            if (_logBox != null)
            {
                // Each line gets a local HH:mm:ss prefix and the platform newline; ScrollToEnd
                // keeps the newest line in view.
                _logBox.AppendText($"[{DateTime.Now:HH:mm:ss}] {message}{Environment.NewLine}");
                _logBox.ScrollToEnd();
            }
        }

        /// <summary>
        /// Converts a '#RRGGBB' string with BrushConverter; any conversion failure falls back to a
        /// solid brush of RGB 139, 92, 246, the same colour as the '#8B5CF6' accent.
        /// </summary>
        private static Brush ParseBrush(string hex)
        {
            try
            {
                return (Brush)new BrushConverter().ConvertFromString(hex)!;
            }
            catch
            {
                return new SolidColorBrush(Color.FromRgb(139, 92, 246));
            }
        }

        /// <summary>
        /// One uninstall registry entry with init-only properties set once by ScanRegistryKey;
        /// ToString returns Name, so plain item text shows the program name.
        /// </summary>
        public sealed class InstalledApp
        {
            public string Name { get; init; } = "";
            public string Publisher { get; init; } = "";
            public string Version { get; init; } = "";
            public string InstallDate { get; init; } = "";
            public string SizeDisplay { get; init; } = "";
            public string UninstallString { get; init; } = "";
            public string InstallLocation { get; init; } = "";
            public string RegistryKeyPath { get; init; } = "";
            public string RegistryHive { get; init; } = "";
            public bool IsSystemComponent { get; init; }

            public override string ToString() => Name;

            /// <summary>
            /// Resolves an install directory: InstallLocation if it exists on disk, otherwise the
            /// folder of the executable parsed from UninstallString, otherwise ''.
            /// </summary>
            public string GetParsedInstallDirectory()
            {
                if (!string.IsNullOrWhiteSpace(InstallLocation) && Directory.Exists(InstallLocation))
                {
                    return InstallLocation;
                }
                try
                {
                    var cmd = UninstallString.Trim();
                    string exePath = "";
                    // Uses the same split as ExecuteUninstallAsync: a quoted path, or a split at
                    // the first space after '.exe'; with no space, the whole command is treated as
                    // the path.
                    if (cmd.StartsWith("\""))
                    {
                        int end = cmd.IndexOf("\"", 1);
                        if (end > 0) exePath = cmd.Substring(1, end - 1);
                    }
                    else
                    {
                        int space = cmd.IndexOf(" ", Math.Max(0, cmd.IndexOf(".exe", StringComparison.OrdinalIgnoreCase)));
                        if (space > 0) exePath = cmd.Substring(0, space);
                        else exePath = cmd;
                    }

                    if (!string.IsNullOrWhiteSpace(exePath) && Path.IsPathRooted(exePath))
                    {
                        var dir = Path.GetDirectoryName(exePath);
                        if (!string.IsNullOrWhiteSpace(dir) && Directory.Exists(dir))
                        {
                            var folderName = Path.GetFileName(dir);
                            // Returns '' when the executable sits directly in System32, Program
                            // Files or Program Files (x86). Otherwise the residual scan's
                            // contains-check would treat every folder under those roots as part of
                            // this app.
                            if (!string.Equals(folderName, "System32", StringComparison.OrdinalIgnoreCase) &&
                                !string.Equals(folderName, "Program Files", StringComparison.OrdinalIgnoreCase) &&
                                !string.Equals(folderName, "Program Files (x86)", StringComparison.OrdinalIgnoreCase))
                            {
                                return dir;
                            }
                        }
                    }
                }
                catch { }
                return "";
            }
        }

        /// <summary>
        /// Folder names the residual scan skips whatever the keyword, compared case-insensitively
        /// against the bare name of each top-level folder under the scan roots.
        /// </summary>
        private static readonly HashSet<string> ExcludedFolders = new(StringComparer.OrdinalIgnoreCase)
        {
            "Microsoft", "Windows", "Temp", "Common Files", "Google", "NVIDIA", "Intel", "AMD", "Adobe", "System32",
            "Package Cache", "Git", "GitHub", "Dell", "HP", "Lenovo", "Asus", "Realtek", "Steam", "Epic Games", "Discord",
            "Windows Defender", "Windows NT", "WindowsPowerShell", "Windows Mail", "Windows Sidebar", "Windows Photo Viewer",
            "Windows Defender Advanced Threat Protection", "MSBuild", "dotnet", "Internet Explorer", "Windows Portable Devices",
            "Reference Assemblies", "Windows Journal", "Windows Media Player", "Windows Multimedia Platform",
            "Uninstall Information", "DirectX", "AMD Software", "Radeon", "Intel Graphics", "WindowsApps",
            "Windows Subsystem for Android", "System Volume Information"
        };
    }
}
