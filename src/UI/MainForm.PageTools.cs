/*
 * Adds page-level commands to the browser's main window, each acting on the current tab's WebView2
 * or the page control that hosts it. The commands cover saved-credential autofill, password export
 * and import, in-page find, source and developer windows, PDF, HTML and PNG output, full-screen,
 * split view, focus mode, a reader-view HTML builder and Markdown copy. Most commands read
 * CurrentTab and return silently when it or its CoreWebView2 is missing. They talk to the page
 * through script strings whose data is embedded as JSON literals. The find bar, full-screen and
 * focus-mode state live in form fields shared by the toggle and close methods, while split-view
 * state lives on the tab itself.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows.Forms;
using BrowserPro.Core;
using BrowserPro.Models;
using Microsoft.Web.WebView2.WinForms;
using Microsoft.Web.WebView2.Core;

namespace BrowserPro.UI;

public partial class MainForm : Form
{
	/// <summary>
	/// Credentials are looked up by host only, so the port, path and scheme of the current page
	/// play no part in matching. Being async void, only the awaited script call is guarded; the
	/// steps before it run synchronously on the UI thread.
	/// </summary>
	private async void AutofillCurrentPage()
	{
		if (!MasterPasswordPromptForm.EnsureUnlocked(this))
		{
			return;
		}

		var tab = CurrentTab;
		var uri = tab?.WebView.Source;
		if (tab?.WebView.CoreWebView2 is null || uri is null)
		{
			MessageBox.Show(this, "Chưa có trang nào được mở.", "BrowserPro", MessageBoxButtons.OK, MessageBoxIcon.Information);
			return;
		}

		var matches = PasswordManager.FindForSite(uri.Host);
		if (matches.Count == 0)
		{
			MessageBox.Show(this, "Không có mật khẩu nào được lưu cho trang này.\nBạn có thể thêm ở mục \"Mật khẩu đã lưu\".", "BrowserPro", MessageBoxButtons.OK, MessageBoxIcon.Information);
			return;
		}

		// With one match it is used directly. With several, the user types a username that is
		// compared case-insensitively; an empty or unmatched entry falls back to the first match,
		// and only Cancel (null) aborts.
		var chosen = matches[0];
		if (matches.Count > 1)
		{
			var picked = InputDialog.Show(this, "Chọn tài khoản", $"Có {matches.Count} tài khoản được lưu cho trang này.\nNhập tên đăng nhập cần điền:", matches[0].Username);
			if (picked is null)
			{
				return;
			}

			chosen = matches.FirstOrDefault(m => string.Equals(m.Username, picked, StringComparison.OrdinalIgnoreCase)) ?? matches[0];
		}

		// A null result means the stored entry could not be decrypted here, so nothing is sent to
		// the page.
		var password = PasswordManager.TryDecrypt(chosen);
		if (password is null)
		{
			MessageBox.Show(this, "Không thể giải mã mật khẩu đã lưu trên máy này.", "BrowserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
			return;
		}

		// The script takes the first element matching each selector list in priority order, so a
		// page without a password field only gets the username filled. It writes through the
		// native HTMLInputElement value setter and then raises bubbling input and change events,
		// so script-managed inputs see the new value. Both values are inserted as JSON string
		// literals, so quotes or backslashes in them stay inside the string.
		var script =
			@"
(function() {
    var userSel = ['input[autocomplete=username]','input[type=email]','input[type=text][name*=user]','input[type=text][id*=user]','input[type=text]'];
    var passSel = ['input[type=password]'];
    function findFirst(selectors) {
        for (var i = 0; i < selectors.length; i++) {
            var el = document.querySelector(selectors[i]);
            if (el) return el;
        }
        return null;
    }
    var userEl = findFirst(userSel);
    var passEl = findFirst(passSel);
    function setVal(el, val) {
        if (!el) return;
        var proto = window.HTMLInputElement.prototype;
        var setter = Object.getOwnPropertyDescriptor(proto, 'value').set;
        setter.call(el, val);
        el.dispatchEvent(new Event('input', { bubbles: true }));
        el.dispatchEvent(new Event('change', { bubbles: true }));
    }
    setVal(userEl, __USER_JSON__);
    setVal(passEl, __PASS_JSON__);
})();"
				.Replace("__USER_JSON__", System.Text.Json.JsonSerializer.Serialize(chosen.Username))
				.Replace("__PASS_JSON__", System.Text.Json.JsonSerializer.Serialize(password));

		// Only failures of the script call itself are reported; a page where no field matched
		// finishes without any message.
		try
		{
			await tab.WebView.CoreWebView2.ExecuteScriptAsync(script);
		}
		catch (Exception ex)
		{
			MessageBox.Show(this, "Không thể điền tự động: " + ex.Message, "BrowserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
	}

	/// <summary>
	/// The export password is asked for before the file is chosen, and an empty or cancelled entry
	/// ends the command. ExportPortable receives that password rather than the master password.
	/// </summary>
	private void ExportPasswords()
	{
		if (!MasterPasswordPromptForm.EnsureUnlocked(this))
		{
			return;
		}

		string? exportPass = InputDialog.Show(
			this, "Xuất mật khẩu",
			"Đặt mật khẩu để mã hóa file xuất (nhớ để nhập lại sau):",
			string.Empty, isPassword: true);
		if (string.IsNullOrEmpty(exportPass))
		{
			return;
		}

		using var dlg = new SaveFileDialog
		{
			Filter = "BrowserPro Password Export (*.bpwx)|*.bpwx",
			FileName = "passwords-export.bpwx"
		};
		if (dlg.ShowDialog(this) != DialogResult.OK)
		{
			return;
		}
		try
		{
			PasswordManager.ExportPortable(dlg.FileName, exportPass);
			MessageBox.Show(this, "Đã xuất mật khẩu (đã mã hóa).", "BrowserPro");
		}
		catch (Exception ex)
		{
			MessageBox.Show(this, "Lỗi: " + ex.Message, "BrowserPro");
		}
	}

	/// <summary>
	/// Unlike export, the file is chosen first and the password second; both must be supplied to
	/// continue.
	/// </summary>
	private void ImportPasswords()
	{
		if (!MasterPasswordPromptForm.EnsureUnlocked(this))
		{
			return;
		}

		using var dlg = new OpenFileDialog
		{
			Filter = "BrowserPro Password Export (*.bpwx)|*.bpwx|Tất cả file (*.*)|*.*"
		};
		if (dlg.ShowDialog(this) != DialogResult.OK)
		{
			return;
		}

		string? importPass = InputDialog.Show(
			this, "Nhập mật khẩu",
			"Nhập mật khẩu đã dùng lúc xuất file:",
			string.Empty, isPassword: true);
		if (string.IsNullOrEmpty(importPass))
		{
			return;
		}

		// A negative count signals a wrong password or an unreadable file, while zero is a
		// successful import of no entries.
		int count = PasswordManager.ImportPortable(dlg.FileName, importPass);
		if (count < 0)
		{
			MessageBox.Show(this, "Sai mật khẩu hoặc file không hợp lệ.", "BrowserPro");
			return;
		}

		MessageBox.Show(this, $"Đã nhập {count} mật khẩu.", "BrowserPro");
	}

	/// <summary>
	/// Pressing the toggle on the tab that owns the open bar closes it. Otherwise any bar on
	/// another tab is closed first, so at most one find bar exists at a time.
	/// </summary>
	private void ToggleFindBar()
	{
		var tab = CurrentTab;
		if (tab is null)
		{
			return;
		}

		if (_activeFindBar is not null && ReferenceEquals(_activeFindBarTab, tab))
		{
			CloseFindBar();
			return;
		}

		CloseFindBar();

		var bar = new FindBarPanel();
		// The handler captures this tab, so searches keep targeting the tab the bar was opened on
		// even after switching tabs.
		bar.FindRequested += (query, backwards) => RunFindInPage(tab, query, backwards);
		bar.CloseRequested += CloseFindBar;

		tab.Page.Controls.Add(bar);
		bar.BringToFront();
		_activeFindBar = bar;
		_activeFindBarTab = tab;
		bar.SearchBox.Focus();
	}

	/// <summary>
	/// The bar is removed from the tab it was added to, which may differ from the current tab,
	/// before it is disposed and both fields are cleared. Focus then returns to the current tab's
	/// view.
	/// </summary>
	private void CloseFindBar()
	{
		if (_activeFindBar is null)
		{
			return;
		}

		_activeFindBarTab?.Page.Controls.Remove(_activeFindBar);
		_activeFindBar.Dispose();
		_activeFindBar = null;
		_activeFindBarTab = null;
		CurrentTab?.WebView.Focus();
	}

	/// <summary>
	/// The window.find arguments are: not case-sensitive, direction from backwards, wrap around, no
	/// whole-word match, search in frames, no dialog. The query is serialized as a JSON string
	/// literal, so quotes in it cannot end the script string.
	/// </summary>
	private async void RunFindInPage(BrowserTab tab, string query, bool backwards)
	{
		var core = tab.WebView.CoreWebView2;
		if (core is null || string.IsNullOrEmpty(query))
		{
			return;
		}

		var queryLiteral = JsonSerializer.Serialize(query);
		var script = $"window.find({queryLiteral}, false, {(backwards ? "true" : "false")}, true, false, true, false);";
		try
		{
			await core.ExecuteScriptAsync(script);
		}
		catch
		{
			// Trang chưa sẵn sàng — bỏ qua.
		}
	}

	/// <summary>
	/// Discarded tabs and tabs whose core is not yet created are skipped, because the source window
	/// works on a live CoreWebView2.
	/// </summary>
	private void ViewSourceCurrentTab()
	{
		var tab = CurrentTab;
		if (tab is null || tab.IsDiscarded || tab.WebView.CoreWebView2 is null)
		{
			return;
		}

		new ViewSourceProForm(tab, OpenInNewTab).Show(this);
	}

	private void OpenNativeViewSourceCurrentTab()
	{
		var uri = CurrentTab?.WebView.Source;
		if (uri is null)
		{
			return;
		}

		// The current Source is prefixed with the view-source scheme and opened as a new tab,
		// leaving the current page untouched.
		OpenInNewTab($"view-source:{uri}");
	}

	private void OpenDeveloperCenter()
	{
		var tab = CurrentTab;
		if (tab is null || tab.IsDiscarded || tab.WebView.CoreWebView2 is null)
		{
			return;
		}

		new DeveloperCenterForm(tab, OpenInNewTab).Show(this);
	}

	private void OpenDebugLab()
	{
		var tab = CurrentTab;
		if (tab is null || tab.IsDiscarded || tab.WebView.CoreWebView2 is null)
		{
			return;
		}

		new DebugLabForm(tab).Show(this);
	}

	/// <summary>
	/// The status text is set before the await so it shows while the PDF is generated. On success
	/// the file is opened through the shell with UseShellExecute, which lets a data file open in
	/// its default application.
	/// </summary>
	private async void PrintCurrentTab()
	{
		var core = CurrentTab?.WebView.CoreWebView2;
		if (core is null)
		{
			return;
		}

		using var dlg = new SaveFileDialog
		{
			Filter = "PDF (*.pdf)|*.pdf",
			FileName = "trang-in.pdf"
		};
		if (dlg.ShowDialog(this) != DialogResult.OK)
		{
			return;
		}

		statusLabel.Text = "Đang xuất PDF...";
		try
		{
			bool ok = await core.PrintToPdfAsync(dlg.FileName);
			statusLabel.Text = ok ? "Đã lưu PDF." : "Xuất PDF thất bại.";
			if (ok)
			{
				System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(dlg.FileName) { UseShellExecute = true });
			}
		}
		catch (Exception ex)
		{
			MessageBox.Show(this, "Không in được: " + ex.Message, "BrowserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
	}

	private async void SaveCurrentPage()
	{
		var core = CurrentTab?.WebView.CoreWebView2;
		if (core is null)
		{
			return;
		}

		using var dlg = new SaveFileDialog
		{
			Filter = "Trang HTML (*.html)|*.html",
			FileName = SuggestFileNameFromTitle(core.DocumentTitle)
		};
		if (dlg.ShowDialog(this) != DialogResult.OK)
		{
			return;
		}

		try
		{
			// ExecuteScriptAsync returns its result JSON-encoded, so outerHTML arrives as a quoted
			// string that must be deserialized; a null result becomes an empty file. What gets
			// saved is the live DOM only, without external resources.
			var html = System.Text.Json.JsonSerializer.Deserialize<string>(
				await core.ExecuteScriptAsync("document.documentElement.outerHTML")) ?? "";
			await File.WriteAllTextAsync(dlg.FileName, html);
			statusLabel.Text = "Đã lưu trang.";
		}
		catch (Exception ex)
		{
			MessageBox.Show(this, "Không lưu được trang: " + ex.Message, "BrowserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
	}

	/// <summary>
	/// Returns a Task, unlike the other commands, so callers can await it. File.Create overwrites
	/// an existing file of the same name before the preview image is written into the stream.
	/// </summary>
	private async Task CaptureScreenshotAsync(BrowserTab tab)
	{
		var core = tab.WebView.CoreWebView2;
		if (core is null)
		{
			return;
		}

		using var dlg = new SaveFileDialog
		{
			Filter = "PNG (*.png)|*.png",
			FileName = "screenshot.png"
		};
		if (dlg.ShowDialog(this) != DialogResult.OK)
		{
			return;
		}

		try
		{
			using var stream = File.Create(dlg.FileName);
			await core.CapturePreviewAsync(CoreWebView2CapturePreviewImageFormat.Png, stream);
			statusLabel.Text = "Đã lưu ảnh chụp trang.";
			ToastNotification.Show("Đã chụp ảnh trang", Path.GetFileName(dlg.FileName));
		}
		catch (Exception ex)
		{
			MessageBox.Show(this, "Không chụp được ảnh trang: " + ex.Message, "BrowserPro", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
	}

	/// <summary>
	/// Every character that is not a letter, digit, space or hyphen becomes an underscore, then
	/// edge spaces are trimmed. For example, "Tin: A/B?" becomes "Tin_ A_B_.html", and a blank or
	/// all-space title gives "trang.html".
	/// </summary>
	private static string SuggestFileNameFromTitle(string title)
	{
		var cleaned = new string(title.Select(c => char.IsLetterOrDigit(c) || c == ' ' || c == '-' ? c : '_').ToArray()).Trim();
		if (cleaned.Length == 0)
		{
			cleaned = "trang";
		}
		return cleaned + ".html";
	}

	private void ToggleFullScreen()
	{
		if (!_isFullScreen)
		{
			_preFullScreenState = WindowState;
			_preFullScreenBorder = FormBorderStyle;

			// Đặt Normal trước khi đổi viền — nhảy thẳng từ Maximized→None
			// làm cửa sổ bung ra nửa trên màn hình.
			WindowState = FormWindowState.Normal;
			FormBorderStyle = FormBorderStyle.None;
			WindowState = FormWindowState.Maximized;

			toolbarPanel.Visible = false;
			bookmarksBar.Visible = false;
			statusStrip.Visible = false;
			leftShortUrlBar.Visible = false;
			_isFullScreen = true;
		}
		else
		{
			// On exit the border is restored before the window state, the reverse of entry order.
			// The toolbar is always shown again, while the optional bars follow the current
			// settings rather than how they looked before.
			FormBorderStyle = _preFullScreenBorder;
			WindowState = _preFullScreenState;

			toolbarPanel.Visible = true;
			bookmarksBar.Visible = SettingsManager.Current.ShowBookmarksBar;
			statusStrip.Visible = SettingsManager.Current.ShowStatusBar;
			leftShortUrlBar.Visible = SettingsManager.Current.ShowShortUrlSidebar;
			_isFullScreen = false;
		}
	}

	/// <summary>
	/// Calling this again on a tab that already has a split closes it. The tab's existing WebView
	/// instance is moved into the left pane, so its page and history are kept. The right pane gets
	/// a new WebView2 and its own address box.
	/// </summary>
	private async void ToggleSplitView()
	{
		var tab = CurrentTab;
		if (tab is null)
		{
			return;
		}

		if (tab.SplitHost is not null)
		{
			CloseSplitView(tab);
			return;
		}

		var url = InputDialog.Show(this, "Split View", "Nhập URL muốn mở cạnh trang hiện tại:", "https://www.google.com");
		if (string.IsNullOrWhiteSpace(url))
		{
			return;
		}

		var existing = tab.WebView;
		tab.Page.Controls.Remove(existing);

		var split = new SplitContainer
		{
			Dock = DockStyle.Fill,
			Orientation = Orientation.Vertical,
			SplitterWidth = 6
		};
		split.Panel1.Controls.Add(existing);

		var rightPanel = new Panel { Dock = DockStyle.Fill };
		var rightToolbar = new Panel { Dock = DockStyle.Top, Height = 30 };
		var previewBar = new TextBox { Dock = DockStyle.Left, Width = 260 };
		var goBtn = new Button { Text = "Đi", Dock = DockStyle.Left, Width = 40 };
		var closeBtn = new Button { Text = "✕ Đóng", Dock = DockStyle.Right, Width = 70 };

		rightToolbar.Controls.Add(previewBar);
		rightToolbar.Controls.Add(goBtn);
		rightToolbar.Controls.Add(closeBtn);

		var previewView = new WebView2 { Dock = DockStyle.Fill };
		rightPanel.Controls.Add(previewView);
		// The toolbar is added after the view because docking runs in reverse z-order, so the
		// toolbar claims the top strip and the view fills what remains.
		rightPanel.Controls.Add(rightToolbar);

		split.Panel2.Controls.Add(rightPanel);
		tab.Page.Controls.Add(split);

		// Gán trường TRƯỚC khi EnsureCoreWebView2Async để đóng split view
		// mặc dù WebView2 ở bên phải chưa kịp khởi tạo vẫn dọn dẹp đúng.
		tab.SplitHost = split;
		tab.SplitWebView = previewView;
		tab.SplitAddressBar = previewBar;

		closeBtn.Click += (s, e) => CloseSplitView(tab);
		// The null-conditional means Go or Enter does nothing until the right view has finished
		// initializing. Both paths resolve the typed text the same way the main address bar does.
		goBtn.Click += (s, e) =>
		{
			try
			{
				previewView.CoreWebView2?.Navigate(ResolveAddressBarInput(previewBar.Text));
			}
			catch
			{
				// Tab bị hủy giữa chừng — bỏ qua.
			}
		};
		previewBar.KeyDown += (s, e) =>
		{
			if (e.KeyCode == Keys.Enter)
			{
				// Suppressing the key press stops Enter from also reaching the text box.
				e.SuppressKeyPress = true;
				try
				{
					previewView.CoreWebView2?.Navigate(ResolveAddressBarInput(previewBar.Text));
				}
				catch
				{
					// Tab bị hủy giữa chừng — bỏ qua.
				}
			}
		};

		try
		{
			// Incognito tabs get the incognito environment, so the preview uses the same kind of
			// profile as the tab beside it.
			var previewEnv = tab.IsIncognito
				? await GetIncognitoEnvironmentAsync()
				: await GetSharedEnvironmentAsync();

			await previewView.EnsureCoreWebView2Async(previewEnv);

			// Người dùng có thể đã đóng form/split (qua nút ✕ hủy WebView2)
			// trong lúc chờ khởi tạo xong.
			if (IsDisposed || previewView.IsDisposed || !ReferenceEquals(tab.SplitWebView, previewView))
			{
				return;
			}

			// The box shows the raw text the user typed, while navigation uses the resolved
			// address.
			previewBar.Text = url;
			previewView.CoreWebView2.Navigate(ResolveAddressBarInput(url));
		}
		catch (Exception ex)
		{
			// Bắt riêng để không sập luồng async void, nhưng VẪN báo
			// lỗi thật cho người dùng thay vì âm thầm nuốt đi.
			if (!IsDisposed)
			{
				ShowWebView2InitError(ex);
			}
		}
	}

	/// <summary>
	/// Returns early when no split exists, so repeated calls are harmless.
	/// </summary>
	private void CloseSplitView(BrowserTab tab)
	{
		if (tab.SplitHost is null)
		{
			return;
		}

		try
		{
			tab.Page.Controls.Remove(tab.SplitHost);
			tab.Page.Controls.Remove(tab.WebView);
			tab.WebView.Dock = DockStyle.Fill;
			// Re-adding the original WebView to the page takes it out of the left pane. This must
			// happen before the container is disposed, because disposing the SplitContainer
			// disposes the controls still inside it.
			tab.Page.Controls.Add(tab.WebView);

			if (tab.SplitWebView is not null && !tab.SplitWebView.IsDisposed)
			{
				tab.SplitWebView.Dispose();
			}
			tab.SplitHost.Dispose();
		}
		catch
		{
			// Bỏ qua lỗi dọn dẹp — ví dụ bên phải chưa khởi tạo xong ObjectDisposedException.
		}
		finally
		{
			// The fields are cleared even when cleanup throws, so the next toggle always opens a
			// fresh split instead of trying to close a broken one.
			tab.SplitHost = null;
			tab.SplitWebView = null;
			tab.SplitAddressBar = null;
		}
	}

	/// <summary>
	/// While focus mode is on, every bar is hidden. Turning it off restores the toolbar
	/// unconditionally and the other bars according to the current settings.
	/// </summary>
	private void ToggleFocusMode()
	{
		_isFocusMode = !_isFocusMode;
		toolbarPanel.Visible = !_isFocusMode;
		bookmarksBar.Visible = !_isFocusMode && SettingsManager.Current.ShowBookmarksBar;
		statusStrip.Visible = !_isFocusMode && SettingsManager.Current.ShowStatusBar;
		leftShortUrlBar.Visible = !_isFocusMode && SettingsManager.Current.ShowShortUrlSidebar;

		if (_isFocusMode)
		{
			// The exit button is created once and reused, so its Resize handler is also subscribed
			// only once.
			_focusExitButton ??= CreateFocusExitButton();
			_focusExitButton.Visible = true;
			_focusExitButton.BringToFront();
			PositionFocusExitButton();
		}
		else if (_focusExitButton is not null)
		{
			_focusExitButton.Visible = false;
		}
	}

	private Button CreateFocusExitButton()
	{
		var btn = new Button
		{
			Text = "🔎 Thoát chế độ tập trung",
			FlatStyle = FlatStyle.Flat,
			AutoSize = true,
			BackColor = ThemeManager.ToolbarBackground,
			ForeColor = ThemeManager.TextColor
		};
		btn.Click += (s, e) => ToggleFocusMode();
		// The button is added to the form itself rather than to a tab, so it stays available
		// across tab switches.
		Controls.Add(btn);
		Resize += (s, e) => { if (_isFocusMode) PositionFocusExitButton(); };
		return btn;
	}

	private void PositionFocusExitButton()
	{
		if (_focusExitButton is null)
		{
			return;
		}
		// Places the button 16 px from the right edge and 12 px from the top. For example, a
		// client width of 1200 and a button width of 200 give x = 984.
		_focusExitButton.Location = new Point(ClientSize.Width - _focusExitButton.Width - 16, 12);
	}

	/// <summary>
	/// Paragraphs are split on blank lines in either CRLF or LF form. Each one is trimmed and
	/// HTML-encoded, and its single newlines become br tags. Reading time uses integer division by
	/// 200 words with a floor of one minute: 450 words gives 2 minutes, and 150 words gives 1.
	/// </summary>
	private static string BuildReaderHtml(string title, string text)
	{
		bool dark = ThemeManager.IsDark;
		string bg = dark ? "#202020" : "#fdfdfb";
		string fg = dark ? "#e6e6e6" : "#222222";

		var paragraphs = text
			.Split(new[] { "\r\n\r\n", "\n\n" }, StringSplitOptions.RemoveEmptyEntries)
			.Select(p => "<p>" + System.Net.WebUtility.HtmlEncode(p.Trim()).Replace("\n", "<br/>") + "</p>");

		int wordCount = text.Split(new[] { ' ', '\t', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries).Length;
		int readingMinutes = Math.Max(1, wordCount / 200);

		// Doubled braces escape the CSS braces inside the interpolated string. The title is
		// HTML-encoded in both places it appears.
		return $@"<!DOCTYPE html><html lang=""vi""><head><meta charset=""utf-8""><title>{System.Net.WebUtility.HtmlEncode(title)}</title>
<style>
body {{ background:{bg}; color:{fg}; font-family: Georgia, 'Times New Roman', serif; max-width:720px; margin:40px auto; padding:0 24px; line-height:1.7; font-size:18px; }}
h1 {{ font-family: Segoe UI, Arial, sans-serif; font-size:28px; }}
.meta {{ opacity:.6; font-family: Segoe UI, Arial, sans-serif; font-size:13px; margin-bottom:24px; }}
</style></head>
<body><h1>{System.Net.WebUtility.HtmlEncode(title)}</h1>
<div class=""meta"">Chế độ đọc BrowserPro — khoảng {readingMinutes} phút đọc ({wordCount} từ)</div>
{string.Join("\n", paragraphs)}
</body></html>";
	}

	private async void CopyPageAsMarkdown()
	{
		var core = CurrentTab?.WebView.CoreWebView2;
		if (core is null)
		{
			return;
		}

		try
		{
			// The page script returns a JSON string, which ExecuteScriptAsync wraps as a JSON
			// literal once more. One Deserialize call therefore yields the inner JSON text, which
			// JsonDocument then parses. The text comes from the first article element, or from the
			// body when there is none.
			var raw = System.Text.Json.JsonSerializer.Deserialize<string>(
				await core.ExecuteScriptAsync(
					@"
(function() {
    var text = (document.querySelector('article') || document.body).innerText;
    return JSON.stringify({ title: document.title, url: location.href, text: text });
})();"))
				?? "{}";

			using var doc = System.Text.Json.JsonDocument.Parse(raw);
			string title = doc.RootElement.TryGetProperty("title", out var t) ? t.GetString() ?? "" : "";
			string url = doc.RootElement.TryGetProperty("url", out var u) ? u.GetString() ?? "" : "";
			string text = doc.RootElement.TryGetProperty("text", out var x) ? x.GetString() ?? "" : "";

			// The output is only a heading, the URL in italics and the plain inner text; no page
			// structure is converted.
			string markdown = $"# {title}\n\n_{url}_\n\n{text}";
			TrySetClipboardText(markdown);
			statusLabel.Text = "Đã sao chép nội dung trang dạng Markdown (chuyển đổi đơn giản).";
		}
		catch (Exception ex)
		{
			MessageBox.Show(this, "Không sao chép được: " + ex.Message, "BrowserPro", MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}
	}

	private void OpenQrCodeForCurrentPage()
	{
		var uri = CurrentTab?.WebView.Source;
		if (uri is null)
		{
			return;
		}

		new QrCodeForm(uri.ToString()).Show(this);
	}

	private void OpenConsoleViewer()
	{
		var core = CurrentTab?.WebView.CoreWebView2;
		if (core is null)
		{
			return;
		}

		// Unlike the other windows, this one is shown without an owner, so it is not minimized or
		// closed together with the main window.
		new ConsoleViewerForm(core).Show();
	}

	private void OpenPageInfo()
	{
		var core = CurrentTab?.WebView.CoreWebView2;
		var uri = CurrentTab?.WebView.Source;
		// Both the core and the Source are required, because the info window receives each of
		// them.
		if (core is null || uri is null)
		{
			return;
		}

		new PageInfoForm(core, uri).Show(this);
	}
}
