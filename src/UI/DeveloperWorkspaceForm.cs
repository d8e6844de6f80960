/*
 * Lists the page snapshots stored by SourceWorkspaceManager, shows the selected one's DOM, HEAD,
 * inline script and style text and its metadata, and lets the user capture, rename, annotate,
 * delete, export, import and diff snapshots. Reload pulls the stored list into _all, and
 * RenderList rebuilds the ListView from it through the toolbar filter. Each list item's Tag holds
 * its snapshot object, and the other actions read snapshots back from those tags. Rename and note
 * edits change objects inside _all and then save that whole list, while delete works on a freshly
 * loaded list.
 */
using System.Text.Json;
using BrowserPro.Core;
using BrowserPro.Models;

namespace BrowserPro.UI;

public partial class DeveloperWorkspaceForm : Form
{
    private readonly BrowserTab _tab;
    private readonly Action<string>? _openUrl;
    /// <summary>
    /// Yields null once the WebView control is disposed, and CoreWebView2 is itself null until
    /// WebView2 has initialized, so callers check for null before running script.
    /// </summary>
    private Microsoft.Web.WebView2.Core.CoreWebView2? Core => _tab.WebView.IsDisposed ? null : _tab.WebView.CoreWebView2;
    /// <summary>
    /// Unfiltered snapshot list from the last Reload; list item tags point at these same objects,
    /// so editing a selected snapshot edits this list.
    /// </summary>
    private List<SourceWorkspaceSnapshot> _all = new();

    public DeveloperWorkspaceForm(BrowserTab tab, Action<string>? openUrl = null)
    {
        _tab = tab; _openUrl = openUrl; InitializeComponent(); ThemeManager.ApplyToControl(this); Wire();
    }

    private void Wire()
    {
        // The first load waits for Shown so the list fills after the form appears; the await only
        // satisfies the async lambda.
        Shown += async (_, _) => { Reload(); await Task.CompletedTask; };
        btnRefresh.Click += (_, _) => Reload();
        btnCapture.Click += async (_, _) => await CaptureAsync();
        txtFilter.TextChanged += (_, _) => RenderList();
        listSnapshots.SelectedIndexChanged += (_, _) => ShowSelected();
        listSnapshots.DoubleClick += (_, _) => OpenSelectedUrl();
        btnDelete.Click += (_, _) => DeleteSelected();
        btnRename.Click += (_, _) => RenameSelected();
        btnExport.Click += (_, _) => ExportSelected();
        btnImport.Click += (_, _) => ImportSnapshot();
        btnCompareCurrent.Click += async (_, _) => await CompareWithCurrentAsync();
        btnCompareSelected.Click += (_, _) => CompareSelectedPair();
        btnCopyUrl.Click += (_, _) => CopyUrl();
        btnOpenUrl.Click += (_, _) => OpenSelectedUrl();
        btnSaveNotes.Click += (_, _) => SaveNotes();
        KeyDown += (_, e) =>
        {
            // SuppressKeyPress keeps F5 and Ctrl+F from also reaching the focused control; the
            // form sees them first because the designer sets KeyPreview.
            if (e.KeyCode == Keys.F5) { e.SuppressKeyPress = true; Reload(); }
            else if (e.Control && e.KeyCode == Keys.F) { e.SuppressKeyPress = true; txtFilter.Focus(); }
        };
    }

    private void Reload()
    {
        _all = SourceWorkspaceManager.Load();
        RenderList();
        lblStatus.Text = $"{_all.Count} snapshot trong Developer Workspace";
    }

    private void RenderList()
    {
        // An empty filter shows everything; otherwise a snapshot is kept when its name, URL or
        // title contains the trimmed text, ignoring case, so "git" matches a URL on github.com.
        var q = txtFilter.Text.Trim();
        listSnapshots.BeginUpdate(); listSnapshots.Items.Clear();
        foreach (var s in _all.Where(x => q.Length == 0 || x.Name.Contains(q, StringComparison.OrdinalIgnoreCase) || x.Url.Contains(q, StringComparison.OrdinalIgnoreCase) || x.Title.Contains(q, StringComparison.OrdinalIgnoreCase)))
        {
            // The Uri constructor throws on relative or malformed URLs, which leaves the Host
            // column empty instead of stopping the render.
            string host = ""; try { host = new Uri(s.Url).Host; } catch { }
            var it = new ListViewItem(s.Name); it.SubItems.Add(s.CapturedAt.ToString("yyyy-MM-dd HH:mm:ss")); it.SubItems.Add(host); it.SubItems.Add(s.ElementCount.ToString("N0")); it.SubItems.Add(s.ScriptCount.ToString("N0")); it.Tag = s; listSnapshots.Items.Add(it);
        }
        listSnapshots.EndUpdate();
    }

    /// <summary>
    /// With multi-select on, only the first selected item counts here.
    /// </summary>
    private SourceWorkspaceSnapshot? Selected() => listSnapshots.SelectedItems.Count > 0 ? listSnapshots.SelectedItems[0].Tag as SourceWorkspaceSnapshot : null;

    private void ShowSelected()
    {
        // Clearing the selection changes nothing, so the panes keep showing the last snapshot.
        var s = Selected(); if (s == null) return;
        viewDom.SetCode(s.Dom, CodeSyntaxLanguage.Html);
        viewHead.SetCode(s.Head, CodeSyntaxLanguage.Html);
        viewJs.SetCode(s.InlineJavaScript, CodeSyntaxLanguage.JavaScript);
        viewCss.SetCode(s.InlineCss, CodeSyntaxLanguage.Css);
        txtNotes.Text = s.Notes;
        txtInfo.Text = $"Name: {s.Name}\r\nCaptured: {s.CapturedAt:O}\r\nURL: {s.Url}\r\nTitle: {s.Title}\r\nElements: {s.ElementCount:N0}\r\nScripts: {s.ScriptCount:N0}\r\nStyles: {s.StyleCount:N0}\r\nImages: {s.ImageCount:N0}\r\nLinks: {s.LinkCount:N0}\r\n\r\nMeta:\r\n{s.MetaJson}";
        lblStatus.Text = $"{s.Name} • DOM {s.Dom.Length:N0} ký tự";
    }

    private async Task CaptureAsync()
    {
        var core = Core; if (core == null) { lblStatus.Text = "WebView2 chưa sẵn sàng"; return; }
        btnCapture.Enabled = false;
        try
        {
            // ExecuteScriptAsync returns the script result as JSON text, parsed below. Inline
            // scripts are those without src and each gets a numbered comment header. Style blocks
            // are numbered the same way, and meta entries take name, else the property attribute.
            const string script = @"(()=>({url:location.href,title:document.title,dom:document.documentElement?document.documentElement.outerHTML:'',head:document.head?document.head.outerHTML:'',js:Array.from(document.scripts).filter(s=>!s.src).map((s,i)=>'// inline '+(i+1)+'\n'+(s.textContent||'')).join('\n\n'),css:Array.from(document.querySelectorAll('style')).map((s,i)=>'/* inline '+(i+1)+' */\n'+(s.textContent||'')).join('\n\n'),meta:Array.from(document.querySelectorAll('meta')).map(m=>({name:m.name||m.getAttribute('property')||'',content:m.content||''})),elements:document.getElementsByTagName('*').length,scripts:document.scripts.length,styles:document.styleSheets.length,images:document.images.length,links:document.links.length}))()";
            var json = await core.ExecuteScriptAsync(script);
            using var doc = JsonDocument.Parse(json);
            var root = doc.RootElement;
            // GetProperty throws if a key is missing; the catch below reports that in the status
            // bar. Meta is re-serialized indented with relaxed escaping so non-ASCII text stays
            // readable.
            var snap = new SourceWorkspaceSnapshot
            {
                Name = (root.GetProperty("title").GetString() ?? "Snapshot").Trim(), Url = root.GetProperty("url").GetString() ?? "", Title = root.GetProperty("title").GetString() ?? "",
                Dom = root.GetProperty("dom").GetString() ?? "", Head = root.GetProperty("head").GetString() ?? "", InlineJavaScript = root.GetProperty("js").GetString() ?? "", InlineCss = root.GetProperty("css").GetString() ?? "",
                MetaJson = JsonSerializer.Serialize(root.GetProperty("meta"), new JsonSerializerOptions { WriteIndented = true, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }),
                ElementCount = root.GetProperty("elements").GetInt32(), ScriptCount = root.GetProperty("scripts").GetInt32(), StyleCount = root.GetProperty("styles").GetInt32(), ImageCount = root.GetProperty("images").GetInt32(), LinkCount = root.GetProperty("links").GetInt32()
            };
            // A blank or whitespace title falls back to a clock-based name such as "Snapshot
            // 14:05:09".
            if (string.IsNullOrWhiteSpace(snap.Name)) snap.Name = "Snapshot " + DateTime.Now.ToString("HH:mm:ss");
            SourceWorkspaceManager.Add(snap); Reload();
            // The rebuilt list is searched by Id to select and scroll to the new snapshot; if the
            // current filter hides it, nothing is selected.
            foreach (ListViewItem it in listSnapshots.Items) if ((it.Tag as SourceWorkspaceSnapshot)?.Id == snap.Id) { it.Selected = true; it.EnsureVisible(); break; }
            lblStatus.Text = "Đã chụp snapshot hiện tại.";
        }
        catch (Exception ex) { lblStatus.Text = "Capture lỗi: " + ex.Message; }
        finally { btnCapture.Enabled = true; }
    }

    private async Task<string> CurrentDomAsync()
    {
        var core = Core; if (core == null) return "";
        // The result arrives JSON-encoded, so it is deserialized to a plain string; if that fails,
        // the raw text is returned as is.
        var js = await core.ExecuteScriptAsync("document.documentElement?document.documentElement.outerHTML:''"); try { return JsonSerializer.Deserialize<string>(js) ?? ""; } catch { return js; }
    }

    private async Task CompareWithCurrentAsync()
    {
        // The stored DOM is the left side of the diff and the live page the right; the live side
        // is empty when the WebView is gone.
        var s = Selected(); if (s == null) return; new SourceDiffForm(s.Dom, await CurrentDomAsync()).Show(this);
    }

    private void CompareSelectedPair()
    {
        // The two sides follow the order of SelectedItems, which is list order, not click order.
        if (listSnapshots.SelectedItems.Count != 2) { MessageBox.Show(this, "Hãy chọn đúng 2 snapshot.", "Compare", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }
        var a = (SourceWorkspaceSnapshot)listSnapshots.SelectedItems[0].Tag; var b = (SourceWorkspaceSnapshot)listSnapshots.SelectedItems[1].Tag;
        new SourceDiffForm(a.Dom, b.Dom).Show(this);
    }

    private void DeleteSelected()
    {
        var selected = listSnapshots.SelectedItems.Cast<ListViewItem>().Select(i => (SourceWorkspaceSnapshot)i.Tag).ToList(); if (selected.Count == 0) return;
        if (MessageBox.Show(this, $"Xóa {selected.Count} snapshot?", "Developer Workspace", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
        // Removal matches by Id in a freshly loaded list, so every selected snapshot is dropped
        // from what gets saved.
        var list = SourceWorkspaceManager.Load(); foreach (var s in selected) list.RemoveAll(x => x.Id == s.Id); SourceWorkspaceManager.Save(list); Reload();
    }

    private void RenameSelected()
    {
        // The whole unfiltered _all list is saved, so snapshots hidden by the filter are kept.
        var s = Selected(); if (s == null) return; using var dlg = new SnapshotRenameForm(s.Name); if (dlg.ShowDialog(this) != DialogResult.OK || string.IsNullOrWhiteSpace(dlg.SnapshotName)) return; s.Name = dlg.SnapshotName.Trim(); SourceWorkspaceManager.Save(_all); Reload();
    }

    private void ExportSelected()
    {
        // The suggested file name passes through Sanitize so a title with characters such as ':'
        // or '/' still gives a valid name.
        var s = Selected(); if (s == null) return; using var dlg = new SaveFileDialog { Filter = "BrowserPro Snapshot|*.bpsnapshot.json|JSON|*.json", FileName = Sanitize(s.Name) + ".bpsnapshot.json" }; if (dlg.ShowDialog(this) == DialogResult.OK) SourceWorkspaceManager.ExportSnapshot(s, dlg.FileName);
    }

    private void ImportSnapshot()
    {
        using var dlg = new OpenFileDialog { Filter = "BrowserPro Snapshot|*.bpsnapshot.json;*.json|JSON|*.json" };
        if (dlg.ShowDialog(this) != DialogResult.OK) return;
        // The list reloads whether or not the import worked; a null result is reported as failure.
        var s = SourceWorkspaceManager.ImportSnapshot(dlg.FileName); Reload(); lblStatus.Text = s == null ? "Import thất bại" : "Đã import snapshot.";
    }

    /// <summary>
    /// Each character the OS forbids in file names becomes '_', so on Windows "a/b:c" gives
    /// "a_b_c"; an empty or whitespace name becomes "snapshot".
    /// </summary>
    private static string Sanitize(string s) { foreach (var c in Path.GetInvalidFileNameChars()) s = s.Replace(c, '_'); return string.IsNullOrWhiteSpace(s) ? "snapshot" : s; }
    private void CopyUrl() { var s = Selected(); if (s != null && !string.IsNullOrEmpty(s.Url)) Clipboard.SetText(s.Url); }
    /// <summary>
    /// Only absolute URLs are passed on, and nothing happens if the form was built without an
    /// openUrl callback.
    /// </summary>
    private void OpenSelectedUrl() { var s = Selected(); if (s != null && Uri.TryCreate(s.Url, UriKind.Absolute, out _ )) _openUrl?.Invoke(s.Url); }
    /// <summary>
    /// The note is written into the selected object, and the whole _all list is then saved.
    /// </summary>
    private void SaveNotes() { var s = Selected(); if (s == null) return; s.Notes = txtNotes.Text; SourceWorkspaceManager.Save(_all); lblStatus.Text = "Đã lưu ghi chú snapshot."; }
}
