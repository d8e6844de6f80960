/*
 * Opens an extension's declared popup page in its own WebView2 window once the form is shown, with
 * the extension runtime attached and web messages routed to it. Failures are shown in the status
 * label and written to the extension log.
 */
using BrowserPro.Core;
using BrowserPro.Models;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using System.Text.Json;
namespace BrowserPro.UI;
public class ExtensionPopupForm:Form{
 private readonly InstalledExtension _ext;
 private WebView2 webView=null!;private Label lblStatus=null!;
 public ExtensionPopupForm(InstalledExtension ext){_ext=ext;InitializeComponent();ThemeManager.ApplyToControl(this);Text=ext.Manifest.Action?.DefaultTitle??ext.Manifest.Name;Shown+=async(_,_)=>await LoadPopupAsync();}
 /// <summary>
 /// The resolved path must lie under the extension folder plus a separator, compared
 /// case-insensitively. For example, a popup of ../x.html resolves outside the folder and is
 /// refused.
 /// </summary>
 private async Task LoadPopupAsync(){try{var popup=_ext.Manifest.Action?.DefaultPopup;if(string.IsNullOrWhiteSpace(popup)){lblStatus.Text="Extension không khai báo action.default_popup.";return;}var full=Path.GetFullPath(Path.Combine(_ext.Folder,popup));if(!full.StartsWith(Path.GetFullPath(_ext.Folder)+Path.DirectorySeparatorChar,StringComparison.OrdinalIgnoreCase)||!File.Exists(full)){lblStatus.Text="Không tìm thấy popup: "+popup;return;}
 var dataFolder=Path.Combine(AppPaths.RootFolder,"ExtensionPopupWebView2");var env=await CoreWebView2Environment.CreateAsync(null,dataFolder);await webView.EnsureCoreWebView2Async(env);
 await ExtensionRuntime.AttachExtensionAsync(webView.CoreWebView2,_ext,false);
 webView.CoreWebView2.WebMessageReceived+=(_,e)=>ExtensionRuntime.HandleWebMessage(webView.CoreWebView2,e);
 webView.Source=new Uri(full);lblStatus.Visible=false;}catch(Exception ex){lblStatus.Text="Lỗi popup: "+ex.Message;ExtensionManager.Log(_ext.Id,"Popup error: "+ex.Message);}}
 private void InitializeComponent(){
 Text="Extension Popup";
 StartPosition=FormStartPosition.Manual;
 Size=new Size(430,560);
 MinimumSize=new Size(320,360);
 webView=new WebView2{Dock=DockStyle.Fill};
 lblStatus=new Label{Dock=DockStyle.Top,Height=28,TextAlign=ContentAlignment.MiddleLeft,Padding=new Padding(8,0,0,0),Text="Đang tải popup..."};
 Controls.Add(webView);Controls.Add(lblStatus);}
}
