using System.Windows.Forms;

namespace BrowserPro.UI;

partial class ViewSourceProForm
{
    private System.ComponentModel.IContainer? components = null;
    private ToolStrip toolStrip = null!;
    private ToolStripButton btnRefresh = null!, btnNativeSource = null!, btnCopy = null!, btnSave = null!, btnExportBundle = null!;
    private ToolStripButton btnPretty = null!, btnWrap = null!, btnLineNumbers = null!, btnSyntax = null!;
    private ToolStripButton btnSnapshot = null!, btnCompare = null!, btnDebugLab = null!, btnSettings = null!, btnSearchAll = null!, btnInspector = null!, btnWorkspace = null!, btnMutation = null!;
    private ToolStripButton btnBookmark = null!, btnNextBookmark = null!, btnPrevBookmark = null!, btnClearBookmarks = null!;
    private ToolStripLabel lblFind = null!, lblGoLine = null!;
    private ToolStripTextBox txtFind = null!, txtGoLine = null!;
    private ToolStripButton btnFindPrev = null!, btnFindNext = null!, btnMatchCase = null!, btnGoLine = null!, btnZoomOut = null!, btnZoomIn = null!;
    private TabControl sourceTabs = null!;
    private TabPage tabDom = null!, tabHead = null!, tabScripts = null!, tabInlineJs = null!, tabInlineCss = null!, tabLinks = null!, tabMeta = null!, tabStorage = null!;
    private TabPage tabStyles = null!, tabImages = null!, tabForms = null!, tabFrames = null!, tabJsonLd = null!, tabHeadings = null!, tabAria = null!;
    private CodeViewerControl viewDom = null!, viewHead = null!, viewScripts = null!, viewInlineJs = null!, viewInlineCss = null!;
    private CodeViewerControl viewLinks = null!, viewMeta = null!, viewStorage = null!, viewStyles = null!;
    private CodeViewerControl viewImages = null!, viewForms = null!, viewFrames = null!, viewJsonLd = null!, viewHeadings = null!, viewAria = null!;
    private StatusStrip statusStrip = null!;
    private ToolStripStatusLabel statusLabel = null!, statusRight = null!;

    /// <summary>Clean up any resources being used.</summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
            components?.Dispose();
        base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>Required method for Designer support.</summary>
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        toolStrip = new ToolStrip();
        btnRefresh = new ToolStripButton("⟳ Làm mới");
        btnNativeSource = new ToolStripButton("</> Source gốc");
        btnCopy = new ToolStripButton("Sao chép");
        btnSave = new ToolStripButton("Lưu...");
        btnExportBundle = new ToolStripButton("Export bundle");
        btnPretty = new ToolStripButton("Pretty") { CheckOnClick = true, Checked = true };
        btnWrap = new ToolStripButton("Wrap") { CheckOnClick = true };
        btnLineNumbers = new ToolStripButton("Line #") { CheckOnClick = true, Checked = true };
        btnSyntax = new ToolStripButton("Syntax") { CheckOnClick = true, Checked = true };
        btnSnapshot = new ToolStripButton("📌 Snapshot");
        btnCompare = new ToolStripButton("⇄ Compare") { Enabled = false };
        btnDebugLab = new ToolStripButton("🧪 Debug Lab");
        btnSettings = new ToolStripButton("⚙ Code");
        btnSearchAll = new ToolStripButton("🔎 All Source") { ToolTipText = "Tìm trên toàn bộ source đã nạp (Ctrl+Shift+F)" };
        btnInspector = new ToolStripButton("🧭 Inspector") { ToolTipText = "Source Inspector Pro" };
        btnWorkspace = new ToolStripButton("🗂 Workspace") { ToolTipText = "Developer Workspace / snapshot manager" };
        btnMutation = new ToolStripButton("⚡ Mutation") { ToolTipText = "Theo dõi DOM MutationObserver" };
        btnBookmark = new ToolStripButton("🔖 Mark") { ToolTipText = "Đánh dấu dòng (F2)" };
        btnPrevBookmark = new ToolStripButton("◀🔖");
        btnNextBookmark = new ToolStripButton("🔖▶");
        btnClearBookmarks = new ToolStripButton("X🔖");
        lblFind = new ToolStripLabel("Tìm:");
        txtFind = new ToolStripTextBox { AutoSize = false, Width = 180 };
        btnFindPrev = new ToolStripButton("◀");
        btnFindNext = new ToolStripButton("▶");
        btnMatchCase = new ToolStripButton("Aa") { CheckOnClick = true, ToolTipText = "Phân biệt hoa/thường" };
        lblGoLine = new ToolStripLabel("Dòng:");
        txtGoLine = new ToolStripTextBox { AutoSize = false, Width = 58 };
        btnGoLine = new ToolStripButton("Go");
        btnZoomOut = new ToolStripButton("A−");
        btnZoomIn = new ToolStripButton("A+");
        sourceTabs = new TabControl { Dock = DockStyle.Fill, Multiline = false };
        tabDom = new TabPage("DOM HTML");
        tabHead = new TabPage("HEAD");
        tabScripts = new TabPage("Scripts JSON");
        tabInlineJs = new TabPage("JavaScript nội tuyến");
        tabInlineCss = new TabPage("CSS nội tuyến");
        tabLinks = new TabPage("Links");
        tabMeta = new TabPage("Meta");
        tabStorage = new TabPage("Storage");
        tabStyles = new TabPage("Styles JSON");
        tabImages = new TabPage("Images");
        tabForms = new TabPage("Forms");
        tabFrames = new TabPage("Frames");
        tabJsonLd = new TabPage("JSON-LD");
        tabHeadings = new TabPage("Headings");
        tabAria = new TabPage("ARIA/A11y");
        viewDom = new CodeViewerControl(); viewHead = new CodeViewerControl(); viewScripts = new CodeViewerControl();
        viewInlineJs = new CodeViewerControl(); viewInlineCss = new CodeViewerControl(); viewLinks = new CodeViewerControl();
        viewMeta = new CodeViewerControl(); viewStorage = new CodeViewerControl(); viewStyles = new CodeViewerControl();
        viewImages = new CodeViewerControl(); viewForms = new CodeViewerControl(); viewFrames = new CodeViewerControl();
        viewJsonLd = new CodeViewerControl(); viewHeadings = new CodeViewerControl(); viewAria = new CodeViewerControl();
        statusStrip = new StatusStrip();
        statusLabel = new ToolStripStatusLabel { Spring = true, TextAlign = System.Drawing.ContentAlignment.MiddleLeft, Text = "Sẵn sàng" };
        statusRight = new ToolStripStatusLabel { Text = "HTML" };

        toolStrip.Items.AddRange(new ToolStripItem[] {
            btnRefresh, btnNativeSource, new ToolStripSeparator(), btnCopy, btnSave, btnExportBundle, new ToolStripSeparator(),
            btnPretty, btnWrap, btnLineNumbers, btnSyntax, btnSettings, new ToolStripSeparator(), btnSnapshot, btnCompare, btnDebugLab, btnInspector, btnSearchAll, btnWorkspace, btnMutation, new ToolStripSeparator(), btnBookmark, btnPrevBookmark, btnNextBookmark, btnClearBookmarks, new ToolStripSeparator(),
            lblFind, txtFind, btnFindPrev, btnFindNext, btnMatchCase, new ToolStripSeparator(), lblGoLine, txtGoLine, btnGoLine, btnZoomOut, btnZoomIn
        });
        tabDom.Controls.Add(viewDom);
        tabHead.Controls.Add(viewHead);
        tabScripts.Controls.Add(viewScripts);
        tabInlineJs.Controls.Add(viewInlineJs);
        tabInlineCss.Controls.Add(viewInlineCss);
        tabLinks.Controls.Add(viewLinks);
        tabMeta.Controls.Add(viewMeta);
        tabStorage.Controls.Add(viewStorage);
        tabStyles.Controls.Add(viewStyles);
        tabImages.Controls.Add(viewImages);
        tabForms.Controls.Add(viewForms);
        tabFrames.Controls.Add(viewFrames);
        tabJsonLd.Controls.Add(viewJsonLd);
        tabHeadings.Controls.Add(viewHeadings);
        tabAria.Controls.Add(viewAria);
        sourceTabs.TabPages.AddRange(new TabPage[] { tabDom, tabHead, tabScripts, tabInlineJs, tabInlineCss, tabLinks, tabMeta, tabStorage, tabStyles, tabImages, tabForms, tabFrames, tabJsonLd, tabHeadings, tabAria });
        statusStrip.Items.AddRange(new ToolStripItem[] { statusLabel, statusRight });
        Controls.Add(sourceTabs);
        Controls.Add(toolStrip);
        Controls.Add(statusStrip);
        toolStrip.Dock = DockStyle.Top;
        statusStrip.Dock = DockStyle.Bottom;
        Text = "BrowserPro - View Source Code Pro";
        StartPosition = FormStartPosition.CenterParent;
        MinimumSize = new System.Drawing.Size(940, 600);
        ClientSize = new System.Drawing.Size(1380, 820);
        KeyPreview = true;
    }

    #endregion
}
