using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using InstantConvertPro.Core;
using Microsoft.Win32;

namespace InstantConvertPro {

    /// <summary>Lists PDFs, then converts them one after another to the chosen target.</summary>
    public partial class MainWindow : Window {
        private readonly ObservableCollection<PdfInfo> _files = new();
        private CancellationTokenSource? _cts;
        private volatile bool _paused;

        public MainWindow() {
            InitializeComponent();
            FileList.ItemsSource = _files;
            foreach (var target in Enum.GetValues<ConversionTarget>())
                TargetBox.Items.Add(new ComboBoxItem { Content = target.DisplayName(), Tag = target });
            TargetBox.SelectedIndex = 0;
            OutputFolderBox.Text = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        }

        // An empty box means no password, so the engine opens the file as it is.
        private string? Password => PasswordInput.Password.Length == 0 ? null : PasswordInput.Password;

        private void AddPdfs_Click(object sender, RoutedEventArgs e) {
            var dialog = new OpenFileDialog { Filter = "PDF files (*.pdf)|*.pdf", Multiselect = true };
            if (dialog.ShowDialog(this) != true) return;
            foreach (var path in dialog.FileNames) {
                try { _files.Add(ConversionEngine.Inspect(path, Password)); }
                catch (Exception ex) { Log($"{Path.GetFileName(path)}: {ex.Message}"); }
            }
        }

        private void Browse_Click(object sender, RoutedEventArgs e) {
            var dialog = new OpenFolderDialog { InitialDirectory = OutputFolderBox.Text };
            if (dialog.ShowDialog(this) == true) OutputFolderBox.Text = dialog.FolderName;
        }

        private async void Convert_Click(object sender, RoutedEventArgs e) {
            var target = (ConversionTarget)((ComboBoxItem)TargetBox.SelectedItem).Tag;
            var folder = OutputFolderBox.Text;
            var password = Password;
            var files = _files.ToList();
            var engine = new ConversionEngine();
            var progress = new Progress<ConversionProgress>(p => {
                ConversionBar.Value = p.Percent;
                StatusText.Text = $"File {p.FileIndex} of {p.FileCount}, page {p.Page} of {p.PageCount}";
            });
            _cts = new CancellationTokenSource();
            SetRunning(true);
            try {
                for (int i = 0; i < files.Count; i++) {
                    var info = files[i];
                    var output = Path.Combine(folder, info.BaseName + target.Extension());
                    try {
                        var result = await engine.ConvertAsync(info.Path, target, output, progress,
                            () => _paused, _cts.Token, i + 1, files.Count, password);
                        Log($"{info.FileName} → {result.OutputPath}: {result.Pages} page(s), {result.NonEmptyLines} non-empty line(s)");
                        foreach (var note in result.Notes) Log("  " + note);
                        PreviewBox.Text = result.PreviewText;
                    }
                    catch (OperationCanceledException) {
                        Log("Conversion cancelled.");
                        break;
                    }
                    catch (Exception ex) { Log($"{info.FileName}: {ex.Message}"); }
                }
            }
            finally {
                _cts.Dispose();
                _cts = null;
                SetRunning(false);
            }
        }

        private void Pause_Click(object sender, RoutedEventArgs e) {
            _paused = !_paused;
            PauseButton.Content = _paused ? "Resume" : "Pause";
        }

        private void Cancel_Click(object sender, RoutedEventArgs e) => _cts?.Cancel();

        private void SetRunning(bool running) {
            _paused = false;
            PauseButton.Content = "Pause";
            ConvertButton.IsEnabled = !running;
            PauseButton.IsEnabled = running;
            CancelButton.IsEnabled = running;
        }

        private void Log(string line) {
            LogBox.AppendText(line + Environment.NewLine);
            LogBox.ScrollToEnd();
        }
    }
}
