/*
 * Opens an expert window that runs typed JavaScript, or a CSS or XPath query, in the page of the
 * given BrowserTab through its CoreWebView2. Both run paths share the _running flag and disable
 * their button while ExecuteScriptAsync is awaited. They pass the raw reply through FormatJson and
 * then LimitResult, and log each successful run to DebugCaptureManager. A failure puts the full
 * exception text in the result box and a short message in the status bar.
 */
using System.Text.Encodings.Web;
using System.Text.Json;
using BrowserPro.Core;
using BrowserPro.Models;
using Microsoft.Web.WebView2.Core;

namespace BrowserPro.UI;

/// <summary>
/// Cửa sổ chuyên gia dùng tab hiện tại. JavaScript chạy tường minh ở đây.
/// </summary>
public class DebugLabForm : Form
{
    private readonly BrowserTab _tab;
    /// <summary>
    /// Both run methods share this flag, so a click or key press while either script is pending
    /// returns at once instead of queueing.
    /// </summary>
    private bool _running;

    private System.ComponentModel.IContainer? components;
    private TabControl tabs = null!;
    private TabPage tabJavaScript = null!;
    private TabPage tabSelector = null!;
    private SplitContainer jsSplit = null!;
    private TextBox txtJavaScript = null!;
    private RichTextBox txtJsResult = null!;
    private FlowLayoutPanel jsButtons = null!;
    private Button btnRunJs = null!;
    private Button btnClearJs = null!;
    private Button btnCopyJs = null!;
    private Label lblJsHint = null!;
    private TableLayoutPanel selectorLayout = null!;
    private TextBox txtSelector = null!;
    private ComboBox cmbSelectorMode = null!;
    private NumericUpDown numMaxMatches = null!;
    private Button btnRunSelector = null!;
    private Button btnCopySelector = null!;
    private RichTextBox txtSelectorResult = null!;
    private StatusStrip statusStrip = null!;
    private ToolStripStatusLabel statusLabel = null!;

    public DebugLabForm(BrowserTab tab)
    {
        _tab = tab;
        InitializeComponent();
        // The handlers are attached after InitializeComponent because every control field is still
        // null until that method creates it.
        btnRunJs.Click += async (_, _) => await RunJavaScriptAsync();
        btnClearJs.Click += (_, _) => txtJsResult.Clear();
        btnCopyJs.Click += (_, _) => CopyBox(txtJsResult);
        btnRunSelector.Click += async (_, _) => await RunSelectorAsync();
        btnCopySelector.Click += (_, _) => CopyBox(txtSelectorResult);
        txtJavaScript.KeyDown += async (_, e) =>
        {
            // The script box is multiline, so plain Enter still inserts a newline and Ctrl+Enter
            // runs the script. Suppressing the key press keeps the newline out of the script.
            if (e.Control && e.KeyCode == Keys.Enter)
            {
                e.SuppressKeyPress = true;
                await RunJavaScriptAsync();
            }
        };
        txtSelector.KeyDown += async (_, e) =>
        {
            if (e.KeyCode == Keys.Enter)
            {
                e.SuppressKeyPress = true;
                await RunSelectorAsync();
            }
        };
        ThemeManager.ApplyToControl(this);
    }

    /// <summary>
    /// This is null once the WebView control is disposed, or before its core has been created, so
    /// both run methods check it first.
    /// </summary>
    private CoreWebView2? Core =>
        _tab.WebView.IsDisposed ? null : _tab.WebView.CoreWebView2;

    private async Task RunJavaScriptAsync()
    {
        if (_running) return;
        var core = Core;
        if (core == null)
        {
            statusLabel.Text = "WebView2 chưa sẵn sàng.";
            return;
        }
        var script = txtJavaScript.Text;
        if (string.IsNullOrWhiteSpace(script)) return;

        _running = true;
        btnRunJs.Enabled = false;
        statusLabel.Text = "Đang chạy JavaScript...";
        try
        {
            var raw = await core.ExecuteScriptAsync(script);
            txtJsResult.Text = LimitResult(FormatJson(raw));
            statusLabel.Text = $"Hoàn tất • {txtJsResult.Text.Length:N0} ký tự";
            // Only the first 300 characters of the script are logged, so a 1,000-character script
            // is stored as characters 0 through 299.
            DebugCaptureManager.Add(_tab, DebugEventKind.Custom, "Debug Lab JavaScript", null, null, null,
                script.Length > 300 ? script[..300] : script);
        }
        catch (Exception ex)
        {
            txtJsResult.Text = ex.ToString();
            statusLabel.Text = "JavaScript lỗi: " + ex.Message;
        }
        finally
        {
            _running = false;
            // The form may have closed while the script was awaited, so the button is touched only
            // if the form still exists.
            if (!IsDisposed) btnRunJs.Enabled = true;
        }
    }

    private async Task RunSelectorAsync()
    {
        if (_running) return;
        var core = Core;
        if (core == null)
        {
            statusLabel.Text = "WebView2 chưa sẵn sàng.";
            return;
        }
        var query = txtSelector.Text.Trim();
        if (query.Length == 0) return;

        var limit = (int)numMaxMatches.Value;
        // Serializing the query as JSON turns it into an escaped JavaScript string literal, so
        // quotes in the selector cannot break the generated script. The limit comes from a control
        // bounded to 1 through 500.
        var quoted = JsonSerializer.Serialize(query);
        // Index 1 is the XPath item in the combo box. Both scripts return the total count and at
        // most limit items, with text cut to 220 and HTML to 600 characters. They catch errors
        // inside the page, so a bad expression comes back as an error field.
        var script = cmbSelectorMode.SelectedIndex == 1
            ? $"(()=>{{const q={quoted},max={limit},out=[];try{{const r=document.evaluate(q,document,null,XPathResult.ORDERED_NODE_SNAPSHOT_TYPE,null);for(let i=0;i<Math.min(r.snapshotLength,max);i++){{const e=r.snapshotItem(i);if(!e)continue;out.push({{index:i,node:e.nodeName||'',id:e.id||'',className:typeof e.className==='string'?e.className:'',text:(e.innerText||e.textContent||'').trim().slice(0,220),href:e.href||'',src:e.src||'',html:e.outerHTML?e.outerHTML.slice(0,600):String(e.nodeValue||'')}})}}return {{mode:'xpath',count:r.snapshotLength,shown:out.length,items:out}}}}catch(err){{return {{mode:'xpath',error:String(err)}}}}}})()"
            : $"(()=>{{const q={quoted},max={limit},out=[];try{{const a=Array.from(document.querySelectorAll(q));for(let i=0;i<Math.min(a.length,max);i++){{const e=a[i];out.push({{index:i,tag:e.tagName||'',id:e.id||'',className:typeof e.className==='string'?e.className:'',text:(e.innerText||e.textContent||'').trim().slice(0,220),href:e.href||'',src:e.src||'',html:(e.outerHTML||'').slice(0,600)}})}}return {{mode:'css',count:a.length,shown:out.length,items:out}}}}catch(err){{return {{mode:'css',error:String(err)}}}}}})()";

        _running = true;
        btnRunSelector.Enabled = false;
        statusLabel.Text = "Đang kiểm tra selector...";
        try
        {
            var raw = await core.ExecuteScriptAsync(script);
            txtSelectorResult.Text = LimitResult(FormatJson(raw));
            statusLabel.Text = $"Đã kiểm tra {cmbSelectorMode.Text} • {txtSelectorResult.Text.Length:N0} ký tự";
            DebugCaptureManager.Add(_tab, DebugEventKind.Custom, "Selector test: " + cmbSelectorMode.Text, null, null, null, query);
        }
        catch (Exception ex)
        {
            txtSelectorResult.Text = ex.ToString();
            statusLabel.Text = "Selector lỗi: " + ex.Message;
        }
        finally
        {
            _running = false;
            if (!IsDisposed) btnRunSelector.Enabled = true;
        }
    }

    private static string LimitResult(string text)
    {
        // The setting is forced into 10,000 to 1,000,000. A setting of 5,000 becomes 10,000, so a
        // 12,000-character result keeps its first 10,000 characters followed by a note.
        var limit = Math.Clamp(SettingsManager.Current.DebugLabMaxResultChars, 10_000, 1_000_000);
        return text.Length <= limit ? text : text[..limit] + $"\r\n\r\n[Đã cắt kết quả tại {limit:N0} ký tự]";
    }

    private static string FormatJson(string raw)
    {
        // The script result arrives JSON-encoded. A string is unwrapped to plain text, and other
        // values are re-indented with relaxed escaping so non-ASCII text stays readable. Text that
        // fails to parse is shown unchanged.
        try
        {
            using var document = JsonDocument.Parse(raw);
            if (document.RootElement.ValueKind == JsonValueKind.String)
                return document.RootElement.GetString() ?? "";
            return JsonSerializer.Serialize(document.RootElement, new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
        }
        catch
        {
            return raw;
        }
    }

    private static void CopyBox(RichTextBox box)
    {
        // The selection is copied when there is one, otherwise the whole box. An empty box leaves
        // the clipboard untouched.
        var value = box.SelectedText.Length > 0 ? box.SelectedText : box.Text;
        if (!string.IsNullOrEmpty(value)) Clipboard.SetText(value);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
            components?.Dispose();

        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();

        tabs = new TabControl { Dock = DockStyle.Fill };
        tabJavaScript = new TabPage("JavaScript Console");
        tabSelector = new TabPage("Selector / XPath");
        jsSplit = new SplitContainer
        {
            Dock = DockStyle.Fill,
            Orientation = Orientation.Horizontal,
            SplitterDistance = 210,
            Panel1MinSize = 130,
            Panel2MinSize = 120
        };

        txtJavaScript = new TextBox
        {
            Multiline = true,
            Dock = DockStyle.Fill,
            ScrollBars = ScrollBars.Both,
            AcceptsTab = true,
            WordWrap = false,
            Font = new Font("Consolas", 10F),
            Text = "document.title"
        };

        txtJsResult = new RichTextBox
        {
            Dock = DockStyle.Fill,
            ReadOnly = true,
            WordWrap = false,
            Font = new Font("Consolas", 10F),
            BorderStyle = BorderStyle.None
        };

        jsButtons = new FlowLayoutPanel
        {
            Dock = DockStyle.Top,
            Height = 38,
            FlowDirection = FlowDirection.LeftToRight,
            Padding = new Padding(6, 5, 6, 3)
        };
        btnRunJs = new Button { Text = "▶ Chạy (Ctrl+Enter)", AutoSize = true };
        btnClearJs = new Button { Text = "Xóa kết quả", AutoSize = true };
        btnCopyJs = new Button { Text = "Sao chép", AutoSize = true };
        lblJsHint = new Label
        {
            Text = "  Chạy JavaScript trong trang hiện tại. Không tự lưu lịch sử lệnh.",
            AutoSize = true,
            Anchor = AnchorStyles.Left,
            Padding = new Padding(6, 7, 0, 0)
        };

        selectorLayout = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            Padding = new Padding(10),
            ColumnCount = 5,
            RowCount = 3
        };
        selectorLayout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        selectorLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
        selectorLayout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        selectorLayout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        selectorLayout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        selectorLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        selectorLayout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        selectorLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));

        txtSelector = new TextBox { Dock = DockStyle.Fill, Text = "a[href]" };
        cmbSelectorMode = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 115 };
        cmbSelectorMode.Items.AddRange(new object[] { "CSS Selector", "XPath" });
        cmbSelectorMode.SelectedIndex = 0;
        numMaxMatches = new NumericUpDown { Minimum = 1, Maximum = 500, Value = 50, Width = 70 };
        btnRunSelector = new Button { Text = "Kiểm tra", AutoSize = true };
        btnCopySelector = new Button { Text = "Sao chép", AutoSize = true };

        txtSelectorResult = new RichTextBox
        {
            Dock = DockStyle.Fill,
            ReadOnly = true,
            WordWrap = false,
            Font = new Font("Consolas", 9.5F),
            BorderStyle = BorderStyle.FixedSingle
        };

        statusStrip = new StatusStrip();
        statusLabel = new ToolStripStatusLabel
        {
            Spring = true,
            TextAlign = ContentAlignment.MiddleLeft,
            Text = "Sẵn sàng"
        };

        jsButtons.Controls.Add(btnRunJs);
        jsButtons.Controls.Add(btnClearJs);
        jsButtons.Controls.Add(btnCopyJs);
        jsButtons.Controls.Add(lblJsHint);
        jsSplit.Panel1.Controls.Add(txtJavaScript);
        jsSplit.Panel1.Controls.Add(jsButtons);
        jsSplit.Panel2.Controls.Add(txtJsResult);
        tabJavaScript.Controls.Add(jsSplit);

        selectorLayout.Controls.Add(new Label { Text = "Biểu thức:", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 0);
        selectorLayout.Controls.Add(txtSelector, 1, 0);
        selectorLayout.Controls.Add(cmbSelectorMode, 2, 0);
        selectorLayout.Controls.Add(numMaxMatches, 3, 0);
        selectorLayout.Controls.Add(btnRunSelector, 4, 0);
        var lblSelectorInfo = new Label
        {
            Text = "Kết quả gồm tag, id, class, text, href/src và HTML rút gọn. Tối đa:",
            AutoSize = true,
            Anchor = AnchorStyles.Left
        };
        selectorLayout.Controls.Add(lblSelectorInfo, 0, 1);
        selectorLayout.SetColumnSpan(lblSelectorInfo, 3);
        selectorLayout.Controls.Add(btnCopySelector, 4, 1);
        selectorLayout.Controls.Add(txtSelectorResult, 0, 2);
        selectorLayout.SetColumnSpan(txtSelectorResult, 5);
        tabSelector.Controls.Add(selectorLayout);

        tabs.TabPages.Add(tabJavaScript);
        tabs.TabPages.Add(tabSelector);
        statusStrip.Items.Add(statusLabel);

        Controls.Add(tabs);
        Controls.Add(statusStrip);
        statusStrip.Dock = DockStyle.Bottom;
        Text = "BrowserPro - Debug Lab Pro";
        StartPosition = FormStartPosition.CenterParent;
        MinimumSize = new Size(780, 520);
        ClientSize = new Size(1050, 700);
        KeyPreview = true;
    }
}
