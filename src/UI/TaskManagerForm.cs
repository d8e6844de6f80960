/*
 * Lists each WebView2 process with its ID, kind and working-set memory. The list refreshes on
 * Load, every three seconds, and when Refresh is clicked. On each refresh the environment comes
 * from the supplied async delegate, process entries come from
 * CoreWebView2Environment.GetProcessInfos, and memory is read through System.Diagnostics.Process.
 * The title bar shows a running memory total and process count. If getting the environment or its
 * process list fails, that refresh is skipped silently.
 */
using BrowserPro.Core;

using Microsoft.Web.WebView2.Core;

using System.Diagnostics;
using System.Windows.Forms;

namespace BrowserPro.UI
{
    /// <summary>
    /// Trình quản lý tác vụ: hiển thị các process con của WebView2
    /// cùng ProcessId, loại và RAM (WorkingSet64).
    /// </summary>
    public class TaskManagerForm : Form
    {
        /// <summary>
        /// Called on every refresh; the form keeps no environment of its own.
        /// </summary>
        private readonly Func<Task<CoreWebView2Environment>> _getEnvironment;
        private ListView _listView = null!;
        private readonly System.Windows.Forms.Timer _refreshTimer;

        public TaskManagerForm(Func<Task<CoreWebView2Environment>> getEnvironment)
        {
            _getEnvironment = getEnvironment;
            Text = "Trình quản lý tác vụ — BrowserPro";
            Width = 620;
            Height = 420;
            StartPosition = FormStartPosition.CenterParent;

            _listView = new ListView
            {
                Dock = DockStyle.Fill,
                View = View.Details,
                FullRowSelect = true,
                GridLines = true
            };
            _listView.Columns.Add("Process ID", 100);
            _listView.Columns.Add("Loại tiến trình", 220);
            _listView.Columns.Add("RAM (working set)", 160);

            var buttonsPanel = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 44, Padding = new Padding(8) };
            var btnRefresh = new Button { Text = "Làm mới", Width = 90 };
            var btnClose = new Button { Text = "Đóng", Width = 90 };
            btnRefresh.Click += async (s, e) => await RefreshAsync();
            btnClose.Click += (s, e) => Close();
            buttonsPanel.Controls.Add(btnRefresh);
            buttonsPanel.Controls.Add(btnClose);

            Controls.Add(_listView);
            Controls.Add(buttonsPanel);
            ThemeManager.ApplyToControl(this);

            // The WinForms timer ticks on the UI thread, so RefreshAsync updates controls
            // directly. Disposing it on FormClosed stops further refreshes after the form closes.
            _refreshTimer = new System.Windows.Forms.Timer { Interval = 3000 };
            _refreshTimer.Tick += async (s, e) => await RefreshAsync();
            _refreshTimer.Start();
            FormClosed += (s, e) => _refreshTimer.Dispose();
            Load += async (s, e) => await RefreshAsync();
        }

        private async Task RefreshAsync()
        {
            try
            {
                var env = await _getEnvironment();
                var processInfos = env.GetProcessInfos();
                _listView.BeginUpdate();
                _listView.Items.Clear();
                long totalBytes = 0;
                foreach (var info in processInfos)
                {
                    string memStr = "(không xác định)";
                    try
                    {
                        // GetProcessById throws when the process has already exited, and reading
                        // its memory can fail too. Either way the row keeps "(không xác định)" and
                        // its bytes are left out of the total.
                        var proc = Process.GetProcessById(info.ProcessId);
                        long ws = proc.WorkingSet64;
                        totalBytes += ws;
                        memStr = FormatBytes(ws);
                    }
                    catch { }

                    var lvi = new ListViewItem(info.ProcessId.ToString());
                    lvi.SubItems.Add(info.Kind.ToString());
                    lvi.SubItems.Add(memStr);
                    _listView.Items.Add(lvi);
                }
                // The total covers only processes whose memory could be read, e.g. "(tổng ~512.3
                // MB, 6 tiến trình)".
                Text = $"Trình quản lý tác vụ — BrowserPro  (tổng ~{FormatBytes(totalBytes)}, {processInfos.Count} tiến trình)";
                _listView.EndUpdate();
            }
            catch
            {
                // WebView2 chưa khởi tạo hoặc không truy cập process info được
            }
        }

        private static string FormatBytes(long bytes)
        {
            // Divides by 1024 until the value drops below 1024 or GB is reached. For example,
            // 1,572,864 becomes 1536 KB and then "1.5 MB", and 1024 shows as "1 KB" because "0.#"
            // drops a trailing zero. Values beyond GB stay in GB, so 2 TB shows "2048 GB".
            string[] suffix = { "B", "KB", "MB", "GB" };
            double len = bytes;
            int order = 0;
            while (len >= 1024 && order < suffix.Length - 1)
            {
                order++;
                len /= 1024;
            }
            return $"{len:0.#} {suffix[order]}";
        }
    }
}
