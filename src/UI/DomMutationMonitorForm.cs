/*
 * Injects a MutationObserver script into the tab's WebView2 page, which records DOM changes into a
 * page-side queue. A 500 ms timer then drains that queue into `_rows`. Start must run before polls
 * return anything, since only that script creates the observer and the queue. `Render` rebuilds
 * the list from `_rows` using the type and text filters. Copy, highlight and CSV export work from
 * either the displayed rows or the stored rows.
 */
using System.Text.Json;
using Microsoft.Web.WebView2.Core;

namespace BrowserPro.UI;

/// <summary>
/// DOM Mutation / Live DOM Monitor.
/// Theo dõi thay đổi DOM thật sau khi JS/React/Vue cập nhật giao diện.
/// </summary>
public partial class DomMutationMonitorForm : Form
{
    private readonly BrowserTab _tab;
    /// <summary>
    /// Master store, oldest first, capped at the newest 10000 by `PollAsync`; `Render` and
    /// `ExportCsv` both read it.
    /// </summary>
    private readonly List<MutationRow> _rows = [];
    /// <summary>
    /// Set during a poll so timer ticks and F5 presses that arrive while a script call is awaited
    /// skip instead of running concurrently.
    /// </summary>
    private bool _polling;

    /// <summary>
    /// Yields null once the WebView is disposed, so every caller returns early instead of touching
    /// a dead core.
    /// </summary>
    private CoreWebView2? Core => _tab.WebView.IsDisposed ? null : _tab.WebView.CoreWebView2;

    public DomMutationMonitorForm(BrowserTab tab)
    {
        _tab = tab;
        InitializeComponent();
        BrowserPro.Core.ThemeManager.ApplyToControl(this);
        Wire();
    }

    private void Wire()
    {
        btnStart.Click += async (_, _) => await StartAsync();
        btnStop.Click += async (_, _) => await StopAsync();
        btnClear.Click += (_, _) =>
        {
            _rows.Clear();
            Render();
        };
        btnCopy.Click += (_, _) => CopySelected();
        btnExport.Click += (_, _) => ExportCsv();
        btnHighlight.Click += async (_, _) => await HighlightSelectedAsync();
        txtFilter.TextChanged += (_, _) => Render();
        cboType.SelectedIndexChanged += (_, _) => Render();
        timer.Tick += async (_, _) => await PollAsync();
        // Disconnects the page observer on close so the page stops queuing mutations nobody will
        // read.
        FormClosed += async (_, _) => await StopAsync();
        KeyDown += (_, e) =>
        {
            if (e.KeyCode == Keys.F5)
            {
                e.SuppressKeyPress = true;
                // F5 triggers an immediate poll without awaiting; the `_polling` guard keeps it
                // from overlapping a timer tick.
                _ = PollAsync();
                return;
            }
            if (e.Control && e.KeyCode == Keys.F)
            {
                e.SuppressKeyPress = true;
                txtFilter.Focus();
            }
        };
    }

    private async Task StartAsync()
    {
        var core = Core;
        if (core is null)
        {
            lblStatus.Text = "WebView2 chưa sẵn sàng";
            return;
        }
        try
        {
            // Disconnects any earlier observer and resets the queue, so a repeated Start does not
            // register twice. `path` labels nodes as `tag#id`, or as the tag plus up to three
            // classes. Each batch handles at most 300 records. The queue keeps its newest 4000
            // entries, so at 4100 entries the oldest 100 are spliced off.
            await core.ExecuteScriptAsync("(()=>{if(window.__bpMutationObserver)window.__bpMutationObserver.disconnect();window.__bpMutationQueue=[];const path=(e)=>{if(!e||!e.tagName)return '';if(e.id)return e.tagName.toLowerCase()+'#'+e.id;let s=e.tagName.toLowerCase();if(typeof e.className==='string'&&e.className.trim())s+='.'+e.className.trim().split(/\\s+/).slice(0,3).join('.');return s};window.__bpMutationObserver=new MutationObserver(ms=>{for(const m of ms.slice(0,300)){let detail='';if(m.type==='attributes')detail=(m.attributeName||'')+' = '+((m.target&&m.target.getAttribute)?(m.target.getAttribute(m.attributeName)||''):'');else if(m.type==='childList')detail='+'+m.addedNodes.length+' / -'+m.removedNodes.length;else detail=(m.target&&m.target.textContent||'').trim().slice(0,300);window.__bpMutationQueue.push({time:new Date().toISOString(),type:m.type,target:path(m.target),detail});}if(window.__bpMutationQueue.length>4000)window.__bpMutationQueue.splice(0,window.__bpMutationQueue.length-4000);});window.__bpMutationObserver.observe(document.documentElement||document,{subtree:true,childList:true,attributes:true,characterData:true});return true})()");
            timer.Start();
            btnStart.Enabled = false;
            btnStop.Enabled = true;
            lblStatus.Text = "Đang theo dõi DOM mutation...";
        }
        catch (Exception ex)
        {
            lblStatus.Text = "Start lỗi: " + ex.Message;
        }
    }

    private async Task StopAsync()
    {
        timer.Stop();
        btnStart.Enabled = true;
        btnStop.Enabled = false;
        var core = Core;
        if (core is not null)
        {
            try
            {
                // Only the observer is disconnected; queued entries stay in the page, and script
                // errors are ignored.
                await core.ExecuteScriptAsync("(()=>{if(window.__bpMutationObserver){window.__bpMutationObserver.disconnect();window.__bpMutationObserver=null;}return true})()");
            }
            catch
            {
            }
        }
        lblStatus.Text = $"Đã dừng • {_rows.Count:N0} mutation";
    }

    private async Task PollAsync()
    {
        if (_polling) return;
        var core = Core;
        if (core is null) return;
        _polling = true;
        try
        {
            // `splice` removes up to 500 entries from the front of the page queue, so each entry
            // is returned once. At the 500 ms interval, that drains at most about 1000 entries per
            // second.
            var json = await core.ExecuteScriptAsync("(()=>{const q=window.__bpMutationQueue||[];const out=q.splice(0,500);return out})()");
            // `ExecuteScriptAsync` returns the script's result as JSON text, here an array of
            // objects.
            using var doc = JsonDocument.Parse(json);
            foreach (var item in doc.RootElement.EnumerateArray())
            {
                _rows.Add(new MutationRow(
                    item.GetProperty("time").GetString() ?? "",
                    item.GetProperty("type").GetString() ?? "",
                    item.GetProperty("target").GetString() ?? "",
                    item.GetProperty("detail").GetString() ?? ""));
            }
            // Drops the oldest rows, so at 10300 rows the first 300 are removed.
            if (_rows.Count > 10000)
                _rows.RemoveRange(0, _rows.Count - 10000);
            Render();
            lblStatus.Text = $"Đang theo dõi • {_rows.Count:N0} mutation";
        }
        catch (Exception ex)
        {
            lblStatus.Text = "Poll lỗi: " + ex.Message;
        }
        finally
        {
            _polling = false;
        }
    }

    private IEnumerable<MutationRow> Filtered()
    {
        var q = txtFilter.Text.Trim();
        // "Tất cả" is the "all types" entry, also assumed when nothing is selected.
        var type = cboType.SelectedItem?.ToString() ?? "Tất cả";
        return _rows.Where(x =>
            (type == "Tất cả" || x.Type == type) &&
            (q.Length == 0 ||
             x.Target.Contains(q, StringComparison.OrdinalIgnoreCase) ||
             x.Detail.Contains(q, StringComparison.OrdinalIgnoreCase)));
    }

    private void Render()
    {
        // Rebuilds the whole list on each call, showing only the newest 3000 matching rows.
        var rows = Filtered().TakeLast(3000).ToList();
        list.BeginUpdate();
        list.Items.Clear();
        foreach (var row in rows)
        {
            // The page records ISO timestamps, shown here as local time; unparsable values are
            // shown raw.
            var item = new ListViewItem(DateTime.TryParse(row.Time, out var time)
                ? time.ToLocalTime().ToString("HH:mm:ss.fff")
                : row.Time);
            item.SubItems.Add(row.Type);
            item.SubItems.Add(row.Target);
            item.SubItems.Add(row.Detail);
            item.Tag = row;
            list.Items.Add(item);
        }
        list.EndUpdate();
        // Scrolls to the newest row.
        if (list.Items.Count > 0)
            list.EnsureVisible(list.Items.Count - 1);
    }

    private void CopySelected()
    {
        // Copies the displayed texts, tab-separated, including the formatted time.
        var lines = list.SelectedItems.Cast<ListViewItem>()
            .Select(i => string.Join("\t", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text)))
            .ToList();
        if (lines.Count > 0)
            Clipboard.SetText(string.Join(Environment.NewLine, lines));
    }

    private async Task HighlightSelectedAsync()
    {
        if (list.SelectedItems.Count == 0) return;
        // Only the first selected row is used, and its target label is treated as a CSS selector.
        if (list.SelectedItems[0].Tag is not MutationRow row || string.IsNullOrWhiteSpace(row.Target)) return;
        var core = Core;
        if (core is null) return;
        // Serializing yields a quoted, escaped JS string literal that can be spliced into the
        // script.
        var selector = JsonSerializer.Serialize(row.Target);
        try
        {
            // An invalid selector is caught in the page and returns false. The outline is restored
            // after 1800 ms.
            await core.ExecuteScriptAsync("(()=>{let e=null;try{e=document.querySelector(" + selector + ")}catch{}if(!e)return false;e.scrollIntoView({block:'center',behavior:'smooth'});const old=e.style.outline;e.style.outline='3px solid #ff3b30';setTimeout(()=>e.style.outline=old,1800);return true})()");
        }
        catch
        {
        }
    }

    private void ExportCsv()
    {
        using var dlg = new SaveFileDialog
        {
            Filter = "CSV|*.csv",
            FileName = "dom-mutations-" + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ".csv"
        };
        if (dlg.ShowDialog(this) != DialogResult.OK) return;
        // Exports every stored row, not just the filtered view.
        File.WriteAllLines(dlg.FileName,
            new[] { "Time,Type,Target,Detail" }
                .Concat(_rows.Select(x => string.Join(",", new[] { sz(x.Time), sz(x.Type), sz(x.Target), sz(x.Detail) }))));
    }

    /// <summary>
    /// Quotes a CSV field and doubles inner quotes: `a"b` becomes `"a""b"`.
    /// </summary>
    internal static string sz(string s) => "\"" + s.Replace("\"", "\"\"") + "\"";

    private sealed record MutationRow(string Time, string Type, string Target, string Detail);
}
