/*
 * Enumerations for interface language, theme, search engine and short-URL opening mode.
 */
namespace BrowserPro.Models;
public enum UiLanguage           { Vietnamese, English }
public enum AppTheme             { Light, Dark, System }
public enum SearchEngine         { Google, Bing, DuckDuckGo, CocCoc }
public enum ShortUrlOpenMode     { NewTab, BackgroundTab, CurrentTab }
