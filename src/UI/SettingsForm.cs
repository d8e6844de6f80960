/*
 * Shows the browser's settings as a modal dialog with five tab pages whose controls mirror fields
 * of SettingsManager.Current. The constructor builds every page, then LoadFromSettings copies the
 * current values into the controls. The save button runs SaveToSettings, which writes the controls
 * back into the same object and calls SettingsManager.Save. Several actions skip that round trip
 * and take effect at once: custom search engine additions and removals, the master password
 * button, the custom ad-block rules button, and the Data page's exports, imports, backups and
 * restores. After a settings import or a restore, LoadFromSettings runs again so the controls show
 * the new values.
 */
using BrowserPro.Core;
using BrowserPro.Models;

namespace BrowserPro.UI;

public class SettingsForm : Form
{
    /// <summary>
    /// The control fields are declared with null! because they are only assigned inside the
    /// Build*Tab methods. The constructor calls all of those before LoadFromSettings, which
    /// dereferences every one, so that order must be kept.
    /// </summary>
    private TextBox _homePageBox = null!;
    private TextBox _extraHomePagesBox = null!;
    private ComboBox _searchEngineCombo = null!;
    private TextBox _downloadFolderBox = null!;
    private CheckBox _restoreSessionCheck = null!;
    private CheckBox _bookmarksBarCheck = null!;
    private CheckBox _blockPopupsCheck = null!;
    private ComboBox _languageCombo = null!;
    private ListBox _customEnginesList = null!;
    private TextBox _customEngineNameBox = null!;
    private TextBox _customEngineUrlBox = null!;
    private Label _activeCustomEngineLabel = null!;
    /// <summary>
    /// Name of the custom engine picked as default, held here and not in settings until
    /// SaveToSettings copies it. Null or whitespace means the built-in engine chosen in the combo
    /// box is in use.
    /// </summary>
    private string? _activeCustomEngineName;

    private ComboBox _themeCombo = null!;
    private Panel _accentPreview = null!;
    /// <summary>
    /// Accent color as a packed ARGB integer, the form kept in settings; the color dialog and the
    /// preview panel convert it with Color.FromArgb and ToArgb.
    /// </summary>
    private int _accentColorArgb;
    private CheckBox _showHomeCheck = null!;
    private CheckBox _showDownloadsCheck = null!;
    private CheckBox _showAutofillCheck = null!;
    private CheckBox _compactTabsCheck = null!;
    private ComboBox _uiFontSizeCombo = null!;
    private CheckBox _showStatusBarCheck = null!;
    private CheckBox _showSpeedDialSearchCheck = null!;
    private Label _newTabBgLabel = null!;
    /// <summary>
    /// Full path of the chosen new-tab background image, or null when cleared; the label beside it
    /// shows only the file name.
    /// </summary>
    private string? _newTabBgPath;
    private NumericUpDown _speedDialTileCount = null!;
    private CheckBox _showRecentInSpeedDialCheck = null!;

    private CheckBox _adBlockCheck = null!;
    private CheckBox _safeBrowsingCheck = null!;
    private CheckBox _httpsOnlyCheck = null!;
    private CheckBox _blockImagesCheck = null!;
    private CheckBox _askPermissionsCheck = null!;
    private TextBox _userAgentBox = null!;
    private TextBox _proxyBox = null!;
    private TextBox _customAdBlockRulesBox = null!;

    private NumericUpDown _tabDiscardMinutes = null!;
    private NumericUpDown _manyTabsThreshold = null!;
    private NumericUpDown _confirmCloseThreshold = null!;
    private NumericUpDown _autoSaveSessionMinutes = null!;
    private NumericUpDown _passwordAutoLockMinutes = null!;
    private TextBox _autoOpenExtensionsBox = null!;

    public SettingsForm()
    {
        Text = "Cài đặt BrowserPro";
        Width = 620;
        Height = 620;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        StartPosition = FormStartPosition.CenterParent;

        var tabs = new TabControl { Dock = DockStyle.Fill };
        tabs.TabPages.Add(BuildGeneralTab());
        tabs.TabPages.Add(BuildAppearanceTab());
        tabs.TabPages.Add(BuildSecurityTab());
        tabs.TabPages.Add(BuildAdvancedTab());
        tabs.TabPages.Add(BuildDataTab());

        var buttonPanel = new FlowLayoutPanel
        {
            Dock = DockStyle.Bottom,
            Height = 50,
            FlowDirection = FlowDirection.RightToLeft,
            Padding = new Padding(16),
        };
        var okButton = new Button { Text = "Lưu", Width = 90, DialogResult = DialogResult.OK };
        var cancelButton = new Button { Text = "Hủy", Width = 90, DialogResult = DialogResult.Cancel };
        // Click handlers run before the button's DialogResult closes the modal form, so
        // SaveToSettings finishes first. Cancel has no handler, so edits still only in controls
        // are dropped, while changes this form applies immediately elsewhere stay.
        okButton.Click += (_, _) => SaveToSettings();
        // AcceptButton and CancelButton make Enter and Esc trigger these two buttons.
        AcceptButton = okButton;
        CancelButton = cancelButton;
        // With right-to-left flow the first control added sits at the right edge, so Cancel ends
        // up rightmost and Save to its left.
        buttonPanel.Controls.Add(cancelButton);
        buttonPanel.Controls.Add(okButton);

        // The button panel is added after the Fill-docked tab control; WinForms docks later-added
        // controls first, so the panel claims the bottom strip and the tabs fill what remains.
        Controls.Add(tabs);
        Controls.Add(buttonPanel);
        // Must come after every Build*Tab call because it writes into all of the control fields.
        LoadFromSettings();

        // The theme pass runs once all controls exist so it reaches them; the tab pages then get
        // the window background and text colors set directly.
        ThemeManager.ApplyToControl(this);
        foreach (TabPage tab in tabs.TabPages)
        {
            tab.BackColor = ThemeManager.WindowBackground;
            tab.ForeColor = ThemeManager.TextColor;
        }
    }

    /// <summary>
    /// Caption label at the shared left margin of 16 and the given vertical position; the Right
    /// anchor lets it widen with the page.
    /// </summary>
    private static Label Lbl(string text, int top) => new()
    {
        Text = text,
        Left = 16,
        Top = top,
        Width = 540,
        Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
    };

    private TabPage BuildGeneralTab()
    {
        // Controls sit at absolute coordinates; AutoScroll adds scrollbars when the lower rows,
        // down to the active-engine label near the bottom, exceed the visible page height.
        var page = new TabPage("Chung") { AutoScroll = true };

        page.Controls.Add(Lbl("Trang chủ:", 16));
        _homePageBox = new TextBox { Left = 16, Top = 36, Width = 560 };
        page.Controls.Add(_homePageBox);

        page.Controls.Add(Lbl("Trang chủ phụ (mỗi dòng 1 URL — mở cùng lúc khi bấm \"Mở tất cả trang chủ\"):", 66));
        _extraHomePagesBox = new TextBox { Left = 16, Top = 86, Width = 560, Height = 70, Multiline = true, ScrollBars = ScrollBars.Vertical };
        page.Controls.Add(_extraHomePagesBox);

        page.Controls.Add(Lbl("Công cụ tìm kiếm:", 166));
        // DropDownList restricts the choice to listed items. The item order must match the numeric
        // values of the SearchEngine enum, since LoadFromSettings and SaveToSettings convert
        // between the two by casting the index.
        _searchEngineCombo = new ComboBox { Left = 16, Top = 186, Width = 250, DropDownStyle = ComboBoxStyle.DropDownList };
        _searchEngineCombo.Items.AddRange(new object[] { "Google", "Bing", "DuckDuckGo", "Cốc Cốc" });
        page.Controls.Add(_searchEngineCombo);

        page.Controls.Add(Lbl("Ngôn ngữ giao diện (áp dụng cho menu chính — beta, chưa dịch toàn bộ):", 226));
        _languageCombo = new ComboBox { Left = 16, Top = 246, Width = 250, DropDownStyle = ComboBoxStyle.DropDownList };
        // Same index-to-enum cast as the search engine combo, here against UiLanguage.
        _languageCombo.Items.AddRange(new object[] { "Tiếng Việt", "English" });
        page.Controls.Add(_languageCombo);

        page.Controls.Add(Lbl("Thư mục tải xuống:", 286));
        _downloadFolderBox = new TextBox { Left = 16, Top = 306, Width = 460 };
        page.Controls.Add(_downloadFolderBox);
        var browseButton = new Button { Text = "Chọn...", Left = 482, Top = 304, Width = 94 };
        browseButton.Click += (_, _) => BrowseDownloadFolder();
        page.Controls.Add(browseButton);

        _restoreSessionCheck = new CheckBox { Text = "Khôi phục lại các tab đã mở khi khởi động", Left = 16, Top = 344, Width = 500 };
        page.Controls.Add(_restoreSessionCheck);

        _bookmarksBarCheck = new CheckBox { Text = "Hiện thanh bookmark", Left = 16, Top = 370, Width = 500 };
        page.Controls.Add(_bookmarksBarCheck);

        _blockPopupsCheck = new CheckBox { Text = "Chặn cửa sổ bật lên (popup)", Left = 16, Top = 396, Width = 500 };
        page.Controls.Add(_blockPopupsCheck);

        page.Controls.Add(Lbl("Công cụ tìm kiếm tùy chỉnh (UrlTemplate phải chứa %s, vd: https://example.com/search?q=%s):", 428));
        // Items are the CustomSearchEngine objects of SettingsManager.Current.CustomSearchEngines
        // themselves, so a selected row is the same object as its list entry.
        _customEnginesList = new ListBox { Left = 16, Top = 448, Width = 560, Height = 80 };
        page.Controls.Add(_customEnginesList);

        _customEngineNameBox = new TextBox { Left = 16, Top = 534, Width = 160, PlaceholderText = "Tên công cụ" };
        _customEngineUrlBox = new TextBox { Left = 182, Top = 534, Width = 394, PlaceholderText = "URL mẫu chứa %s" };
        page.Controls.Add(_customEngineNameBox);
        page.Controls.Add(_customEngineUrlBox);

        var addEngineButton = new Button { Text = "Thêm", Left = 16, Top = 562, Width = 90 };
        var removeEngineButton = new Button { Text = "Xóa", Left = 112, Top = 562, Width = 90 };
        var setDefaultEngineButton = new Button { Text = "Đặt làm mặc định", Left = 208, Top = 562, Width = 140 };
        var useBuiltInEngineButton = new Button { Text = "Dùng công cụ tích hợp sẵn", Left = 354, Top = 562, Width = 170 };
        addEngineButton.Click += (_, _) => AddCustomEngine();
        removeEngineButton.Click += (_, _) => RemoveSelectedCustomEngine();
        setDefaultEngineButton.Click += (_, _) => SetSelectedCustomEngineAsDefault();
        // Clearing the pending name switches back to the built-in engine; like the default button,
        // this only reaches settings when the dialog is saved.
        useBuiltInEngineButton.Click += (_, _) => { _activeCustomEngineName = null; UpdateActiveEngineLabel(); };
        page.Controls.Add(addEngineButton);
        page.Controls.Add(removeEngineButton);
        page.Controls.Add(setDefaultEngineButton);
        page.Controls.Add(useBuiltInEngineButton);

        _activeCustomEngineLabel = new Label { Left = 16, Top = 592, Width = 560, Height = 20 };
        page.Controls.Add(_activeCustomEngineLabel);

        return page;
    }

    private void AddCustomEngine()
    {
        var name = _customEngineNameBox.Text.Trim();
        var url = _customEngineUrlBox.Text.Trim();
        if (string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(url) || !url.Contains("%s"))
        {
            MessageBox.Show(this, "Nhập tên và URL mẫu hợp lệ (phải chứa %s).", "BrowserPro", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return;
        }
        // This edits the shared settings list in place, so the change is visible at once and goes
        // out with the next SettingsManager.Save, including the one in SaveToSettings. Cancelling
        // the dialog does not undo it.
        var list = SettingsManager.Current.CustomSearchEngines;
        // Names are kept unique ignoring case: adding "Docs" when "docs" exists removes the old
        // entry and appends the new one at the end of the list.
        list.RemoveAll(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
        list.Add(new CustomSearchEngine { Name = name, UrlTemplate = url });
        _customEngineNameBox.Clear();
        _customEngineUrlBox.Clear();
        // Rebuilding the list also refreshes the active-engine label.
        RefreshCustomEnginesList();
    }

    private void RemoveSelectedCustomEngine()
    {
        // Does nothing when no row is selected; the pattern match also types the item as a
        // CustomSearchEngine.
        if (_customEnginesList.SelectedItem is not CustomSearchEngine selected) return;
        SettingsManager.Current.CustomSearchEngines.Remove(selected);
        // If the removed engine was the pending default, the choice falls back to the built-in
        // engine. Names are compared ignoring case, the same way duplicates are detected.
        if (string.Equals(_activeCustomEngineName, selected.Name, StringComparison.OrdinalIgnoreCase))
            _activeCustomEngineName = null;
        RefreshCustomEnginesList();
    }

    private void SetSelectedCustomEngineAsDefault()
    {
        if (_customEnginesList.SelectedItem is not CustomSearchEngine selected) return;
        // Only the form field changes here; SaveToSettings later copies it into
        // ActiveCustomSearchEngineName.
        _activeCustomEngineName = selected.Name;
        UpdateActiveEngineLabel();
    }

    private void RefreshCustomEnginesList()
    {
        // Items are cleared and re-added from the settings list, so the selection is lost after
        // each add or remove.
        _customEnginesList.Items.Clear();
        foreach (var engine in SettingsManager.Current.CustomSearchEngines)
            _customEnginesList.Items.Add(engine);
        UpdateActiveEngineLabel();
    }

    private void UpdateActiveEngineLabel()
    {
        // Null, empty or whitespace shows the built-in engine message; otherwise the pending name
        // itself is shown.
        _activeCustomEngineLabel.Text = string.IsNullOrWhiteSpace(_activeCustomEngineName)
            ? "Đang dùng: công cụ tìm kiếm tích hợp sẵn ở trên."
            : "Đang dùng làm mặc định: " + _activeCustomEngineName;
    }

    private TabPage BuildAppearanceTab()
    {
        var page = new TabPage("Giao diện") { AutoScroll = true };

        page.Controls.Add(Lbl("Giao diện sáng/tối:", 16));
        _themeCombo = new ComboBox { Left = 16, Top = 36, Width = 250, DropDownStyle = ComboBoxStyle.DropDownList };
        // Order must match the AppTheme values because of the index casts in LoadFromSettings and
        // SaveToSettings.
        _themeCombo.Items.AddRange(new object[] { "Sáng", "Tối", "Theo hệ thống" });
        page.Controls.Add(_themeCombo);

        page.Controls.Add(Lbl("Màu nhấn (accent color):", 76));
        _accentPreview = new Panel { Left = 16, Top = 96, Width = 60, Height = 26, BorderStyle = BorderStyle.FixedSingle };
        page.Controls.Add(_accentPreview);
        var pickColorButton = new Button { Text = "Chọn màu...", Left = 84, Top = 94, Width = 110 };
        pickColorButton.Click += (_, _) =>
        {
            // The dialog opens on the current accent color; the field and the preview change only
            // when the user confirms with OK.
            using var dialog = new ColorDialog { Color = Color.FromArgb(_accentColorArgb) };
            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                _accentColorArgb = dialog.Color.ToArgb();
                _accentPreview.BackColor = dialog.Color;
            }
        };
        page.Controls.Add(pickColorButton);

        page.Controls.Add(Lbl("Cỡ chữ giao diện:", 136));
        _uiFontSizeCombo = new ComboBox { Left = 16, Top = 156, Width = 250, DropDownStyle = ComboBoxStyle.DropDownList };
        // The three sizes map to fixed scale factors in SaveToSettings (0.85, 1.0, 1.2) and are
        // chosen from thresholds in LoadFromSettings.
        _uiFontSizeCombo.Items.AddRange(new object[] { "Nhỏ", "Vừa", "Lớn" });
        page.Controls.Add(_uiFontSizeCombo);

        _compactTabsCheck = new CheckBox { Text = "Tab thu gọn (hiện nhiều tab hơn trên thanh tab)", Left = 16, Top = 196, Width = 500 };
        page.Controls.Add(_compactTabsCheck);

        page.Controls.Add(Lbl("Hiện/ẩn nút trên thanh công cụ:", 232));
        _showHomeCheck = new CheckBox { Text = "Nút Trang chủ (⌂)", Left = 16, Top = 254, Width = 250 };
        _showDownloadsCheck = new CheckBox { Text = "Nút Tải xuống (⬇)", Left = 16, Top = 280, Width = 250 };
        _showAutofillCheck = new CheckBox { Text = "Nút Điền mật khẩu (🔑)", Left = 16, Top = 306, Width = 250 };
        page.Controls.Add(_showHomeCheck);
        page.Controls.Add(_showDownloadsCheck);
        page.Controls.Add(_showAutofillCheck);

        _showStatusBarCheck = new CheckBox { Text = "Hiện thanh trạng thái ở cuối cửa sổ", Left = 16, Top = 336, Width = 400 };
        page.Controls.Add(_showStatusBarCheck);

        _showSpeedDialSearchCheck = new CheckBox { Text = "Hiện ô tìm kiếm trên trang Tab mới (Speed Dial)", Left = 16, Top = 362, Width = 400 };
        page.Controls.Add(_showSpeedDialSearchCheck);

        page.Controls.Add(Lbl("Ảnh nền trang Tab mới:", 396));
        _newTabBgLabel = new Label { Left = 16, Top = 416, Width = 400, Text = "(Không có)" };
        page.Controls.Add(_newTabBgLabel);
        var pickBgButton = new Button { Text = "Chọn ảnh...", Left = 16, Top = 440, Width = 110 };
        var clearBgButton = new Button { Text = "Xóa ảnh nền", Left = 132, Top = 440, Width = 110 };
        pickBgButton.Click += (_, _) => PickNewTabBackground();
        // Clearing sets the path to null, which SaveToSettings stores as is.
        clearBgButton.Click += (_, _) => { _newTabBgPath = null; _newTabBgLabel.Text = "(Không có)"; };
        page.Controls.Add(pickBgButton);
        page.Controls.Add(clearBgButton);

        page.Controls.Add(Lbl("Số ô bookmark hiển thị trên trang Tab mới:", 480));
        // The range 0 to 60 matches the clamp applied in LoadFromSettings.
        _speedDialTileCount = new NumericUpDown { Left = 16, Top = 500, Width = 100, Minimum = 0, Maximum = 60 };
        page.Controls.Add(_speedDialTileCount);

        _showRecentInSpeedDialCheck = new CheckBox { Text = "Hiện thêm hàng \"Truy cập gần đây\" trên trang Tab mới (theo lịch sử)", Left = 16, Top = 536, Width = 500 };
        page.Controls.Add(_showRecentInSpeedDialCheck);

        return page;
    }

    private void PickNewTabBackground()
    {
        // The filter limits the picker to common image extensions; cancelling leaves the current
        // path and label untouched.
        using var dialog = new OpenFileDialog { Filter = "Ảnh (*.png;*.jpg;*.jpeg;*.bmp;*.gif)|*.png;*.jpg;*.jpeg;*.bmp;*.gif" };
        if (dialog.ShowDialog(this) != DialogResult.OK) return;
        _newTabBgPath = dialog.FileName;
        _newTabBgLabel.Text = Path.GetFileName(dialog.FileName);
    }

    private TabPage BuildSecurityTab()
    {
        var page = new TabPage("Bảo mật & quyền riêng tư") { AutoScroll = true };

        _adBlockCheck = new CheckBox { Text = "Bật chặn quảng cáo / trình theo dõi cơ bản", Left = 16, Top = 16, Width = 540 };
        _safeBrowsingCheck = new CheckBox { Text = "Cảnh báo trang nguy hiểm theo danh sách tự chọn (Safe Browsing cơ bản)", Left = 16, Top = 42, Width = 540 };
        _httpsOnlyCheck = new CheckBox { Text = "Chế độ chỉ dùng HTTPS (tự nâng cấp http:// lên https://)", Left = 16, Top = 68, Width = 540 };
        _blockImagesCheck = new CheckBox { Text = "Chặn tải hình ảnh (tăng tốc trên mạng chậm)", Left = 16, Top = 94, Width = 540 };
        _askPermissionsCheck = new CheckBox { Text = "Hỏi trước khi site truy cập camera/mic/vị trí...", Left = 16, Top = 120, Width = 540 };
        page.Controls.Add(_adBlockCheck);
        page.Controls.Add(_safeBrowsingCheck);
        page.Controls.Add(_httpsOnlyCheck);
        page.Controls.Add(_blockImagesCheck);
        page.Controls.Add(_askPermissionsCheck);

        page.Controls.Add(Lbl("User-Agent tùy chỉnh (để trống = mặc định):", 158));
        _userAgentBox = new TextBox { Left = 16, Top = 178, Width = 560 };
        page.Controls.Add(_userAgentBox);

        page.Controls.Add(Lbl("Proxy server (vd: 127.0.0.1:8080 — áp dụng sau khi khởi động lại app):", 214));
        _proxyBox = new TextBox { Left = 16, Top = 234, Width = 560 };
        page.Controls.Add(_proxyBox);

        // The caption depends on whether a master password is already set and is recomputed after
        // every click.
        var btnMasterPassword = new Button
        {
            Text = MasterPasswordManager.IsConfigured ? "Đổi / Xóa Master Password..." : "Đặt Master Password cho mật khẩu...",
            Left = 16,
            Top = 274,
            Width = 300,
        };
        // These actions apply immediately through MasterPasswordManager and SetMasterPasswordForm,
        // whether or not this dialog is later saved or cancelled.
        btnMasterPassword.Click += (_, _) =>
        {
            if (MasterPasswordManager.IsConfigured)
            {
                // Yes opens the form to set a new password, No removes the master password, and
                // Cancel does nothing.
                var result = MessageBox.Show(
                    this,
                    "Bấm Yes để đổi mật khẩu mới, No để xóa Master Password (tắt khóa).",
                    "Master Password",
                    MessageBoxButtons.YesNoCancel,
                    MessageBoxIcon.Question);
                if (result == DialogResult.Yes)
                {
                    using var form = new SetMasterPasswordForm();
                    form.ShowDialog(this);
                }
                else if (result == DialogResult.No)
                {
                    MasterPasswordManager.RemoveMasterPassword();
                }
            }
            else
            {
                using var form = new SetMasterPasswordForm();
                form.ShowDialog(this);
            }
            // Reading IsConfigured after the dialogs also covers the case where the set form was
            // closed without setting anything.
            btnMasterPassword.Text = MasterPasswordManager.IsConfigured ? "Đổi / Xóa Master Password..." : "Đặt Master Password cho mật khẩu...";
        };
        page.Controls.Add(btnMasterPassword);

        page.Controls.Add(Lbl("Tự động khóa Trình quản lý mật khẩu sau (phút không hoạt động, 0 = tắt):", 316));
        // The range 0 to 240 matches the clamp in LoadFromSettings; the label marks 0 as off.
        _passwordAutoLockMinutes = new NumericUpDown { Left = 16, Top = 336, Width = 120, Minimum = 0, Maximum = 240 };
        page.Controls.Add(_passwordAutoLockMinutes);

        page.Controls.Add(Lbl("Danh sách domain chặn quảng cáo/tracker tùy chỉnh (mỗi dòng 1 domain, vd: ads.example.com):", 372));
        // Filled from AdBlocker.GetCustomRulesText on load, but SaveToSettings never reads this
        // box; only the button below sends its text to AdBlocker.
        _customAdBlockRulesBox = new TextBox { Left = 16, Top = 392, Width = 560, Height = 90, Multiline = true, ScrollBars = ScrollBars.Vertical };
        page.Controls.Add(_customAdBlockRulesBox);

        var saveCustomRulesButton = new Button { Text = "Lưu danh sách chặn tùy chỉnh", Left = 16, Top = 488, Width = 220 };
        saveCustomRulesButton.Click += (_, _) =>
        {
            // The raw text is passed as is; splitting it into domains is up to AdBlocker.
            AdBlocker.SetCustomRulesText(_customAdBlockRulesBox.Text);
            MessageBox.Show(this, "Đã lưu và áp dụng ngay danh sách chặn tùy chỉnh.", "BrowserPro");
        };
        page.Controls.Add(saveCustomRulesButton);

        return page;
    }

    private TabPage BuildAdvancedTab()
    {
        var page = new TabPage("Hiệu năng") { AutoScroll = true };

        page.Controls.Add(Lbl("Tự động \"ngủ\" tab không dùng sau (phút, 0 = tắt tính năng):", 16));
        _tabDiscardMinutes = new NumericUpDown { Left = 16, Top = 36, Width = 120, Minimum = 0, Maximum = 240 };
        page.Controls.Add(_tabDiscardMinutes);

        page.Controls.Add(Lbl("Cảnh báo khi số tab vượt quá:", 76));
        // Minimum is 3, so a stored threshold below 3 shows as 3 and is saved back as 3 if the
        // dialog is saved.
        _manyTabsThreshold = new NumericUpDown { Left = 16, Top = 96, Width = 120, Minimum = 3, Maximum = 100 };
        page.Controls.Add(_manyTabsThreshold);

        page.Controls.Add(Lbl("Hỏi xác nhận khi đóng cửa sổ có từ N tab trở lên (0 = không hỏi):", 136));
        _confirmCloseThreshold = new NumericUpDown { Left = 16, Top = 156, Width = 120, Minimum = 0, Maximum = 100 };
        page.Controls.Add(_confirmCloseThreshold);

        page.Controls.Add(Lbl("Tự động lưu phiên làm việc mỗi (phút, 0 = tắt — phòng mất điện/crash):", 196));
        _autoSaveSessionMinutes = new NumericUpDown { Left = 16, Top = 216, Width = 120, Minimum = 0, Maximum = 60 };
        page.Controls.Add(_autoSaveSessionMinutes);

        page.Controls.Add(Lbl("Tự động mở file sau khi tải xong với các phần mở rộng sau (phân tách bằng dấu phẩy, vd: pdf,jpg):", 256));
        // Comma-separated list; SaveToSettings trims entries and strips leading dots.
        _autoOpenExtensionsBox = new TextBox { Left = 16, Top = 276, Width = 400 };
        page.Controls.Add(_autoOpenExtensionsBox);

        return page;
    }

    private TabPage BuildDataTab()
    {
        var page = new TabPage("Dữ liệu");

        var exportButton = new Button { Text = "Xuất bookmark ra HTML...", Left = 16, Top = 16, Width = 260 };
        var importButton = new Button { Text = "Nhập bookmark từ HTML...", Left = 288, Top = 16, Width = 260 };
        exportButton.Click += (_, _) => ExportBookmarks();
        importButton.Click += (_, _) => ImportBookmarks();
        page.Controls.Add(exportButton);
        page.Controls.Add(importButton);

        var exportPwButton = new Button { Text = "Xuất mật khẩu (mã hóa)...", Left = 16, Top = 56, Width = 260 };
        var importPwButton = new Button { Text = "Nhập mật khẩu...", Left = 288, Top = 56, Width = 260 };
        exportPwButton.Click += (_, _) => ExportPasswords();
        importPwButton.Click += (_, _) => ImportPasswords();
        page.Controls.Add(exportPwButton);
        page.Controls.Add(importPwButton);

        var exportSettingsButton = new Button { Text = "Xuất toàn bộ cài đặt...", Left = 16, Top = 96, Width = 260 };
        var importSettingsButton = new Button { Text = "Nhập cài đặt từ file...", Left = 288, Top = 96, Width = 260 };
        // SaveToSettings is not called first, so edits still only in this form's controls have not
        // reached SettingsManager.Current when ExportTo runs.
        exportSettingsButton.Click += (_, _) =>
        {
            using var dialog = new SaveFileDialog { Filter = "JSON (*.json)|*.json", FileName = "browserpro-settings.json" };
            if (dialog.ShowDialog(this) != DialogResult.OK) return;
            // Write errors are caught and shown as a message, leaving the settings dialog open.
            try
            {
                SettingsManager.ExportTo(dialog.FileName);
                MessageBox.Show(this, "Đã xuất cài đặt.", "BrowserPro");
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Lỗi: " + ex.Message, "BrowserPro");
            }
        };
        importSettingsButton.Click += (_, _) =>
        {
            using var dialog = new OpenFileDialog { Filter = "JSON (*.json)|*.json" };
            if (dialog.ShowDialog(this) != DialogResult.OK) return;
            // ImportFrom reports success as a bool. On success the controls are reloaded, which
            // replaces any unsaved edits in the form.
            if (SettingsManager.ImportFrom(dialog.FileName))
            {
                MessageBox.Show(this, "Đã nhập cài đặt. Khởi động lại BrowserPro để áp dụng đầy đủ.", "BrowserPro");
                LoadFromSettings();
            }
            else
            {
                MessageBox.Show(this, "File không hợp lệ.", "BrowserPro");
            }
        };
        page.Controls.Add(exportSettingsButton);
        page.Controls.Add(importSettingsButton);

        var clearDataButton = new Button { Text = "Xóa dữ liệu duyệt web...", Left = 16, Top = 136, Width = 260 };
        // Works only when this dialog's Owner is a MainForm; otherwise the null-conditional call
        // does nothing.
        clearDataButton.Click += (_, _) => (Owner as MainForm)?.OpenClearBrowsingData();
        page.Controls.Add(clearDataButton);

        var errorLogButton = new Button { Text = "Xem nhật ký lỗi...", Left = 288, Top = 136, Width = 260 };
        errorLogButton.Click += (_, _) => new ErrorLogForm().ShowDialog(this);
        page.Controls.Add(errorLogButton);

        page.Controls.Add(Lbl("Sao lưu tổng hợp (cài đặt + bookmark + lịch sử + mật khẩu — chỉ khôi phục được trên đúng máy này):", 172));
        var fullBackupButton = new Button { Text = "Sao lưu toàn bộ (.zip)...", Left = 16, Top = 192, Width = 260 };
        var fullRestoreButton = new Button { Text = "Khôi phục từ file sao lưu...", Left = 288, Top = 192, Width = 260 };
        fullBackupButton.Click += (_, _) => CreateFullBackup();
        fullRestoreButton.Click += (_, _) => RestoreFullBackup();
        page.Controls.Add(fullBackupButton);
        page.Controls.Add(fullRestoreButton);

        page.Controls.Add(Lbl("Xuất dữ liệu (không gồm mật khẩu) ra 1 file JSON dễ đọc bằng mắt thường:", 228));
        var humanReadableButton = new Button { Text = "Xuất dữ liệu ra JSON dễ đọc...", Left = 16, Top = 248, Width = 260 };
        humanReadableButton.Click += (_, _) =>
        {
            // The suggested file name includes today's date as year, month and day digits.
            using var dialog = new SaveFileDialog { Filter = "JSON (*.json)|*.json", FileName = $"browserpro-data-{DateTime.Now:yyyyMMdd}.json" };
            if (dialog.ShowDialog(this) != DialogResult.OK) return;
            try
            {
                BackupManager.ExportHumanReadableJson(dialog.FileName);
                MessageBox.Show(this, "Đã xuất dữ liệu.", "BrowserPro");
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Lỗi: " + ex.Message, "BrowserPro");
            }
        };
        page.Controls.Add(humanReadableButton);

        return page;
    }

    private void CreateFullBackup()
    {
        // The suggested archive name carries the current date in the same year-month-day form as
        // the JSON export.
        using var dialog = new SaveFileDialog { Filter = "BrowserPro Backup (*.zip)|*.zip", FileName = $"browserpro-backup-{DateTime.Now:yyyyMMdd}.zip" };
        if (dialog.ShowDialog(this) != DialogResult.OK) return;
        try
        {
            BackupManager.CreateFullBackup(dialog.FileName);
            MessageBox.Show(this, "Đã tạo file sao lưu.", "BrowserPro");
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, "Lỗi: " + ex.Message, "BrowserPro");
        }
    }

    private void RestoreFullBackup()
    {
        using var dialog = new OpenFileDialog { Filter = "BrowserPro Backup (*.zip)|*.zip" };
        if (dialog.ShowDialog(this) != DialogResult.OK) return;
        // The file is chosen first, then the overwrite is confirmed; any answer other than Yes
        // stops before anything is restored.
        if (MessageBox.Show(this, "Khôi phục sẽ GHI ĐÈ cài đặt/bookmark/lịch sử/mật khẩu hiện tại bằng dữ liệu trong file sao lưu. Tiếp tục?", "Xác nhận", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) return;
        try
        {
            // After the restore the controls are refreshed from SettingsManager.Current. The
            // success message shows only if both calls complete; otherwise the catch shows the
            // error.
            BackupManager.RestoreFullBackup(dialog.FileName);
            LoadFromSettings();
            MessageBox.Show(this, "Đã khôi phục. Khởi động lại BrowserPro để áp dụng đầy đủ.", "BrowserPro");
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, "Lỗi khôi phục: " + ex.Message, "BrowserPro");
        }
    }

    private void BrowseDownloadFolder()
    {
        // The picker opens at the folder currently typed in the box, and the box changes only on
        // OK.
        using var dialog = new FolderBrowserDialog { SelectedPath = _downloadFolderBox.Text };
        if (dialog.ShowDialog(this) == DialogResult.OK)
            _downloadFolderBox.Text = dialog.SelectedPath;
    }

    private void ExportBookmarks()
    {
        using var dialog = new SaveFileDialog { Filter = "Bookmark HTML (*.html)|*.html", FileName = "bookmarks.html" };
        if (dialog.ShowDialog(this) != DialogResult.OK) return;
        try
        {
            BookmarkImportExport.ExportToFile(dialog.FileName);
            MessageBox.Show(this, "Đã xuất bookmark.", "BrowserPro");
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, "Lỗi: " + ex.Message, "BrowserPro");
        }
    }

    private void ImportBookmarks()
    {
        using var dialog = new OpenFileDialog { Filter = "Bookmark HTML (*.html;*.htm)|*.html;*.htm|Tất cả file (*.*)|*.*" };
        if (dialog.ShowDialog(this) != DialogResult.OK) return;
        try
        {
            // ImportFromFile returns the number of bookmarks it added, which is shown to the user.
            var count = BookmarkImportExport.ImportFromFile(dialog.FileName);
            MessageBox.Show(this, $"Đã nhập {count} bookmark mới.", "BrowserPro");
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, "Lỗi: " + ex.Message, "BrowserPro");
        }
    }

    private void ExportPasswords()
    {
        // The password manager must be unlocked first; if EnsureUnlocked returns false, the method
        // stops before asking anything else.
        if (!MasterPasswordPromptForm.EnsureUnlocked(this)) return;
        var password = InputDialog.Show(this, "Xuất mật khẩu", "Đặt mật khẩu để mã hóa file xuất (nhớ để nhập lại sau):", "", isPassword: true);
        // A null or empty result stops before any file dialog, so no export is written with an
        // empty password.
        if (string.IsNullOrEmpty(password)) return;

        using var dialog = new SaveFileDialog { Filter = "BrowserPro Password Export (*.bpwx)|*.bpwx", FileName = "passwords-export.bpwx" };
        if (dialog.ShowDialog(this) != DialogResult.OK) return;
        try
        {
            PasswordManager.ExportPortable(dialog.FileName, password);
            MessageBox.Show(this, "Đã xuất mật khẩu (đã mã hóa).", "BrowserPro");
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, "Lỗi: " + ex.Message, "BrowserPro");
        }
    }

    private void ImportPasswords()
    {
        // Unlike export, import asks for the file first and the password second.
        if (!MasterPasswordPromptForm.EnsureUnlocked(this)) return;
        using var dialog = new OpenFileDialog { Filter = "BrowserPro Password Export (*.bpwx)|*.bpwx|Tất cả file (*.*)|*.*" };
        if (dialog.ShowDialog(this) != DialogResult.OK) return;
        var password = InputDialog.Show(this, "Nhập mật khẩu", "Nhập mật khẩu đã dùng lúc xuất file:", "", isPassword: true);
        if (string.IsNullOrEmpty(password)) return;
        // ImportPortable signals a wrong password or bad file with a negative count instead of an
        // exception; zero or more is the number imported.
        var count = PasswordManager.ImportPortable(dialog.FileName, password);
        if (count < 0) MessageBox.Show(this, "Sai mật khẩu hoặc file không hợp lệ.", "BrowserPro");
        else MessageBox.Show(this, $"Đã nhập {count} mật khẩu.", "BrowserPro");
    }

    private void LoadFromSettings()
    {
        // Copies each setting into its control. This also runs after a settings import or a backup
        // restore, overwriting anything the user had changed in the form.
        var s = SettingsManager.Current;
        _homePageBox.Text = s.HomePage;
        // One URL per line in the box; SaveToSettings splits it back on line breaks.
        _extraHomePagesBox.Text = string.Join(Environment.NewLine, s.ExtraHomePages);
        // Enum values become combo indices directly, so a value outside the item count would make
        // SelectedIndex throw.
        _searchEngineCombo.SelectedIndex = (int)s.DefaultSearchEngine;
        _languageCombo.SelectedIndex = (int)s.Language;
        _downloadFolderBox.Text = s.DownloadFolder;
        _restoreSessionCheck.Checked = s.RestoreSessionOnStartup;
        _bookmarksBarCheck.Checked = s.ShowBookmarksBar;
        _blockPopupsCheck.Checked = s.BlockPopups;
        _activeCustomEngineName = s.ActiveCustomSearchEngineName;
        // Fills the engine list and the active-engine label from the name loaded just above.
        RefreshCustomEnginesList();

        _themeCombo.SelectedIndex = (int)s.Theme;
        _accentColorArgb = s.AccentColorArgb;
        _accentPreview.BackColor = Color.FromArgb(_accentColorArgb);
        // The stored scale snaps to one of three sizes: 0.85 gives Small (0), 1.2 gives Large (2),
        // and anything strictly between 0.9 and 1.15, such as 1.1, gives Medium (1). Saving Medium
        // then writes 1.0, so 1.1 becomes 1.0.
        _uiFontSizeCombo.SelectedIndex = s.UiFontScale <= 0.9f ? 0 : (s.UiFontScale >= 1.15f ? 2 : 1);
        _compactTabsCheck.Checked = s.CompactTabs;
        _showHomeCheck.Checked = s.ShowHomeButton;
        _showDownloadsCheck.Checked = s.ShowDownloadsButton;
        _showAutofillCheck.Checked = s.ShowAutofillButton;
        _showStatusBarCheck.Checked = s.ShowStatusBar;
        _showSpeedDialSearchCheck.Checked = s.ShowSpeedDialSearchBox;
        _newTabBgPath = s.NewTabBackgroundImagePath;
        _newTabBgLabel.Text = string.IsNullOrWhiteSpace(_newTabBgPath) ? "(Không có)" : Path.GetFileName(_newTabBgPath);
        // NumericUpDown.Value throws when assigned outside Minimum..Maximum, so each stored number
        // is first clamped to its control's range; a stored tile count of 80 shows as 60.
        _speedDialTileCount.Value = Math.Clamp(s.SpeedDialTileCount, 0, 60);
        _showRecentInSpeedDialCheck.Checked = s.ShowRecentInSpeedDial;

        _adBlockCheck.Checked = s.AdBlockEnabled;
        _safeBrowsingCheck.Checked = s.SafeBrowsingEnabled;
        _httpsOnlyCheck.Checked = s.HttpsOnlyMode;
        _blockImagesCheck.Checked = s.BlockImages;
        _askPermissionsCheck.Checked = s.AskBeforeSitePermissions;
        // Null strings become empty text; SaveToSettings turns blank text back into null.
        _userAgentBox.Text = s.UserAgentOverride ?? "";
        _proxyBox.Text = s.ProxyServer ?? "";
        _passwordAutoLockMinutes.Value = Math.Clamp(s.PasswordAutoLockMinutes, 0, 240);
        // Custom rules come from AdBlocker, not from the settings object.
        _customAdBlockRulesBox.Text = AdBlocker.GetCustomRulesText();

        _tabDiscardMinutes.Value = Math.Clamp(s.TabDiscardAfterMinutes, 0, 240);
        _manyTabsThreshold.Value = Math.Clamp(s.ManyTabsWarningThreshold, 3, 100);
        _confirmCloseThreshold.Value = Math.Clamp(s.ConfirmCloseTabThreshold, 0, 100);
        _autoSaveSessionMinutes.Value = Math.Clamp(s.AutoSaveSessionMinutes, 0, 60);
        // Extensions are shown comma-joined, so ["pdf", "jpg"] appears as "pdf,jpg".
        _autoOpenExtensionsBox.Text = string.Join(",", s.AutoOpenExtensions);
    }

    private void SaveToSettings()
    {
        var s = SettingsManager.Current;
        var home = _homePageBox.Text.Trim();
        if (!home.StartsWith("http://", StringComparison.OrdinalIgnoreCase) && !home.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            home = "https://" + home;
        s.HomePage = home;
        // Splitting on both CR and LF with RemoveEmptyEntries handles Windows line breaks, and
        // lines that are empty after trimming are dropped: "a.com\r\n   \r\nb.com " gives
        // ["a.com", "b.com"]. These entries get no scheme added.
        s.ExtraHomePages = _extraHomePagesBox.Text
            .Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(u => u.Trim())
            .Where(u => u.Length > 0)
            .ToList();
        // Inverse of the index casts in LoadFromSettings, so the combo order must keep matching
        // the enums.
        s.DefaultSearchEngine = (SearchEngine)_searchEngineCombo.SelectedIndex;
        s.Language = (UiLanguage)_languageCombo.SelectedIndex;
        // A blank folder box keeps the previous folder instead of storing empty text.
        s.DownloadFolder = string.IsNullOrWhiteSpace(_downloadFolderBox.Text) ? s.DownloadFolder : _downloadFolderBox.Text;
        s.RestoreSessionOnStartup = _restoreSessionCheck.Checked;
        s.ShowBookmarksBar = _bookmarksBarCheck.Checked;
        s.BlockPopups = _blockPopupsCheck.Checked;
        // The pending default engine name is written here; the engine list itself was already
        // changed in place.
        s.ActiveCustomSearchEngineName = _activeCustomEngineName;

        s.Theme = (AppTheme)_themeCombo.SelectedIndex;
        s.AccentColorArgb = _accentColorArgb;
        // Index 0 gives 0.85, index 2 gives 1.2, and any other index gives 1.0.
        s.UiFontScale = _uiFontSizeCombo.SelectedIndex == 0 ? 0.85f : (_uiFontSizeCombo.SelectedIndex == 2 ? 1.2f : 1.0f);
        s.CompactTabs = _compactTabsCheck.Checked;
        s.ShowHomeButton = _showHomeCheck.Checked;
        s.ShowDownloadsButton = _showDownloadsCheck.Checked;
        s.ShowAutofillButton = _showAutofillCheck.Checked;
        s.ShowStatusBar = _showStatusBarCheck.Checked;
        s.ShowSpeedDialSearchBox = _showSpeedDialSearchCheck.Checked;
        s.NewTabBackgroundImagePath = _newTabBgPath;
        // NumericUpDown.Value is a decimal; these controls set no decimal places, so the int cast
        // keeps the number shown.
        s.SpeedDialTileCount = (int)_speedDialTileCount.Value;
        s.ShowRecentInSpeedDial = _showRecentInSpeedDialCheck.Checked;

        s.AdBlockEnabled = _adBlockCheck.Checked;
        s.SafeBrowsingEnabled = _safeBrowsingCheck.Checked;
        s.HttpsOnlyMode = _httpsOnlyCheck.Checked;
        s.BlockImages = _blockImagesCheck.Checked;
        s.AskBeforeSitePermissions = _askPermissionsCheck.Checked;
        // Blank text means no override and stores null; otherwise the trimmed text is stored. The
        // proxy line below follows the same rule.
        s.UserAgentOverride = string.IsNullOrWhiteSpace(_userAgentBox.Text) ? null : _userAgentBox.Text.Trim();
        s.ProxyServer = string.IsNullOrWhiteSpace(_proxyBox.Text) ? null : _proxyBox.Text.Trim();
        s.PasswordAutoLockMinutes = (int)_passwordAutoLockMinutes.Value;

        s.TabDiscardAfterMinutes = (int)_tabDiscardMinutes.Value;
        s.ManyTabsWarningThreshold = (int)_manyTabsThreshold.Value;
        s.ConfirmCloseTabThreshold = (int)_confirmCloseThreshold.Value;
        s.AutoSaveSessionMinutes = (int)_autoSaveSessionMinutes.Value;
        // Entries are split on commas, trimmed, stripped of leading dots, and dropped when empty:
        // " .pdf, JPG,," becomes ["pdf", "JPG"], with letter case kept.
        s.AutoOpenExtensions = _autoOpenExtensionsBox.Text
            .Split(',', StringSplitOptions.RemoveEmptyEntries)
            .Select(x => x.Trim().TrimStart('.'))
            .Where(x => x.Length > 0)
            .ToList();

        // Persists everything assigned above, together with the custom engine list changes already
        // made in place.
        SettingsManager.Save();
    }
}
