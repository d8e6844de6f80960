/*
 * Shows fetched resource text in a code viewer, with toolbar actions to copy the URL or code, save
 * the text, and toggle wrapping and highlighting. The text and language are fixed at construction,
 * and Save writes the original text rather than anything taken from the viewer. The wrap and
 * syntax toggles write to SettingsManager.Current, save it, and then tell the viewer to reapply.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using BrowserPro.Core;

namespace BrowserPro.UI
{
    public class ResourcePreviewForm : Form
    {
        private readonly string _url;
        private readonly string _contentType;
        /// <summary>
        /// Original resource text, kept for Save.
        /// </summary>
        private readonly string _text;
        private readonly CodeSyntaxLanguage _lang;
        private System.ComponentModel.IContainer? components;
        private ToolStrip tool = null!;
        private ToolStripButton btnCopyUrl = null!;
        private ToolStripButton btnCopy = null!;
        private ToolStripButton btnSave = null!;
        private ToolStripButton btnWrap = null!;
        private ToolStripButton btnSyntax = null!;
        private ToolStripLabel lblType = null!;
        private CodeViewerControl viewer = null!;
        private StatusStrip status = null!;
        private ToolStripStatusLabel lblStatus = null!;

        public ResourcePreviewForm(string url, string contentType, string text, CodeSyntaxLanguage lang)
        {
            _url = url;
            _contentType = contentType;
            _text = text;
            _lang = lang;
            InitializeComponent();
            ThemeManager.ApplyToControl(this);
            viewer.SetCode(text, lang);
            // Falls back to the language name when no content type was given.
            lblType.Text = string.IsNullOrWhiteSpace(contentType) ? lang.ToString() : contentType;
            // N0 inserts group separators, so a length of 12345 shows as "12,345" under an English
            // culture.
            lblStatus.Text = $"{url} • {text.Length:N0} ký tự";
            // Skipped for an empty URL, since Clipboard.SetText rejects an empty string.
            btnCopyUrl.Click += (_, _) => { if (_url.Length > 0) Clipboard.SetText(_url); };
            btnCopy.Click += (_, _) => viewer.CopySelectionOrAll();
            btnSave.Click += (_, _) => Save();
            // Loaded before the handler is attached, so the initial value is not saved back.
            btnWrap.Checked = SettingsManager.Current.ViewSourceWordWrap;
            btnWrap.CheckedChanged += (_, _) => { SettingsManager.Current.ViewSourceWordWrap = btnWrap.Checked; SettingsManager.Save(); viewer.ApplyPreferences(); };
            btnSyntax.CheckedChanged += (_, _) => { SettingsManager.Current.ViewSourceSyntaxHighlight = btnSyntax.Checked; SettingsManager.Save(); viewer.RefreshHighlighting(); };
        }

        /// <summary>
        /// Picks the extension from the language. Both HTML and XML map to html. JavaScript, for
        /// example, yields the filter "JS|*.js|All files|*.*" and the default name "resource.js".
        /// </summary>
        private void Save()
        {
            var ext = _lang switch
            {
                CodeSyntaxLanguage.JavaScript => "js",
                CodeSyntaxLanguage.Css => "css",
                CodeSyntaxLanguage.Json => "json",
                CodeSyntaxLanguage.Html or CodeSyntaxLanguage.Xml => "html",
                _ => "txt"
            };
            using var dlg = new SaveFileDialog { Filter = $"{ext.ToUpperInvariant()}|*.{ext}|All files|*.*", FileName = "resource." + ext };
            if (dlg.ShowDialog(this) == DialogResult.OK) File.WriteAllText(dlg.FileName, _text);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) components?.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// The viewer is added first, then the top toolbar and the status strip, so both bars dock
        /// at the edges and the viewer fills the rest.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            tool = new ToolStrip();
            btnCopyUrl = new ToolStripButton("Copy URL");
            btnCopy = new ToolStripButton("Copy code");
            btnSave = new ToolStripButton("Save");
            btnWrap = new ToolStripButton("Wrap") { CheckOnClick = true };
            btnSyntax = new ToolStripButton("Syntax") { CheckOnClick = true, Checked = true };
            lblType = new ToolStripLabel();
            tool.Items.AddRange(new ToolStripItem[] { btnCopyUrl, btnCopy, btnSave, new ToolStripSeparator(), btnWrap, btnSyntax, new ToolStripSeparator(), lblType });
            tool.Dock = DockStyle.Top;
            viewer = new CodeViewerControl { Dock = DockStyle.Fill };
            status = new StatusStrip();
            lblStatus = new ToolStripStatusLabel { Spring = true, TextAlign = ContentAlignment.MiddleLeft };
            status.Items.Add(lblStatus);
            Controls.Add(viewer);
            Controls.Add(tool);
            Controls.Add(status);
            Text = "BrowserPro - Resource Preview";
            StartPosition = FormStartPosition.CenterParent;
            MinimumSize = new Size(880, 560);
            ClientSize = new Size(1280, 820);
        }
    }
}
