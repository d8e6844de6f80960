/*
 * Shows one tab's captured debug events from DebugCaptureManager in a grid with a detail pane, and
 * lets the user copy, open, summarize or export them. A 500 ms timer calls RefreshGrid unforced,
 * so the grid is rebuilt only when the snapshot count changes. Every filter control, Refresh,
 * Clear and the Shown event force a rebuild, and forced rebuilds run even while paused. Row Tags
 * carry the entries, and Selected reads them back for the detail pane and the copy and open
 * actions. The summary and all three exports read the full snapshot, not the filtered rows.
 */
namespace BrowserPro.UI;

/// <summary>
/// Giao diện dập ngay F12/DevTools của WebView2. Dữ liệu là bản ghi capture theo tab; đóng form không xóa lịch sử.
/// </summary>
public partial class DeveloperCenterForm : Form
{
    private readonly BrowserTab _tab;
    private readonly Action<string>? _openTab;
    /// <summary>
    /// Starts at -1 so the first unforced tick can never match a snapshot count, which is always
    /// zero or more.
    /// </summary>
    private int _lastCount = -1;

    /// <summary>
    /// When openTab is null, OpenSelectedUrl does nothing and ViewSourceProForm receives null.
    /// </summary>
    public DeveloperCenterForm(BrowserTab tab, Action<string>? openTab = null)
    {
        _tab = tab;
        _openTab = openTab;
        InitializeComponent();
        // Both Checked values are set before their CheckedChanged handlers are attached, so
        // loading settings neither saves them back nor triggers a refresh.
        btnAutoScroll.Checked = Core.SettingsManager.Current.DeveloperAutoScroll;
        btnErrorsOnly.Checked = Core.SettingsManager.Current.DeveloperDefaultErrorsOnly;
        btnRefresh.Click += (_, _) => RefreshGrid(true);
        btnPause.CheckedChanged += (_, _) => statusLabel.Text = btnPause.Checked ? "Đã tạm dừng cập nhật giao diện log; capture vẫn tiếp tục trong RAM." : "Đã tiếp tục cập nhật log.";
        btnAutoScroll.CheckedChanged += (_, _) => { Core.SettingsManager.Current.DeveloperAutoScroll = btnAutoScroll.Checked; Core.SettingsManager.Save(); };
        btnErrorsOnly.CheckedChanged += (_, _) => RefreshGrid(true);
        btnClear.Click += (_, _) => { Core.DebugCaptureManager.Clear(_tab); RefreshGrid(true); };
        btnCopy.Click += (_, _) => CopySelection();
        btnCopyUrl.Click += (_, _) => CopySelectedUrl();
        btnCopyCurl.Click += (_, _) => CopySelectedCurl();
        btnCopyPowerShell.Click += (_, _) => CopySelectedPowerShell();
        btnOpenUrl.Click += (_, _) => OpenSelectedUrl();
        exportTxtMenu.Click += (_, _) => ExportReportText();
        exportJsonMenu.Click += (_, _) => ExportReportJson();
        exportCsvMenu.Click += (_, _) => ExportReportCsv();
        btnSummary.Click += (_, _) => ShowSummary();
        btnDebugLab.Click += (_, _) => new DebugLabForm(_tab).Show(this);
        btnViewSource.Click += (_, _) => new ViewSourceProForm(_tab, _openTab).Show(this);
        btnDevTools.Click += (_, _) => _tab.WebView.CoreWebView2?.OpenDevToolsWindow();
        // Each reset that actually changes a control raises that control's handler, so clearing
        // the filter can force up to three rebuilds.
        btnClearFilter.Click += (_, _) => { txtFilter.Clear(); cmbKind.SelectedIndex = 0; btnErrorsOnly.Checked = false; };
        cmbKind.SelectedIndexChanged += (_, _) => RefreshGrid(true);
        txtFilter.TextChanged += (_, _) => RefreshGrid(true);
        grid.SelectionChanged += (_, _) => ShowDetails();
        grid.CellDoubleClick += (_, _) => OpenSelectedUrl();
        grid.KeyDown += (_, e) => { if (e.Control && e.KeyCode == Keys.C) CopySelection(); };
        // Pause only blocks these unforced ticks; capture into the manager keeps running.
        refreshTimer.Tick += (_, _) => { if (!btnPause.Checked) RefreshGrid(false); };
        Shown += (_, _) => RefreshGrid(true);
        // RefreshGrid also returns early once the form is disposed.
        FormClosed += (_, _) => refreshTimer.Stop();
        Core.ThemeManager.ApplyToControl(this);
    }

    /// <summary>
    /// force skips both the pause check and the unchanged-count check. The kind, errors-only and
    /// text filters must all pass. Text matches case-insensitively in Url, Message or Details. Only
    /// the newest 2500 matches are kept, so 2800 matches out of 3000 events shows 2500 rows. The
    /// label's errors, network and console counts come from the whole snapshot.
    /// </summary>
    private void RefreshGrid(bool force)
    {
        if (IsDisposed || (btnPause.Checked && !force)) return;
        var all = Core.DebugCaptureManager.Snapshot(_tab);
        if (!force && all.Count == _lastCount) return;
        _lastCount = all.Count;
        var kind = cmbKind.SelectedItem?.ToString() ?? "Tất cả";
        var q = txtFilter.Text.Trim();
        var rows = all.Where(x => (kind == "Tất cả" || x.Kind.ToString() == kind) && (!btnErrorsOnly.Checked || IsError(x)) && (q.Length == 0 || x.Url.Contains(q, StringComparison.OrdinalIgnoreCase) || x.Message.Contains(q, StringComparison.OrdinalIgnoreCase) || x.Details.Contains(q, StringComparison.OrdinalIgnoreCase))).TakeLast(2500).ToList();
        // The scroll position is read before the rows are cleared, so it can be restored when
        // auto-scroll is off.
        var firstShown = grid.FirstDisplayedScrollingRowIndex;
        grid.Rows.Clear();
        foreach (var row in rows)
        {
            var i = grid.Rows.Add(row.TimeText, row.Kind.ToString(), row.Method, row.StatusCode?.ToString() ?? "", row.Message, row.Url);
            // The entry stored here is what Selected, ShowDetails and CopySelection read back.
            grid.Rows[i].Tag = row;
        }
        var errors = all.Count(IsError);
        var network = all.Count(x => x.Kind == Models.DebugEventKind.Network);
        var logs = all.Count(x => x.Kind is Models.DebugEventKind.Console or Models.DebugEventKind.JavaScriptError);
        statusLabel.Text = $"{rows.Count:N0}/{all.Count:N0} events • errors {errors:N0} • network {network:N0} • console {logs:N0} • {_tab.WebView.Source?.Host}";
        if (grid.Rows.Count > 0)
        {
            if (btnAutoScroll.Checked)
            {
                // Any exception from setting the scroll index is swallowed, so a refresh never
                // fails on scrolling.
                try { grid.FirstDisplayedScrollingRowIndex = Math.Max(0, grid.Rows.Count - 1); } catch { }
            }
            else if (firstShown >= 0 && firstShown < grid.Rows.Count)
            {
                try { grid.FirstDisplayedScrollingRowIndex = firstShown; } catch { }
            }
        }
    }

    /// <summary>
    /// An entry counts as an error if it is a JavaScriptError or Process event, has a status of 400
    /// or more, or its message contains "error" or "failed" in any case. A null status fails the
    /// pattern, so a Console entry reading "Failed to fetch" counts only through its message.
    /// </summary>
    private static bool IsError(Models.DebugEventEntry x) => x.Kind == Models.DebugEventKind.JavaScriptError || x.Kind == Models.DebugEventKind.Process || (x.StatusCode is >= 400) || x.Message.Contains("error", StringComparison.OrdinalIgnoreCase) || x.Message.Contains("failed", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Uses the grid's current row, which can differ from the multi-row selection.
    /// </summary>
    private Models.DebugEventEntry? Selected => grid.CurrentRow?.Tag as Models.DebugEventEntry;

    private void ShowDetails()
    {
        if (Selected is not { } x) { txtDetails.Clear(); return; }
        // Time uses the round-trip "O" format, while the grid shows TimeText.
        txtDetails.Text = $"Time: {x.Time:O}{Environment.NewLine}Type: {x.Kind}{Environment.NewLine}Method: {x.Method}{Environment.NewLine}Status: {x.StatusCode}{Environment.NewLine}URL: {x.Url}{Environment.NewLine}{Environment.NewLine}{x.Message}{Environment.NewLine}{Environment.NewLine}{x.Details}";
    }

    private void CopySelection()
    {
        // Selected rows are copied in time order, not click order; with none selected, it falls
        // back to the current row.
        var list = grid.SelectedRows.Cast<DataGridViewRow>().Select(r => r.Tag as Models.DebugEventEntry).Where(x => x != null).OrderBy(x => x!.Time).ToList();
        if (list.Count == 0 && Selected is not null) list.Add(Selected);
        if (list.Count == 0) return;
        var text = string.Join(Environment.NewLine + Environment.NewLine, list.Select(FormatEntry));
        Clipboard.SetText(text);
    }

    /// <summary>
    /// Shared by the clipboard copy and the TXT export, with fixed \r\n separators.
    /// </summary>
    private static string FormatEntry(Models.DebugEventEntry x) => $"[{x.TimeText}] [{x.Kind}] {x.Method} {x.StatusCode} {x.Message}\r\n{x.Url}\r\n{x.Details}";

    private void CopySelectedUrl() { if (Selected is { } x && !string.IsNullOrWhiteSpace(x.Url)) Clipboard.SetText(x.Url); }
    private void CopySelectedCurl()
    {
        if (Selected is not { } x || string.IsNullOrWhiteSpace(x.Url)) return;
        var method = string.IsNullOrWhiteSpace(x.Method) ? "GET" : x.Method.ToUpperInvariant();
        // POSIX single-quote escaping closes the quote, adds a double-quoted quote and reopens it,
        // so a'b becomes 'a'"'"'b'. Only method and URL are included.
        var escaped = x.Url.Replace("'", "'\"'\"'");
        Clipboard.SetText($"curl -X {method} '{escaped}'");
    }
    private void CopySelectedPowerShell()
    {
        if (Selected is not { } x || string.IsNullOrWhiteSpace(x.Url)) return;
        var method = string.IsNullOrWhiteSpace(x.Method) ? "GET" : x.Method.ToUpperInvariant();
        // PowerShell escapes a single quote inside single-quoted strings by doubling it, so a'b
        // becomes 'a''b'.
        var escaped = x.Url.Replace("'", "''");
        Clipboard.SetText($"Invoke-WebRequest -Method {method} -Uri '{escaped}'");
    }
    /// <summary>
    /// Both the button and a cell double-click route here.
    /// </summary>
    private void OpenSelectedUrl() { if (Selected is { } x && !string.IsNullOrWhiteSpace(x.Url)) _openTab?.Invoke(x.Url); }
    private void ShowSummary()
    {
        var all = Core.DebugCaptureManager.Snapshot(_tab);
        var groups = all.GroupBy(x => x.Kind).OrderByDescending(g => g.Count()).ToList();
        var sb = new System.Text.StringBuilder();
        sb.AppendLine("BrowserPro Debug Summary");
        sb.AppendLine("Page: " + _tab.WebView.Source);
        sb.AppendLine("Events: " + all.Count.ToString("N0"));
        sb.AppendLine("Errors: " + all.Count(IsError).ToString("N0"));
        foreach (var g in groups) sb.AppendLine($"{g.Key}: {g.Count():N0}");
        // Integer division buckets status codes, so 404 gives 4 and prints "HTTP 4xx", while 204
        // joins "HTTP 2xx"; entries without a status are skipped.
        foreach (var s in all.Where(x => x.StatusCode.HasValue).GroupBy(x => x.StatusCode!.Value / 100).OrderBy(g => g.Key)) sb.AppendLine($"HTTP {s.Key}xx: {s.Count():N0}");
        txtDetails.Text = sb.ToString();
        statusLabel.Text = "Đã tạo tóm tắt debug trong khung chi tiết.";
    }
    private void ExportReportText()
    {
        using var dlg = new SaveFileDialog { Filter = "Debug report (*.txt)|*.txt", FileName = $"browserpro-debug-{DateTime.Now:yyyyMMdd-HHmmss}.txt" };
        if (dlg.ShowDialog(this) != DialogResult.OK) return;
        var sb = new System.Text.StringBuilder();
        AppendHeader(sb);
        // AppendLine after the trailing \r\n leaves a blank line between entries.
        foreach (var e in Core.DebugCaptureManager.Snapshot(_tab)) sb.AppendLine(FormatEntry(e) + "\r\n");
        System.IO.File.WriteAllText(dlg.FileName, sb.ToString());
        statusLabel.Text = "Đã xuất TXT: " + dlg.FileName;
    }
    private void ExportReportJson()
    {
        using var dlg = new SaveFileDialog { Filter = "JSON (*.json)|*.json", FileName = $"browserpro-debug-{DateTime.Now:yyyyMMdd-HHmmss}.json" };
        if (dlg.ShowDialog(this) != DialogResult.OK) return;
        // The whole snapshot list is serialized as Events beside page, title and local generation
        // time.
        var report = new { GeneratedAt = DateTime.Now, Page = _tab.WebView.Source?.ToString() ?? "", Title = _tab.WebView.CoreWebView2?.DocumentTitle ?? "", Events = Core.DebugCaptureManager.Snapshot(_tab) };
        System.IO.File.WriteAllText(dlg.FileName, System.Text.Json.JsonSerializer.Serialize(report, new System.Text.Json.JsonSerializerOptions { WriteIndented = true }));
        statusLabel.Text = "Đã xuất JSON: " + dlg.FileName;
    }
    private void ExportReportCsv()
    {
        using var dlg = new SaveFileDialog { Filter = "CSV (*.csv)|*.csv", FileName = $"browserpro-debug-{DateTime.Now:yyyyMMdd-HHmmss}.csv" };
        if (dlg.ShowDialog(this) != DialogResult.OK) return;
        var sb = new System.Text.StringBuilder("Time,Kind,Method,Status,Message,Url,Details\r\n");
        foreach (var e in Core.DebugCaptureManager.Snapshot(_tab)) sb.AppendLine(string.Join(",", Csv(e.Time.ToString("O")), Csv(e.Kind.ToString()), Csv(e.Method), Csv(e.StatusCode?.ToString() ?? ""), Csv(e.Message), Csv(e.Url), Csv(e.Details)));
        // Encoding.UTF8 makes WriteAllText emit a byte-order mark before the header row.
        System.IO.File.WriteAllText(dlg.FileName, sb.ToString(), System.Text.Encoding.UTF8);
        statusLabel.Text = "Đã xuất CSV: " + dlg.FileName;
    }
    private void AppendHeader(System.Text.StringBuilder sb)
    {
        sb.AppendLine("BrowserPro Developer Center Report");
        sb.AppendLine("Generated: " + DateTime.Now.ToString("O"));
        sb.AppendLine("Page: " + _tab.WebView.Source);
        sb.AppendLine("Title: " + _tab.WebView.CoreWebView2?.DocumentTitle);
        sb.AppendLine(new string('=', 90));
    }
    /// <summary>
    /// Quotes every field, doubles embedded quotes and turns CR and LF into spaces, so each event
    /// stays on one CSV line; null becomes "". For example, say "hi" becomes "say ""hi""".
    /// </summary>
    private static string Csv(string value) => '"' + (value ?? "").Replace("\"", "\"\"").Replace("\r", " ").Replace("\n", " ") + '"';
}
