/*
 * Runs a crawl of one site through SeoCrawlerService, keeps the returned summary, and shows its
 * pages in a grid that a combo box narrows to one kind of issue. Start makes a new cancellation
 * token and awaits the crawl, with progress messages sent to the status bar, then calls Render.
 * Stop cancels that token. Rendering, the CSV and HTML exports and the clipboard copy all read the
 * stored summary, and each returns early until a crawl has finished. The selected row's URL opens
 * through a callback the caller supplies or, if none is given, through the shell.
 */
using BrowserPro.Core;
using System.Diagnostics;
using System.Net;
using System.Text;

namespace BrowserPro.UI;

public class SeoCrawlerForm : Form
{
    /// <summary>
    /// Cancelled and replaced at each start, so Stop always targets the newest crawl.
    /// </summary>
    CancellationTokenSource? _cts;
    /// <summary>
    /// Null until a crawl completes. A cancelled or failed crawl keeps the previous summary here
    /// even though the grid has already been cleared.
    /// </summary>
    SeoCrawlSummary? _result;
    /// <summary>
    /// When null, OpenSelectedUrl falls back to the shell.
    /// </summary>
    readonly Action<string>? _openUrl;

    public SeoCrawlerForm(string url, Action<string>? openUrl = null)
    {
        InitializeComponent();
        BrandingService.ApplyToForm(this);
        txtUrl.Text = url;
        _openUrl = openUrl;
    }

    async Task StartCrawlAsync()
    {
        try
        {
            _cts?.Cancel(); _cts = new CancellationTokenSource();
            btnStart.Enabled = false; btnStop.Enabled = true;
            grid.Rows.Clear(); statusLabel.Text = "Đang crawl nội bộ domain...";
            // Progress<T> captures the UI thread's context when it is built here, so status
            // updates run on that thread even if the service reports from elsewhere.
            var progress = new Progress<string>(x => statusLabel.Text = x);
            // The numeric controls limit pages to 1–500 and depth to 0–8, with defaults of 50 and
            // 2.
            _result = await SeoCrawlerService.CrawlAsync(txtUrl.Text.Trim(), (int)numPages.Value, (int)numDepth.Value, progress, _cts.Token);
            Render();
        }
        catch (OperationCanceledException) { statusLabel.Text = "Đã dừng crawl."; }
        catch (Exception ex) { statusLabel.Text = ex.Message; }
        finally { btnStart.Enabled = true; btnStop.Enabled = false; }
    }
    void StopCrawl() => _cts?.Cancel();

    IEnumerable<SeoCrawlPage> Filtered()
    {
        if (_result == null) return Enumerable.Empty<SeoCrawlPage>();
        // Indices follow the item order given to cboFilter in InitializeComponent. Index 0, or any
        // unmatched index, shows every page; for example, index 6 keeps pages with at least one
        // image missing ALT.
        IEnumerable<SeoCrawlPage> items = cboFilter.SelectedIndex switch
        {
            1 => _result.Pages.Where(x => x.StatusCode >= 400),
            2 => _result.Pages.Where(x => x.IsRedirect),
            3 => _result.Pages.Where(x => x.MissingTitle),
            4 => _result.Pages.Where(x => x.MissingDescription),
            5 => _result.Pages.Where(x => x.ThinContent),
            6 => _result.Pages.Where(x => x.MissingAlt > 0),
            7 => _result.Pages.Where(x => x.CanonicalConflict),
            8 => _result.Pages.Where(x => x.IssueSummary != ""),
            _ => _result.Pages
        };
        return items;
    }

    void Render()
    {
        if (_result == null) return;
        grid.Rows.Clear();
        // The cell order must match the thirteen grid columns, and URL must stay in column 1
        // because OpenSelectedUrl reads it from there.
        foreach (var p in Filtered()) grid.Rows.Add(p.StatusCode, p.Url, p.IssueSummary, p.Title, p.Description, p.H1, p.Words, p.InternalLinks, p.Images, p.MissingAlt, p.Canonical, p.Robots, p.Error);
        // Counts come from the whole summary, so they stay the same under any filter, while the
        // status line shows shown/total.
        lblSummary.Text = $"Pages {_result.Pages.Count} • OK {_result.Ok} • Redirect {_result.Redirects} • Error {_result.Errors} • Missing title {_result.MissingTitles} • Thin {_result.ThinContent} • Canonical {_result.CanonicalConflicts} • Dup title {_result.DuplicateTitles}";
        statusLabel.Text = $"Hiển thị {grid.Rows.Count}/{_result.Pages.Count} URL.";
    }

    void OpenSelectedUrl()
    {
        // A missing current row or an empty URL cell returns before anything is opened.
        var url = grid.CurrentRow?.Cells[1].Value as string; if (string.IsNullOrWhiteSpace(url)) return;
        if (_openUrl != null) _openUrl(url);
        else Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        statusLabel.Text = "Đã mở " + url;
    }

    void ExportCsv()
    {
        if (_result == null) return;
        using var d = new SaveFileDialog { Filter = "CSV|*.csv", FileName = "mt-seo-site-audit.csv" };
        if (d.ShowDialog(this) != DialogResult.OK) return;
        var b = new StringBuilder("Status,URL,Issues,Title,Description,H1,Words,InternalLinks,Images,MissingAlt,Canonical,Robots,Error\r\n");
        // Exports every page regardless of the filter. Each field goes through Csv, so commas,
        // quotes and line breaks stay inside one cell.
        foreach (var p in _result.Pages) b.AppendLine(string.Join(",", new[] { p.StatusCode.ToString(), p.Url, p.IssueSummary, p.Title, p.Description, p.H1, p.Words.ToString(), p.InternalLinks.ToString(), p.Images.ToString(), p.MissingAlt.ToString(), p.Canonical, p.Robots, p.Error }.Select(Csv)));
        // UTF8Encoding(true) writes a byte order mark, so readers can detect UTF-8 for the
        // non-ASCII text.
        File.WriteAllText(d.FileName, b.ToString(), new UTF8Encoding(true)); statusLabel.Text = "Đã xuất " + d.FileName;
    }

    void ExportHtml()
    {
        if (_result == null) return;
        using var d = new SaveFileDialog { Filter = "HTML|*.html", FileName = "mt-seo-site-audit.html" };
        if (d.ShowDialog(this) != DialogResult.OK) return;
        var r = _result;
        var b = new StringBuilder("<!doctype html><meta charset=utf-8><meta name=viewport content='width=device-width'><title>PRIRONOR SEO Site Audit</title><style>body{font:14px Segoe UI;max-width:1400px;margin:25px auto;color:#202124}.cards{display:flex;gap:8px;flex-wrap:wrap}.c{background:#f3f6fa;padding:12px 18px;border-radius:9px}table{border-collapse:collapse;width:100%;margin-top:18px}th,td{border:1px solid #ddd;padding:6px;vertical-align:top}th{background:#eef3f8;position:sticky;top:0}.bad{color:#b3261e}</style>");
        // Text from the URL box and from page data passes through E before insertion; numbers are
        // written directly.
        b.Append($"<h1>PRIRONOR SEO Site Audit Center</h1><p>{E(txtUrl.Text)}</p><div class=cards><div class=c>Pages<br><b>{r.Pages.Count}</b></div><div class=c>HTTP Errors<br><b>{r.Errors}</b></div><div class=c>Redirects<br><b>{r.Redirects}</b></div><div class=c>Missing Title<br><b>{r.MissingTitles}</b></div><div class=c>Thin Content<br><b>{r.ThinContent}</b></div><div class=c>Duplicate Titles<br><b>{r.DuplicateTitles}</b></div></div><table><tr><th>Status</th><th>URL</th><th>Issues</th><th>Title</th><th>Description</th><th>H1</th><th>Words</th><th>ALT thiếu</th><th>Canonical</th></tr>");
        // The table leaves out the grid's links, images, robots and error columns.
        foreach (var p in r.Pages) b.Append($"<tr><td>{p.StatusCode}</td><td>{E(p.Url)}</td><td class=bad>{E(p.IssueSummary)}</td><td>{E(p.Title)}</td><td>{E(p.Description)}</td><td>{E(p.H1)}</td><td>{p.Words}</td><td>{p.MissingAlt}</td><td>{E(p.Canonical)}</td></tr>");
        b.Append("</table><p><small>Audit crawler nội bộ TelteZo. Kết quả cần được đánh giá theo mục tiêu và kiến trúc thực tế của website.</small></p>");
        File.WriteAllText(d.FileName, b.ToString(), Encoding.UTF8); statusLabel.Text = "Đã xuất dashboard HTML.";
    }

    void CopyErrors()
    {
        if (_result == null) return;
        // One tab-separated line per page with a non-empty issue summary.
        var text = string.Join("\r\n", _result.Pages.Where(x => x.IssueSummary != "").Select(x => $"{x.StatusCode}\t{x.Url}\t{x.IssueSummary}"));
        // Clipboard.SetText rejects an empty string, so it is called only when there is text.
        if (text != "") Clipboard.SetText(text);
        statusLabel.Text = text == "" ? "Không có lỗi chính để copy." : "Đã copy danh sách issue.";
    }
    /// <summary>
    /// Wraps the value in quotes and doubles inner quotes, so a"b becomes "a""b". A null value
    /// becomes "".
    /// </summary>
    static string Csv(string? s) => "\"" + (s ?? "").Replace("\"", "\"\"") + "\"";
    static string E(string? s) => System.Net.WebUtility.HtmlEncode(s);
    protected override void Dispose(bool disposing) { if (disposing) components?.Dispose(); base.Dispose(disposing); }

    private System.ComponentModel.IContainer? components;
    /// <summary>
    /// Assigned in InitializeComponent, which the constructor calls first; null! only silences
    /// nullable warnings.
    /// </summary>
    TextBox txtUrl = null!; NumericUpDown numPages = null!, numDepth = null!; Button btnStart = null!, btnStop = null!, btnExport = null!, btnHtml = null!, btnCopy = null!, btnOpen = null!; ComboBox cboFilter = null!;
    Label lblSummary = null!; DataGridView grid = null!; StatusStrip status = null!; ToolStripStatusLabel statusLabel = null!;
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        var top = new Panel { Dock = DockStyle.Top, Height = 126, Padding = new Padding(12) };
        txtUrl = new TextBox { PlaceholderText = "https://example.com/", Left = 12, Top = 12, Width = 390 };
        numPages = new NumericUpDown { Left = 410, Top = 12, Width = 68, Minimum = 1, Maximum = 500, Value = 50 };
        numDepth = new NumericUpDown { Left = 486, Top = 12, Width = 55, Minimum = 0, Maximum = 8, Value = 2 };
        btnStart = B("▶ Crawl", 550, 12, 82); btnStop = B("■ Dừng", 640, 12, 76); btnExport = B("CSV", 724, 12, 60); btnHtml = B("HTML", 792, 12, 64); btnCopy = B("Copy lỗi", 864, 12, 82); btnOpen = B("Mở URL", 954, 12, 82); btnStop.Enabled = false;
        cboFilter = new ComboBox { Left = 12, Top = 52, Width = 220, DropDownStyle = ComboBoxStyle.DropDownList };
        cboFilter.Items.AddRange(new object[] { "Tất cả", "HTTP lỗi (4xx/5xx)", "Redirect (3xx)", "Thiếu Title", "Thiếu Description", "Thin Content <200 từ", "Ảnh thiếu ALT", "Canonical khác URL", "Có lỗi bất kỳ" }); cboFilter.SelectedIndex = 0; cboFilter.SelectedIndexChanged += (_, _) => Render();
        lblSummary = new Label { Text = "Pages 0 • OK 0 • Redirect 0 • Error 0", Left = 250, Top = 57, AutoSize = true, Font = new Font("Segoe UI Semibold", 10F) };
        var hint = new Label { Text = "Double-click một dòng để mở URL trong tab TelteZo mới.", Left = 14, Top = 92, AutoSize = true, ForeColor = Color.DimGray };
        top.Controls.AddRange(new Control[] { txtUrl, numPages, numDepth, btnStart, btnStop, btnExport, btnHtml, btnCopy, btnOpen, cboFilter, lblSummary, hint });
        grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill, SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = false };
        foreach (var c in new[] { "Status", "URL", "Issues", "Title", "Description", "H1", "Words", "Links", "Images", "ALT thiếu", "Canonical", "Robots", "Error" }) grid.Columns.Add(c, c);
        grid.Columns[1].FillWeight = 165; grid.Columns[2].FillWeight = 130; grid.Columns[3].FillWeight = 110; grid.Columns[4].FillWeight = 120;
        status = new StatusStrip(); statusLabel = new ToolStripStatusLabel(); status.Items.Add(statusLabel); status.Dock = DockStyle.Bottom;
        btnStart.Click += (_, _) => _ = StartCrawlAsync(); btnStop.Click += (_, _) => StopCrawl(); btnExport.Click += (_, _) => ExportCsv(); btnHtml.Click += (_, _) => ExportHtml(); btnCopy.Click += (_, _) => CopyErrors(); btnOpen.Click += (_, _) => OpenSelectedUrl(); grid.CellDoubleClick += (_, _) => OpenSelectedUrl();
        Controls.Add(grid); Controls.Add(top); Controls.Add(status);
        Text = "Bật SEO – Site Audit Center"; StartPosition = FormStartPosition.CenterParent; MinimumSize = new Size(940, 580); ClientSize = new Size(1320, 760);
        ResumeLayout(false);
    }
    /// <summary>
    /// Every toolbar button shares the 32-pixel height; InitializeComponent attaches the click
    /// handlers afterwards.
    /// </summary>
    static Button B(string t, int x, int y, int w) => new() { Text = t, Left = x, Top = y, Width = w, Height = 32 };
}
