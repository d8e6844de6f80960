/*
 * Reads the live page in a WebView2 tab through script calls and shows the result across fifteen
 * tabbed code viewers: the full DOM, the head, and JSON reports on scripts, links, meta tags,
 * storage, stylesheets, images, forms, frames, JSON-LD, headings and ARIA attributes.
 * RefreshSourceAsync fills every viewer in one pass; the toolbar then acts on the selected viewer
 * (find, go to line, bookmarks, zoom, copy, save) or on all of them (export bundle, search all).
 * Display toggles are written to SettingsManager and pushed back into the viewers. A DOM snapshot
 * kept in form state is the baseline for the compare window.
 */
using System.Text.RegularExpressions;
using BrowserPro.Core;
using BrowserPro.Models;
using BrowserPro.Utils;
using Microsoft.Web.WebView2.Core;

namespace BrowserPro.UI;

public partial class ViewSourceProForm : Form
{
    private readonly BrowserTab _tab;
    private readonly Action<string>? _openUrl;
    private bool _loading;
    /// <summary>
    /// Null until the first snapshot; an unset value formats as empty text in the export README.
    /// </summary>
    private DateTime? _baselineAt;
    /// <summary>
    /// Snapshot of viewDom's text; an empty string means no baseline, which keeps Compare disabled.
    /// </summary>
    private string _baselineDom = "";

    public ViewSourceProForm(BrowserTab tab, Action<string>? openNativeSource = null)
    {
        _tab = tab;
        _openUrl = openNativeSource;
        // The toolbar is loaded before the handlers are attached, so setting Checked here does not
        // fire CheckedChanged, which would save settings and re-read the page.
        InitializeComponent();
        LoadSettingsIntoToolbar();
        WireEvents();
        ThemeManager.ApplyToControl(this);
        ApplyCodeViewerPreferences();
    }

    /// <summary>
    /// Null once the WebView control is disposed; callers must check, because the form can outlive
    /// its tab.
    /// </summary>
    private CoreWebView2? Core => _tab.WebView.IsDisposed ? null : _tab.WebView.CoreWebView2;
    /// <summary>
    /// Maps the selected tab page to its viewer by reference; the DOM tab and the no-selection case
    /// both fall through to viewDom.
    /// </summary>
    private CodeViewerControl CurrentViewer =>
        ReferenceEquals(sourceTabs.SelectedTab, tabHead) ? viewHead :
        ReferenceEquals(sourceTabs.SelectedTab, tabScripts) ? viewScripts :
        ReferenceEquals(sourceTabs.SelectedTab, tabInlineJs) ? viewInlineJs :
        ReferenceEquals(sourceTabs.SelectedTab, tabInlineCss) ? viewInlineCss :
        ReferenceEquals(sourceTabs.SelectedTab, tabLinks) ? viewLinks :
        ReferenceEquals(sourceTabs.SelectedTab, tabMeta) ? viewMeta :
        ReferenceEquals(sourceTabs.SelectedTab, tabStorage) ? viewStorage :
        ReferenceEquals(sourceTabs.SelectedTab, tabStyles) ? viewStyles :
        ReferenceEquals(sourceTabs.SelectedTab, tabImages) ? viewImages :
        ReferenceEquals(sourceTabs.SelectedTab, tabForms) ? viewForms :
        ReferenceEquals(sourceTabs.SelectedTab, tabFrames) ? viewFrames :
        ReferenceEquals(sourceTabs.SelectedTab, tabJsonLd) ? viewJsonLd :
        ReferenceEquals(sourceTabs.SelectedTab, tabHeadings) ? viewHeadings :
        ReferenceEquals(sourceTabs.SelectedTab, tabAria) ? viewAria : viewDom;

    /// <summary>
    /// Yields the viewers in tab order; used wherever a change must reach every viewer at once.
    /// </summary>
    private IEnumerable<CodeViewerControl> Viewers()
    {
        yield return viewDom; yield return viewHead; yield return viewScripts; yield return viewInlineJs;
        yield return viewInlineCss; yield return viewLinks; yield return viewMeta; yield return viewStorage;
        yield return viewStyles; yield return viewImages; yield return viewForms; yield return viewFrames;
        yield return viewJsonLd; yield return viewHeadings; yield return viewAria;
    }

    private void WireEvents()
    {
        btnRefresh.Click += async (_, _) => await RefreshSourceAsync();
        btnNativeSource.Click += (_, _) => OpenNativeSource();
        btnCopy.Click += (_, _) => CurrentViewer.CopySelectionOrAll();
        btnSave.Click += (_, _) => SaveCurrent();
        btnExportBundle.Click += (_, _) => ExportBundle();
        // Pretty-printing is applied while the page is read, so toggling it re-reads the page
        // instead of just re-rendering.
        btnPretty.CheckedChanged += async (_, _) =>
        {
            SettingsManager.Current.ViewSourcePrettyPrint = btnPretty.Checked;
            SettingsManager.Save();
            await RefreshSourceAsync();
        };
        btnWrap.CheckedChanged += (_, _) =>
        {
            SettingsManager.Current.ViewSourceWordWrap = btnWrap.Checked;
            SettingsManager.Save();
            ApplyCodeViewerPreferences();
        };
        btnLineNumbers.CheckedChanged += (_, _) =>
        {
            SettingsManager.Current.ViewSourceShowLineNumbers = btnLineNumbers.Checked;
            SettingsManager.Save();
            ApplyCodeViewerPreferences();
        };
        btnSyntax.CheckedChanged += (_, _) =>
        {
            SettingsManager.Current.ViewSourceSyntaxHighlight = btnSyntax.Checked;
            SettingsManager.Save();
            RefreshAllHighlighting();
        };
        btnSettings.Click += (_, _) => OpenSettings();
        btnSnapshot.Click += (_, _) => CaptureSnapshot();
        btnCompare.Click += (_, _) => CompareSnapshot();
        btnDebugLab.Click += (_, _) => new DebugLabForm(_tab).Show(this);
        btnInspector.Click += (_, _) => new SourceInspectorForm(_tab, _openUrl).Show(this);
        btnSearchAll.Click += (_, _) => OpenSearchAll();
        btnWorkspace.Click += (_, _) => new DeveloperWorkspaceForm(_tab, _openUrl).Show(this);
        btnMutation.Click += (_, _) => new DomMutationMonitorForm(_tab).Show(this);
        btnBookmark.Click += (_, _) => CurrentViewer.ToggleBookmarkAtCaret();
        btnNextBookmark.Click += (_, _) => CurrentViewer.GoToNextBookmark();
        btnPrevBookmark.Click += (_, _) => CurrentViewer.GoToPreviousBookmark();
        btnClearBookmarks.Click += (_, _) => CurrentViewer.ClearBookmarks();
        btnFindNext.Click += (_, _) => FindNext();
        btnFindPrev.Click += (_, _) => FindPrevious();
        btnGoLine.Click += (_, _) => GoToLine();
        btnZoomIn.Click += (_, _) => CurrentViewer.ZoomBy(1);
        btnZoomOut.Click += (_, _) => CurrentViewer.ZoomBy(-1);
        sourceTabs.SelectedIndexChanged += (_, _) => UpdateTabStatus();
        txtFind.KeyDown += (_, e) =>
        {
            if (e.KeyCode == Keys.Enter)
            {
                e.SuppressKeyPress = true;
                if (e.Shift) FindPrevious(); else FindNext();
            }
        };
        txtGoLine.KeyDown += (_, e) =>
        {
            if (e.KeyCode == Keys.Enter)
            {
                e.SuppressKeyPress = true;
                GoToLine();
            }
        };
        KeyDown += ViewSourceProForm_KeyDown;
        // Link clicks are forwarded only when the text parses as an absolute URI, so relative
        // paths or fragments in the code do nothing.
        foreach (var viewer in Viewers())
            viewer.UrlClicked += (_, e) =>
            {
                if (Uri.TryCreate(e.LinkText, UriKind.Absolute, out Uri? _))
                    _openUrl?.Invoke(e.LinkText);
            };
        // The snapshot is taken after the first refresh so the automatic baseline holds the loaded
        // DOM rather than an empty viewer.
        Shown += async (_, _) =>
        {
            await RefreshSourceAsync();
            if (SettingsManager.Current.ViewSourceAutoSnapshot)
                CaptureSnapshot();
        };
    }

    /// <summary>
    /// KeyPreview is on, so these shortcuts reach the form before the focused viewer or text box.
    /// Branch order matters: plain Ctrl+F is tested with !Shift so Ctrl+Shift+F reaches the
    /// search-all branch, and F2 with both Shift and Control takes the Shift branch.
    /// </summary>
    private void ViewSourceProForm_KeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Control && !e.Shift && e.KeyCode == Keys.F)
        {
            e.SuppressKeyPress = true;
            txtFind.Focus();
            txtFind.SelectAll();
        }
        else if (e.Control && e.KeyCode == Keys.G)
        {
            e.SuppressKeyPress = true;
            txtGoLine.Focus();
            txtGoLine.SelectAll();
        }
        else if (e.KeyCode == Keys.F3)
        {
            e.SuppressKeyPress = true;
            if (e.Shift) FindPrevious(); else FindNext();
        }
        else if (e.Control && e.Shift && e.KeyCode == Keys.F)
        {
            e.SuppressKeyPress = true;
            OpenSearchAll();
        }
        else if (e.Control && e.Alt && e.KeyCode == Keys.W)
        {
            e.SuppressKeyPress = true;
            new DeveloperWorkspaceForm(_tab, _openUrl).Show(this);
        }
        else if (e.KeyCode == Keys.F2 && !e.Shift && !e.Control)
        {
            e.SuppressKeyPress = true;
            CurrentViewer.ToggleBookmarkAtCaret();
        }
        else if (e.KeyCode == Keys.F2 && e.Shift)
        {
            e.SuppressKeyPress = true;
            CurrentViewer.GoToPreviousBookmark();
        }
        else if (e.KeyCode == Keys.F2 && e.Control)
        {
            e.SuppressKeyPress = true;
            CurrentViewer.ClearBookmarks();
        }
        else if (e.Control && e.KeyCode == Keys.S)
        {
            e.SuppressKeyPress = true;
            SaveCurrent();
        }
        else if (e.Control && e.KeyCode == Keys.C && CurrentViewer.SelectionLength == 0)
        {
            e.SuppressKeyPress = true;
            CurrentViewer.CopySelectionOrAll();
        }
    }

    private void LoadSettingsIntoToolbar()
    {
        var settings = SettingsManager.Current;
        btnWrap.Checked = settings.ViewSourceWordWrap;
        btnPretty.Checked = settings.ViewSourcePrettyPrint;
        btnLineNumbers.Checked = settings.ViewSourceShowLineNumbers;
        btnSyntax.Checked = settings.ViewSourceSyntaxHighlight;
    }

    /// <summary>
    /// The _loading flag drops any refresh requested while one is running, such as a second click
    /// or a Pretty toggle mid-read.
    /// </summary>
    private async Task RefreshSourceAsync()
    {
        if (_loading || IsDisposed) return;
        var core = Core;
        if (core == null) { statusLabel.Text = "WebView2 chưa sẵn sàng."; return; }
        _loading = true;
        btnRefresh.Enabled = false;
        statusLabel.Text = "Đang đọc DOM/source...";
        // Each query awaits in turn, so viewers update one by one; if a call throws, the viewers
        // already filled keep their new content and the rest keep their old.
        try
        {
            var dom = await EvalString(core, "document.documentElement ? document.documentElement.outerHTML : ''");
            var head = await EvalString(core, "document.head ? document.head.outerHTML : ''");
            // Both strings are indented separately, since the head text is read on its own and not
            // cut from the DOM text.
            if (btnPretty.Checked) { dom = PrettyHtml(dom); head = PrettyHtml(head); }
            viewDom.SetCode(dom, CodeSyntaxLanguage.Html);
            viewHead.SetCode(head, CodeSyntaxLanguage.Html);
            // Inline script bodies are cut to 1400 characters in this summary; the full text is in
            // the inline JavaScript tab.
            viewScripts.SetCode(await EvalJson(core, "Array.from(document.scripts).map((s,i)=>({index:i,src:s.src||'',type:s.type||'',async:!!s.async,defer:!!s.defer,module:(s.type||'').toLowerCase()==='module',chars:(s.textContent||'').length,inline:s.src?'':(s.textContent||'').slice(0,1400)}))"), CodeSyntaxLanguage.Json);
            viewInlineJs.SetCode(await EvalString(core, "Array.from(document.scripts).filter(s=>!s.src && (s.textContent||'').trim()).map((s,i)=>'// ===== Inline script '+(i+1)+' =====\\n'+(s.textContent||'')).join('\\n\\n')"), CodeSyntaxLanguage.JavaScript);
            viewInlineCss.SetCode(await EvalString(core, "Array.from(document.querySelectorAll('style')).map((s,i)=>'/* ===== Inline style '+(i+1)+' ===== */\\n'+(s.textContent||'')).join('\\n\\n')"), CodeSyntaxLanguage.Css);
            viewLinks.SetCode(await EvalJson(core, "Array.from(document.querySelectorAll('a[href]')).slice(0,3000).map((a,i)=>({index:i,text:(a.innerText||a.textContent||'').trim().slice(0,180),href:a.href,target:a.target||'',rel:a.rel||''}))"), CodeSyntaxLanguage.Json);
            viewMeta.SetCode(await EvalJson(core, "Array.from(document.querySelectorAll('meta')).map((m,i)=>({index:i,name:m.name||'',property:m.getAttribute('property')||'',httpEquiv:m.httpEquiv||'',content:m.content||''}))"), CodeSyntaxLanguage.Json);
            // Each storage area is read in its own try block, so a blocked localStorage becomes an
            // error object without losing sessionStorage, the URL or the cookie string.
            viewStorage.SetCode(await EvalJson(core, "(()=>{let ls={},ss={};try{for(let i=0;i<localStorage.length;i++){let k=localStorage.key(i);ls[k]=localStorage.getItem(k)}}catch(e){ls={error:String(e)}}try{for(let i=0;i<sessionStorage.length;i++){let k=sessionStorage.key(i);ss[k]=sessionStorage.getItem(k)}}catch(e){ss={error:String(e)}}return {url:location.href,cookie:document.cookie,localStorage:ls,sessionStorage:ss}})()"), CodeSyntaxLanguage.Json);
            // Reading cssRules throws for stylesheets the page cannot access; that sheet then
            // reports its error text with null rules and ruleCount, while other sheets still list
            // up to 500 rules each.
            viewStyles.SetCode(await EvalJson(core, "Array.from(document.styleSheets).map((s,i)=>{let rules=null,error='';try{rules=s.cssRules?Array.from(s.cssRules).slice(0,500).map(r=>r.cssText):[]}catch(e){error=String(e)}return {index:i,href:s.href||'',disabled:!!s.disabled,media:s.media?String(s.media.mediaText||''):'',ruleCount:rules?rules.length:null,error,rules}})"), CodeSyntaxLanguage.Json);
            viewImages.SetCode(await EvalJson(core, "Array.from(document.images).slice(0,2000).map((img,i)=>({index:i,src:img.currentSrc||img.src||'',alt:img.alt||'',width:img.naturalWidth||img.width||0,height:img.naturalHeight||img.height||0,loading:img.loading||''}))"), CodeSyntaxLanguage.Json);
            // Password field values are replaced by a marker; other values are cut to 160
            // characters and fields to 300 per form.
            viewForms.SetCode(await EvalJson(core, "Array.from(document.forms).map((f,i)=>({index:i,id:f.id||'',name:f.name||'',method:(f.method||'get').toUpperCase(),action:f.action||'',fields:Array.from(f.elements).slice(0,300).map((e,j)=>({index:j,tag:e.tagName||'',type:e.type||'',name:e.name||'',id:e.id||'',value:(e.type==='password'?'[password]':String(e.value||'').slice(0,160))}))}))"), CodeSyntaxLanguage.Json);
            viewFrames.SetCode(await EvalJson(core, "Array.from(document.querySelectorAll('iframe,frame')).map((f,i)=>({index:i,tag:f.tagName||'',src:f.src||'',name:f.name||'',title:f.title||'',sandbox:f.getAttribute('sandbox')||'',allow:f.getAttribute('allow')||''}))"), CodeSyntaxLanguage.Json);
            viewJsonLd.SetCode(await EvalJson(core, "Array.from(document.querySelectorAll('script[type=\"application/ld+json\"]')).map((s,i)=>({index:i,text:(s.textContent||'').trim()}))"), CodeSyntaxLanguage.Json);
            viewHeadings.SetCode(await EvalJson(core, "Array.from(document.querySelectorAll('h1,h2,h3,h4,h5,h6')).map((e,i)=>({index:i,level:Number(e.tagName.substring(1)),tag:e.tagName.toLowerCase(),id:e.id||'',text:(e.textContent||'').trim().replace(/\\s+/g,' ').slice(0,500)}))"), CodeSyntaxLanguage.Json);
            viewAria.SetCode(await EvalJson(core, "Array.from(document.querySelectorAll('[role],[aria-label],[aria-labelledby],[aria-describedby],[tabindex]')).slice(0,3000).map((e,i)=>({index:i,tag:e.tagName.toLowerCase(),id:e.id||'',role:e.getAttribute('role')||'',ariaLabel:e.getAttribute('aria-label')||'',ariaLabelledby:e.getAttribute('aria-labelledby')||'',ariaDescribedby:e.getAttribute('aria-describedby')||'',tabindex:e.getAttribute('tabindex')||'',text:(e.textContent||'').trim().replace(/\\s+/g,' ').slice(0,180)}))"), CodeSyntaxLanguage.Json);
            statusLabel.Text = $"DOM: {viewDom.CodeLength:N0} ký tự • {viewDom.LineCount:N0} dòng • {core.DocumentTitle}";
            UpdateTabStatus();
        }
        catch (Exception ex) { statusLabel.Text = "Không đọc được source: " + ex.Message; }
        finally { _loading = false; if (!IsDisposed) btnRefresh.Enabled = true; }
    }

    /// <summary>
    /// ExecuteScriptAsync returns the result JSON-encoded, so a string comes back quoted and
    /// escaped; deserializing unwraps it, a JSON null gives "", and a result that is not a string
    /// falls back to the raw JSON text.
    /// </summary>
    private static async Task<string> EvalString(CoreWebView2 core, string expression)
    {
        var raw = await core.ExecuteScriptAsync(expression);
        try { return System.Text.Json.JsonSerializer.Deserialize<string>(raw) ?? ""; }
        catch { return raw; }
    }

    private static async Task<string> EvalJson(CoreWebView2 core, string expression)
    {
        var raw = await core.ExecuteScriptAsync(expression);
        try
        {
            using var doc = System.Text.Json.JsonDocument.Parse(raw);
            return System.Text.Json.JsonSerializer.Serialize(
                doc.RootElement,
                new System.Text.Json.JsonSerializerOptions { WriteIndented = true, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
        }
        catch { return raw; }
    }

    /// <summary>
    /// Splits only where one tag directly follows another and indents two spaces per open element.
    /// Example: "&lt;div&gt;&lt;p&gt;a&lt;/p&gt;&lt;/div&gt;" splits into "&lt;div&gt;",
    /// "&lt;p&gt;a&lt;/p&gt;", "&lt;/div&gt;"; the div raises depth to 1, the p line contains a
    /// closing tag so depth stays, and "&lt;/div&gt;" drops it back, giving the p line two spaces.
    /// </summary>
    private static string PrettyHtml(string html)
    {
        if (string.IsNullOrWhiteSpace(html)) return html;
        var tokens = html.Replace("><", ">\n<").Split('\n');
        var sb = new System.Text.StringBuilder(html.Length + html.Length / 8);
        var depth = 0;
        foreach (var raw in tokens)
        {
            var line = raw.Trim();
            // Depth is lowered before the closing tag is written so it lines up with its opening
            // tag, and it is clamped at zero for unbalanced input.
            if (line.StartsWith("</", StringComparison.Ordinal)) depth = Math.Max(0, depth - 1);
            sb.Append(' ', depth * 2).AppendLine(line);
            // Depth grows only for opening tags that are not comments or doctypes, not
            // self-closed, not void elements and not closed on the same line.
            if (line.StartsWith("<", StringComparison.Ordinal) && !line.StartsWith("</", StringComparison.Ordinal) &&
                !line.StartsWith("<!", StringComparison.Ordinal) && !line.EndsWith("/>", StringComparison.Ordinal) &&
                !RegexVoidTag().IsMatch(line) && !line.Contains("</", StringComparison.Ordinal)) depth++;
        }
        return sb.ToString().TrimEnd();
    }

    /// <summary>
    /// Anchored at the start with a word boundary, so "&lt;br&gt;" and "&lt;img src=...&gt;" match
    /// but "&lt;brx&gt;" does not.
    /// </summary>
    private static Regex RegexVoidTag() => new("^<(?:area|base|br|col|embed|hr|img|input|link|meta|param|source|track|wbr)\\b", RegexOptions.IgnoreCase);

    private void ApplyCodeViewerPreferences() { foreach (var viewer in Viewers()) viewer.ApplyPreferences(); }
    private void RefreshAllHighlighting() { foreach (var viewer in Viewers()) viewer.RefreshHighlighting(); UpdateTabStatus(); }

    private void OpenSettings()
    {
        // After OK, setting Checked on a toggle whose stored value changed fires its handler,
        // which saves again and, for Pretty, re-reads the page.
        using var dlg = new ViewSourceSettingsForm();
        if (dlg.ShowDialog(this) == DialogResult.OK)
        {
            LoadSettingsIntoToolbar();
            ApplyCodeViewerPreferences();
            RefreshAllHighlighting();
        }
    }

    /// <summary>
    /// Hands a view-source: URL to the callback; nothing happens without a URL or a callback.
    /// </summary>
    private void OpenNativeSource()
    {
        var url = _tab.WebView.Source?.ToString() ?? "";
        if (!string.IsNullOrWhiteSpace(url)) _openUrl?.Invoke("view-source:" + url);
    }

    private void SaveCurrent()
    {
        // The extension follows the viewer's language, with XML saved as .html and anything else
        // as .txt.
        var ext = CurrentViewer.Language switch
        {
            CodeSyntaxLanguage.Html or CodeSyntaxLanguage.Xml => "html",
            CodeSyntaxLanguage.JavaScript => "js",
            CodeSyntaxLanguage.Css => "css",
            CodeSyntaxLanguage.Json => "json",
            _ => "txt"
        };
        // The default file name is the tab caption cleaned by SafeName, so the ARIA tab becomes
        // "ARIA-A11y.json".
        using var dlg = new SaveFileDialog { Filter = "Code/Text|*.html;*.js;*.css;*.json;*.xml;*.txt|All files (*.*)|*.*", FileName = SafeName(sourceTabs.SelectedTab?.Text ?? "view-source") + "." + ext };
        if (dlg.ShowDialog(this) == DialogResult.OK) File.WriteAllText(dlg.FileName, CurrentViewer.CodeText);
    }

    private void CaptureSnapshot()
    {
        // Takes the DOM as last read into the viewer, not the live page, so a refresh is needed
        // first to capture later changes.
        _baselineDom = viewDom.CodeText;
        _baselineAt = DateTime.Now;
        btnCompare.Enabled = _baselineDom.Length > 0;
        statusLabel.Text = $"Đã snapshot DOM lúc {_baselineAt:HH:mm:ss} • {_baselineDom.Length:N0} ký tự";
    }

    private void CompareSnapshot()
    {
        // Compares the baseline with viewDom's current text, which likewise only changes after a
        // refresh.
        if (_baselineDom.Length > 0)
            new SourceDiffForm(_baselineDom, viewDom.CodeText).Show(this);
    }

    private void ExportBundle()
    {
        using var dlg = new FolderBrowserDialog { Description = "Chọn thư mục xuất View Source bundle" };
        if (dlg.ShowDialog(this) != DialogResult.OK) return;
        // A timestamped subfolder keeps repeated exports from overwriting each other.
        var root = Path.Combine(dlg.SelectedPath, "BrowserPro-Source-" + DateTime.Now.ToString("yyyyMMdd-HHmmss"));
        Directory.CreateDirectory(root);
        var files = new (string name, string text)[]
        {
            ("dom.html", viewDom.CodeText), ("head.html", viewHead.CodeText), ("scripts.json", viewScripts.CodeText),
            ("inline.js", viewInlineJs.CodeText), ("inline.css", viewInlineCss.CodeText), ("links.json", viewLinks.CodeText),
            ("meta.json", viewMeta.CodeText), ("storage.json", viewStorage.CodeText), ("styles.json", viewStyles.CodeText),
            ("images.json", viewImages.CodeText), ("forms.json", viewForms.CodeText), ("frames.json", viewFrames.CodeText),
            ("jsonld.json", viewJsonLd.CodeText), ("headings.json", viewHeadings.CodeText), ("aria.json", viewAria.CodeText)
        };
        // Writes the fifteen viewer texts as they stand, including tabs that are empty because the
        // page had no matching content.
        foreach (var file in files)
            File.WriteAllText(Path.Combine(root, file.name), file.text);
        var readme = Path.Combine(root, "README.txt");
        File.WriteAllText(readme, $"BrowserPro View Source Code Pro bundle\r\nGenerated: {DateTime.Now:O}\r\nURL: {_tab.WebView.Source}\r\nTitle: {Core?.DocumentTitle}\r\nBaseline: {_baselineAt:O}\r\nTheme: {SettingsManager.Current.ViewSourceCodeTheme}\r\n");
        statusLabel.Text = "Đã export bundle: " + root;
    }

    /// <summary>
    /// Keys must equal the tab page captions, since OpenSearchAll matches a search result back to a
    /// tab by this text.
    /// </summary>
    private IReadOnlyDictionary<string, string> BuildSourceMap()
    {
        return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["DOM HTML"] = viewDom.CodeText,
            ["HEAD"] = viewHead.CodeText,
            ["Scripts JSON"] = viewScripts.CodeText,
            ["JavaScript nội tuyến"] = viewInlineJs.CodeText,
            ["CSS nội tuyến"] = viewInlineCss.CodeText,
            ["Links"] = viewLinks.CodeText,
            ["Meta"] = viewMeta.CodeText,
            ["Storage"] = viewStorage.CodeText,
            ["Styles JSON"] = viewStyles.CodeText,
            ["Images"] = viewImages.CodeText,
            ["Forms"] = viewForms.CodeText,
            ["Frames"] = viewFrames.CodeText,
            ["JSON-LD"] = viewJsonLd.CodeText,
            ["Headings"] = viewHeadings.CodeText,
            ["ARIA/A11y"] = viewAria.CodeText
        };
    }

    private void OpenSearchAll()
    {
        var form = new SourceSearchForm(BuildSourceMap(), txtFind.Text);
        // If no caption matches the result's source name, the selected tab is left as is and the
        // line jump applies to whichever viewer is current.
        form.ResultActivated += (source, line) =>
        {
            for (var i = 0; i < sourceTabs.TabPages.Count; i++)
            {
                if (string.Equals(sourceTabs.TabPages[i].Text, source, StringComparison.OrdinalIgnoreCase))
                {
                    sourceTabs.SelectedIndex = i;
                    break;
                }
            }
            CurrentViewer.GoToLine(line);
        };
        form.Show(this);
    }

    /// <summary>
    /// Every invalid file-name character becomes a hyphen; a name that is empty or only whitespace
    /// becomes "source".
    /// </summary>
    private static string SafeName(string value)
    {
        foreach (var c in Path.GetInvalidFileNameChars()) value = value.Replace(c, '-');
        return string.IsNullOrWhiteSpace(value) ? "source" : value;
    }

    private void FindNext()
    {
        var q = txtFind.Text;
        // An empty query is ignored and leaves the status text as it was.
        if (string.IsNullOrEmpty(q)) return;
        statusLabel.Text = CurrentViewer.FindNext(q, btnMatchCase.Checked) ? "Tìm thấy: " + q : "Không tìm thấy.";
    }

    private void FindPrevious()
    {
        var q = txtFind.Text;
        if (string.IsNullOrEmpty(q)) return;
        statusLabel.Text = CurrentViewer.FindPrevious(q, btnMatchCase.Checked) ? "Tìm thấy: " + q : "Không tìm thấy.";
    }

    private void GoToLine()
    {
        // Input that is not an integer is ignored; a parsed number is passed straight to the
        // viewer.
        if (int.TryParse(txtGoLine.Text, out var line))
        {
            CurrentViewer.GoToLine(line);
            statusLabel.Text = $"Đi tới dòng {line:N0}";
        }
    }

    /// <summary>
    /// Shows the current viewer's language, line and character counts, and the code theme from
    /// settings.
    /// </summary>
    private void UpdateTabStatus()
    {
        var viewer = CurrentViewer;
        statusRight.Text = $"{viewer.Language} • {viewer.LineCount:N0} dòng • {viewer.CodeLength:N0} ký tự • {SettingsManager.Current.ViewSourceCodeTheme}";
    }
}
