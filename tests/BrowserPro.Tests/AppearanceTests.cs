/*
 * Checks the appearance layer through its visible effects. Applying a theme recolours a form that
 * was already open as well as a dialog created afterwards, menu text follows the chosen interface
 * language, and the tab font is built from the appearance settings. Only the language test puts
 * back the shared setting it changes.
 */
using BrowserPro.Core;
using BrowserPro.Models;
using BrowserPro.UI;

namespace BrowserPro.Tests;

public class AppearanceTests
{
    [Fact]
    public void DarkThemePaintsNewAndAlreadyOpenForms()
    {
        using var open = new Form();
        var button = new Button();
        open.Controls.Add(button);
        // The form is shown before the theme is applied, so the button's colour proves that
        // already-open forms are repainted too.
        open.Show();

        ThemeManager.Apply(AppTheme.Dark);
        using var dialog = new InputDialog("Tiêu đề", "Nhập:");
        var box = dialog.Controls.OfType<TextBox>().Single();
        Assert.True(ThemeManager.IsDark);
        Assert.Equal(ThemeManager.InputBackground, box.BackColor);
        Assert.True(box.BackColor.GetBrightness() < 0.3);
        Assert.Equal(ThemeManager.ToolbarBackground, button.BackColor);

        ThemeManager.Apply(AppTheme.Light);
        Assert.True(button.BackColor.GetBrightness() > 0.7);
        open.Close();
    }

    [Fact]
    public void MenuTextsFollowTheInterfaceLanguage()
    {
        var before = SettingsManager.Current.Language;
        SettingsManager.Current.Language = UiLanguage.English;
        Assert.Equal("History", Localization.L("menu.history"));
        SettingsManager.Current.Language = UiLanguage.Vietnamese;
        Assert.Equal("Lịch sử", Localization.L("menu.history"));
        // A key with no translation is expected back unchanged.
        Assert.Equal("khongCo", Localization.L("menu.khongCo"));
        SettingsManager.Current.Language = before;
    }

    [Fact]
    public void FontsComeFromTheAppearanceSettings()
    {
        SettingsManager.Current.TabFontSize = 12f;
        SettingsManager.Current.TabFontBold = true;
        using var font = ThemeManager.CreateTabFont();
        // The expected size is the set size times UiFontScale, e.g. 12 at scale 1.25 gives 15,
        // compared to one decimal place.
        Assert.Equal(12f * SettingsManager.Current.UiFontScale, font.Size, 1);
        Assert.True(font.Bold);
    }
}
