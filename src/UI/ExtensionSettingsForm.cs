/*
 * Edits the extension-related fields of SettingsManager.Current. The constructor copies them into
 * check boxes and number boxes, and Save copies them back and persists them. Nothing is written
 * until Save, so Cancel or closing leaves the settings as they were. A button opens the extensions
 * folder in Explorer.
 */
using System.Diagnostics;
using BrowserPro.Core;
namespace BrowserPro.UI;
public class ExtensionSettingsForm:Form{
 private CheckBox chkEnabled=new(),chkToolbar=new(),chkDeveloper=new(),chkConfirm=new(),chkContent=new(),chkStorage=new(),chkLogging=new(),chkTabs=new(),chkScripting=new(),chkCommands=new(),chkBadge=new(),chkRequireGrant=new(),chkAudit=new(),chkContextMenus=new(),chkDownloads=new(),chkBackupUpdate=new(),chkValidateUpdate=new();
 private NumericUpDown numLogKb=new(),numMenuLimit=new(),numBackupKeep=new();
 private Button btnSave=new(),btnCancel=new(),btnOpenFolder=new();
 public ExtensionSettingsForm(){
  // InitializeComponent must run first because it replaces every control field, and values set
  // before it would go to discarded controls.
  InitializeComponent();ThemeManager.ApplyToControl(this);var s=SettingsManager.Current;
  chkEnabled.Checked=s.ExtensionsEnabled;chkToolbar.Checked=s.ShowExtensionsButton;chkDeveloper.Checked=s.ExtensionDeveloperMode;
  chkConfirm.Checked=s.ConfirmExtensionPermissionsOnInstall;chkContent.Checked=s.AllowExtensionContentScripts;chkStorage.Checked=s.AllowExtensionStorage;
  chkLogging.Checked=s.ExtensionLoggingEnabled;chkTabs.Checked=s.AllowExtensionTabsApi;chkScripting.Checked=s.AllowExtensionScriptingApi;chkCommands.Checked=s.AllowExtensionCommandsApi;chkBadge.Checked=s.AllowExtensionBadgeApi;
  chkRequireGrant.Checked=s.RequireGrantedPermissions;chkAudit.Checked=s.ExtensionAuditOnInstall;chkContextMenus.Checked=s.AllowExtensionContextMenusApi;chkDownloads.Checked=s.AllowExtensionDownloadsApi;chkBackupUpdate.Checked=s.BackupExtensionBeforeUpdate;chkValidateUpdate.Checked=s.ValidateExtensionPackageBeforeUpdate;
  // Each value is clamped into its box's Minimum to Maximum range, since NumericUpDown throws when
  // given a value outside it. For example, a stored menu limit of 0 shows as 1.
  numMenuLimit.Value=Math.Clamp(s.ExtensionContextMenuLimit,1,100);numBackupKeep.Value=Math.Clamp(s.ExtensionBackupKeepCount,1,100);numLogKb.Value=Math.Clamp(s.ExtensionLogMaxKb,128,10240);
  // Any failure to launch Explorer is swallowed silently.
  btnSave.Click+=(_,_)=>Save();btnCancel.Click+=(_,_)=>Close();btnOpenFolder.Click+=(_,_)=>{try{Process.Start(new ProcessStartInfo("explorer.exe",AppPaths.ExtensionsRoot){UseShellExecute=true});}catch{}};
 }
 private void Save(){var s=SettingsManager.Current;s.ExtensionsEnabled=chkEnabled.Checked;s.ShowExtensionsButton=chkToolbar.Checked;s.ExtensionDeveloperMode=chkDeveloper.Checked;
  s.ConfirmExtensionPermissionsOnInstall=chkConfirm.Checked;s.AllowExtensionContentScripts=chkContent.Checked;s.AllowExtensionStorage=chkStorage.Checked;
  s.ExtensionLoggingEnabled=chkLogging.Checked;s.AllowExtensionTabsApi=chkTabs.Checked;s.AllowExtensionScriptingApi=chkScripting.Checked;s.AllowExtensionCommandsApi=chkCommands.Checked;s.AllowExtensionBadgeApi=chkBadge.Checked;
  s.RequireGrantedPermissions=chkRequireGrant.Checked;s.ExtensionAuditOnInstall=chkAudit.Checked;s.AllowExtensionContextMenusApi=chkContextMenus.Checked;s.AllowExtensionDownloadsApi=chkDownloads.Checked;s.BackupExtensionBeforeUpdate=chkBackupUpdate.Checked;s.ValidateExtensionPackageBeforeUpdate=chkValidateUpdate.Checked;
  s.ExtensionContextMenuLimit=(int)numMenuLimit.Value;s.ExtensionBackupKeepCount=(int)numBackupKeep.Value;s.ExtensionLogMaxKb=(int)numLogKb.Value;
  SettingsManager.Save();DialogResult=DialogResult.OK;Close();
 }
 private void InitializeComponent(){
  Text="Extension System Pro V3 - Cài đặt";StartPosition=FormStartPosition.CenterParent;ClientSize=new Size(620,760);AutoScroll=true;
  var group=new GroupBox{Left=14,Top=12,Width=590,Height=665,Text="Extension System Pro V3"};int y=30;CheckBox C(string t){var x=new CheckBox{Left=18,Top=y,Width=495,Text=t};y+=31;group.Controls.Add(x);return x;}
  chkEnabled=C("Bật hệ thống Extension");chkToolbar=C("Hiện nút 🧩 trên toolbar");chkDeveloper=C("Developer mode");chkConfirm=C("Hiện quyền sau khi cài extension");chkContent=C("Cho phép Content Script");chkStorage=C("Cho phép chrome.storage.local");chkTabs=C("Cho phép chrome.tabs API giới hạn");chkScripting=C("Cho phép chrome.scripting / activeTab");chkCommands=C("Cho phép chrome.commands");chkBadge=C("Cho phép action badge");chkRequireGrant=C("Yêu cầu quyền phải được người dùng cấp trong Details");chkAudit=C("Tự audit quyền sau khi cài");chkContextMenus=C("Cho phép chrome.contextMenus");chkDownloads=C("Cho phép chrome.downloads.download");chkBackupUpdate=C("Backup extension trước khi cập nhật");chkValidateUpdate=C("Kiểm tra package trước khi cập nhật");chkLogging=C("Ghi log extension");
  var lbl=new Label{Left=18,Top=y+4,Width=250,Text="Giới hạn log / extension (KB):"};numLogKb=new NumericUpDown{Left=275,Top=y,Width=100,Minimum=128,Maximum=10240,Increment=128,Value=1024};group.Controls.AddRange(new Control[]{lbl,numLogKb});y+=34;
  var lbl2=new Label{Left=18,Top=y+4,Width=250,Text="Số context menu / extension:"};numMenuLimit=new NumericUpDown{Left=275,Top=y,Width=100,Minimum=1,Maximum=100,Value=20};group.Controls.AddRange(new Control[]{lbl2,numMenuLimit});y+=34;
  var lbl3=new Label{Left=18,Top=y+4,Width=250,Text="Số backup giữ lại / extension:"};numBackupKeep=new NumericUpDown{Left=275,Top=y,Width=100,Minimum=1,Maximum=100,Value=10};group.Controls.AddRange(new Control[]{lbl3,numBackupKeep});
  Controls.Add(group);
  btnSave=new Button{Left=14,Top=690,Width=105,Height=34,Text="Lưu"};btnCancel=new Button{Left=129,Top=690,Width=105,Height=34,Text="Hủy"};btnOpenFolder=new Button{Left=444,Top=690,Width=160,Height=34,Text="Mở thư mục Extensions"};Controls.AddRange(new Control[]{btnSave,btnCancel,btnOpenFolder});AcceptButton=btnSave;CancelButton=btnCancel;
 }
}
