/*
 * Shows installed extensions in a filterable grid and sends toolbar and double-click actions for
 * the selected row either to ExtensionManager or to child dialogs. RefreshList rebuilds every row
 * from ExtensionManager.GetInstalled and stores each InstalledExtension in its row's Tag, which
 * Selected reads back. Toggle and uninstall do not refresh the grid themselves; they rely on
 * ExtensionManager.Changed, which this form listens to until it closes. Installs, sample creation
 * and the settings dialogs refresh the grid directly afterwards.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using BrowserPro.Core;
using BrowserPro.Models;

namespace BrowserPro.UI;

public class ExtensionManagerForm:Form{
 private readonly MainForm _owner;
 private IContainer? components;
 /// <summary>
 /// All of these are assigned in InitializeComponent, which is why they start as null!.
 /// </summary>
 private ToolStrip toolStrip=null!;private ToolStripButton btnInstallFolder=null!,btnInstallZip=null!,btnReload=null!,btnEnable=null!,btnDetails=null!,btnUninstall=null!,btnOpenFolder=null!,btnDeveloper=null!,btnSample=null!,btnSettings=null!,btnPackage=null!,btnHealth=null!,btnV4Settings=null!;
 private TextBox txtSearch=null!;private CheckBox chkEnabledOnly=null!,chkDeveloperMode=null!;private DataGridView grid=null!;private StatusStrip statusStrip=null!;private ToolStripStatusLabel statusLabel=null!;
 /// <summary>
 /// Holds the rows from the last RefreshList after filtering; actions find an extension through the
 /// row Tag, not by index into this list.
 /// </summary>
 private List<InstalledExtension> _items=new();
 /// <summary>
 /// InitializeComponent must run first, because the theme call and every handler touch the controls
 /// it creates. The developer-mode box gets its value before its handler is attached, so loading
 /// the form does not save settings. Changed is detached on FormClosed so the manager no longer
 /// calls into a closed form.
 /// </summary>
 public ExtensionManagerForm(MainForm owner){_owner=owner;InitializeComponent();BrowserPro.Core.ThemeManager.ApplyToControl(this);btnInstallFolder.Click+=(_,_)=>InstallFolder();btnInstallZip.Click+=(_,_)=>InstallZip();btnReload.Click+=(_,_)=>ReloadSelected();btnEnable.Click+=(_,_)=>ToggleSelected();btnDetails.Click+=(_,_)=>OpenDetails();btnUninstall.Click+=(_,_)=>UninstallSelected();btnOpenFolder.Click+=(_,_)=>OpenFolder();btnDeveloper.Click+=(_,_)=>OpenDeveloper();btnSample.Click+=(_,_)=>CreateSample();btnPackage.Click+=(_,_)=>OpenPackage();btnHealth.Click+=(_,_)=>OpenHealth();btnV4Settings.Click+=(_,_)=>{using var f=new ExtensionV4SettingsForm();f.ShowDialog(this);RefreshList();};btnSettings.Click+=(_,_)=>OpenSettings();txtSearch.TextChanged+=(_,_)=>RefreshList();chkEnabledOnly.CheckedChanged+=(_,_)=>RefreshList();chkDeveloperMode.Checked=SettingsManager.Current.ExtensionDeveloperMode;chkDeveloperMode.CheckedChanged+=(_,_)=>{SettingsManager.Current.ExtensionDeveloperMode=chkDeveloperMode.Checked;SettingsManager.Save();};grid.CellDoubleClick+=(_,_)=>OpenDetails();BrowserPro.Core.ExtensionManager.Changed+=OnChanged;FormClosed+=(_,_)=>BrowserPro.Core.ExtensionManager.Changed-=OnChanged;RefreshList();}
 /// <summary>
 /// MultiSelect is off, so there is at most one selected row; the result is null when nothing is
 /// selected.
 /// </summary>
 private InstalledExtension? Selected=>grid.SelectedRows.Count==0?null:grid.SelectedRows[0].Tag as InstalledExtension;
 /// <summary>
 /// Changed may be raised off the UI thread, so the refresh is queued through BeginInvoke. The call
 /// is skipped once the form is disposed.
 /// </summary>
 private void OnChanged(object? s,EventArgs e){if(IsDisposed)return;BeginInvoke(new Action(RefreshList));}
 private void RefreshList(){string q=txtSearch.Text.Trim();
  // An empty trimmed query matches everything. Otherwise the match is case-insensitive against
  // name, description, or all permissions and host permissions joined by spaces, so "tabs storage"
  // matches when those two permissions are adjacent.
  _items=BrowserPro.Core.ExtensionManager.GetInstalled().Where(x=>(!chkEnabledOnly.Checked||x.Enabled)&&(q.Length==0||x.Manifest.Name.Contains(q,StringComparison.OrdinalIgnoreCase)||x.Manifest.Description.Contains(q,StringComparison.OrdinalIgnoreCase)||string.Join(" ",x.Manifest.Permissions.Concat(x.Manifest.HostPermissions)).Contains(q,StringComparison.OrdinalIgnoreCase))).ToList();
  // Quarantine takes priority over the error count; for example, Errors=3 without quarantine shows
  // the count text, and zero errors shows "OK". The permission column shows only the first six
  // entries. The order of the values must match the column order set in InitializeComponent.
  grid.Rows.Clear();foreach(var x in _items){var health=BrowserPro.Core.ExtensionHealthManager.Get(x.Id);string hStatus=health.Quarantined?"Cách ly":health.Errors>0?$"{health.Errors} lỗi":"OK";int r=grid.Rows.Add(x.Enabled,x.Manifest.Name,x.Manifest.Version,string.Join(", ",x.Manifest.Permissions.Concat(x.Manifest.HostPermissions).Take(6)),hStatus,x.Manifest.Description);grid.Rows[r].Tag=x;}
  statusLabel.Text=$"{_items.Count} extension • thay đổi content script áp dụng đầy đủ cho tab tạo/tải lại sau đó";
 }
 private void InstallFolder(){using var d=new FolderBrowserDialog{Description="Chọn thư mục chứa manifest.json"};if(d.ShowDialog(this)!=DialogResult.OK)return;Install(()=>BrowserPro.Core.ExtensionManager.InstallFromFolder(d.SelectedPath));}
 private void InstallZip(){using var d=new OpenFileDialog{Filter="Extension ZIP (*.zip)|*.zip|Tất cả file|*.*"};if(d.ShowDialog(this)!=DialogResult.OK)return;Install(()=>BrowserPro.Core.ExtensionManager.InstallFromZip(d.FileName));}
 /// <summary>
 /// If the install call or a dialog after it throws, the exception message is shown and the grid is
 /// not refreshed. The permission notice appears only when the setting is on and at least one
 /// permission exists.
 /// </summary>
 private void Install(Func<InstalledExtension> action){try{var e=action();if(SettingsManager.Current.ConfirmExtensionPermissionsOnInstall&&e.Manifest.Permissions.Concat(e.Manifest.HostPermissions).Any())MessageBox.Show(this,"Extension yêu cầu các quyền:\n\n"+string.Join("\n",e.Manifest.Permissions.Concat(e.Manifest.HostPermissions)),"Quyền extension",MessageBoxButtons.OK,MessageBoxIcon.Information);if(SettingsManager.Current.ExtensionAuditOnInstall)new ExtensionAuditForm(e).ShowDialog(this);RefreshList();}catch(Exception ex){MessageBox.Show(this,ex.Message,"Không thể cài extension",MessageBoxButtons.OK,MessageBoxIcon.Error);}}
 /// <summary>
 /// Flips the Enabled value from the last refresh; the grid updates when Changed fires.
 /// </summary>
 private void ToggleSelected(){var e=Selected;if(e==null)return;BrowserPro.Core.ExtensionManager.SetEnabled(e.Id,!e.Enabled);}
 private void ReloadSelected(){var e=Selected;if(e==null)return;try{BrowserPro.Core.ExtensionManager.Reload(e.Id);statusLabel.Text="Đã reload manifest. Hãy reload tab để content script mới có hiệu lực.";}catch(Exception ex){MessageBox.Show(this,ex.Message);}}
 private void OpenDetails(){var e=Selected;if(e!=null)new ExtensionDetailsForm(e).ShowDialog(this);}
 /// <summary>
 /// The developer and health windows open modeless; details and package open modal.
 /// </summary>
 private void OpenDeveloper(){var e=Selected;if(e!=null)new ExtensionDeveloperForm(e).Show(this);}
 /// <summary>
 /// Any failure to start Explorer is silently ignored.
 /// </summary>
 private void OpenFolder(){var e=Selected;if(e==null)return;try{System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("explorer.exe",e.Folder){UseShellExecute=true});}catch{}}
 /// <summary>
 /// The new extension is listed first and then opened straight away in a developer window.
 /// </summary>
 private void CreateSample(){using var f=new ExtensionCreateSampleForm();if(f.ShowDialog(this)!=DialogResult.OK)return;try{var e=BrowserPro.Core.ExtensionManager.CreateSampleExtension(f.ExtensionName);RefreshList();new ExtensionDeveloperForm(e).Show(this);}catch(Exception ex){MessageBox.Show(this,ex.Message,"Không thể tạo mẫu",MessageBoxButtons.OK,MessageBoxIcon.Error);}}
 private void OpenPackage(){var e=Selected;if(e!=null)new ExtensionPackageForm(e).ShowDialog(this);}
 private void OpenHealth(){var e=Selected;if(e!=null)new ExtensionHealthForm(e).Show(this);}
 private void OpenSettings(){using var f=new ExtensionSettingsForm();if(f.ShowDialog(this)==DialogResult.OK)RefreshList();}
 /// <summary>
 /// Nothing is removed unless the user answers Yes; the row disappears when Changed fires.
 /// </summary>
 private void UninstallSelected(){var e=Selected;if(e==null)return;if(MessageBox.Show(this,"Gỡ extension '"+e.Manifest.Name+"'?","BrowserPro",MessageBoxButtons.YesNo,MessageBoxIcon.Warning)!=DialogResult.Yes)return;BrowserPro.Core.ExtensionManager.Uninstall(e.Id);}
 protected override void Dispose(bool disposing){if(disposing)components?.Dispose();base.Dispose(disposing);} 
 /// <summary>
 /// Controls added later dock first. The status strip takes the bottom edge, the toolbar takes the
 /// top, the search panel sits below it, and the grid fills the rest.
 /// </summary>
 private void InitializeComponent(){components=new Container();toolStrip=new() {GripStyle=ToolStripGripStyle.Hidden,Dock=DockStyle.Top};btnInstallFolder=new("Cài từ thư mục");btnInstallZip=new("Cài ZIP");btnReload=new("Reload");btnEnable=new("Bật/Tắt");btnDetails=new("Chi tiết");btnUninstall=new("Gỡ");btnOpenFolder=new("Mở thư mục");btnDeveloper=new("Developer");btnSample=new("Tạo mẫu");btnPackage=new("Package/Update");btnHealth=new("Health");btnV4Settings=new("Runtime Safety");btnSettings=new("Cài đặt");toolStrip.Items.AddRange(new ToolStripItem[]{btnInstallFolder,btnInstallZip,new ToolStripSeparator(),btnReload,btnEnable,btnDetails,btnUninstall,new ToolStripSeparator(),btnOpenFolder,btnDeveloper,btnPackage,btnHealth,btnV4Settings,new ToolStripSeparator(),btnSample,btnSettings});
 var searchPanel=new Panel{Dock=DockStyle.Top,Height=42,Padding=new Padding(8,7,8,5)};txtSearch=new TextBox{Dock=DockStyle.Fill,PlaceholderText="Tìm extension theo tên, quyền, mô tả..."};chkEnabledOnly=new CheckBox{Dock=DockStyle.Right,Width=120,Text="Chỉ đang bật"};chkDeveloperMode=new CheckBox{Dock=DockStyle.Right,Width=140,Text="Developer mode"};searchPanel.Controls.Add(txtSearch);searchPanel.Controls.Add(chkEnabledOnly);searchPanel.Controls.Add(chkDeveloperMode);
 grid=new DataGridView{Dock=DockStyle.Fill,ReadOnly=true,AllowUserToAddRows=false,AllowUserToDeleteRows=false,AutoGenerateColumns=false,MultiSelect=false,SelectionMode=DataGridViewSelectionMode.FullRowSelect,RowHeadersVisible=false,AutoSizeColumnsMode=DataGridViewAutoSizeColumnsMode.Fill};grid.Columns.Add(new DataGridViewCheckBoxColumn{Name="Enabled",HeaderText="Bật",FillWeight=35});grid.Columns.Add(new DataGridViewTextBoxColumn{Name="Name",HeaderText="Tên",FillWeight=120});grid.Columns.Add(new DataGridViewTextBoxColumn{Name="Version",HeaderText="Phiên bản",FillWeight=50});grid.Columns.Add(new DataGridViewTextBoxColumn{Name="Permissions",HeaderText="Quyền",FillWeight=140});grid.Columns.Add(new DataGridViewTextBoxColumn{Name="Health",HeaderText="Health",FillWeight=60});grid.Columns.Add(new DataGridViewTextBoxColumn{Name="Description",HeaderText="Mô tả",FillWeight=180});
 statusStrip=new();statusLabel=new("Extension System Pro V4");statusStrip.Items.Add(statusLabel);Text="BrowserPro - Extension Manager";StartPosition=FormStartPosition.CenterParent;MinimumSize=new Size(760,480);Size=new Size(980,620);Controls.Add(grid);Controls.Add(searchPanel);Controls.Add(toolStrip);Controls.Add(statusStrip);}
}
