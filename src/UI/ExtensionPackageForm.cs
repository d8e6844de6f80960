/*
 * Shows one installed extension's details, its backups and package validation results, and lets
 * the user update it from a folder or ZIP, export it, back it up or restore a backup, all through
 * ExtensionManager calls keyed by the stored id. The form keeps only the id and looks the
 * extension up again on each use, so every action sees the state left by earlier ones. Update and
 * restore go through Run, and a successful backup, update or restore ends in RefreshAll, which
 * reloads the labels, the backup list and the validation list.
 */
using BrowserPro.Core;
using BrowserPro.Models;
namespace BrowserPro.UI;
public class ExtensionPackageForm:Form{
 private string _id;
 private Label lblTitle=new Label(),lblVersion=new Label(),lblStatus=new Label();
 private ListBox lstBackups=new ListBox(),lstValidation=new ListBox();
 private Button btnUpdateFolder=new Button(),btnUpdateZip=new Button(),btnExport=new Button(),btnBackup=new Button(),btnRestore=new Button(),btnValidate=new Button(),btnClose=new Button();
 /// <summary>
 /// Looked up afresh on every access. Once the extension is removed, any read of Ext, including
 /// those in RefreshAll and Export, throws InvalidOperationException.
 /// </summary>
 private InstalledExtension Ext=>ExtensionManager.Find(_id)??throw new InvalidOperationException("Extension đã bị gỡ.");
 /// <summary>
 /// InitializeComponent replaces the field controls, so the handlers must be attached after it and
 /// not before.
 /// </summary>
 public ExtensionPackageForm(InstalledExtension ext){_id=ext.Id;InitializeComponent();ThemeManager.ApplyToControl(this);btnUpdateFolder.Click+=(_,_)=>UpdateFolder();btnUpdateZip.Click+=(_,_)=>UpdateZip();btnExport.Click+=(_,_)=>Export();btnBackup.Click+=(_,_)=>Backup();btnRestore.Click+=(_,_)=>Restore();btnValidate.Click+=(_,_)=>ValidateCurrent();btnClose.Click+=(_,_)=>Close();RefreshAll();}
 private void RefreshAll(){var e=Ext;lblTitle.Text="🧩 "+e.Manifest.Name;lblVersion.Text=$"ID: {e.Id}   •   Version: {e.Manifest.Version}   •   Folder: {e.Folder}";lstBackups.Items.Clear();foreach(var b in ExtensionManager.GetBackups(_id))lstBackups.Items.Add(b);ValidateCurrent();}
 private void ValidateCurrent(){lstValidation.Items.Clear();var results=ExtensionManager.ValidatePackageFolder(Ext.Folder);foreach(var r in results)lstValidation.Items.Add(r);lblStatus.Text="Đã kiểm tra package hiện tại.";}
 private void UpdateFolder(){using var d=new FolderBrowserDialog{Description="Chọn folder phiên bản mới của extension"};if(d.ShowDialog(this)!=DialogResult.OK)return;Run(()=>ExtensionManager.UpdateFromFolder(_id,d.SelectedPath),"Cập nhật từ folder thành công.");}
 private void UpdateZip(){using var d=new OpenFileDialog{Filter="Extension ZIP (*.zip)|*.zip"};if(d.ShowDialog(this)!=DialogResult.OK)return;Run(()=>ExtensionManager.UpdateFromZip(_id,d.FileName),"Cập nhật ZIP thành công.");}
 private void Export(){using var d=new SaveFileDialog{Filter="ZIP (*.zip)|*.zip",FileName=Ext.Manifest.Name+"_"+Ext.Manifest.Version+".zip"};if(d.ShowDialog(this)!=DialogResult.OK)return;try{ExtensionManager.ExportPackage(_id,d.FileName);lblStatus.Text="Đã export: "+d.FileName;}catch(Exception ex){MessageBox.Show(this,ex.Message,"Export",MessageBoxButtons.OK,MessageBoxIcon.Error);}}
 private void Backup(){try{var b=ExtensionManager.CreateBackup(_id,"manual");lblStatus.Text="Đã backup: "+b;RefreshAll();}catch(Exception ex){MessageBox.Show(this,ex.Message);}}
 /// <summary>
 /// Only a string selection is restored. With nothing selected, the click does nothing.
 /// </summary>
 private void Restore(){if(lstBackups.SelectedItem is not string backup)return;if(MessageBox.Show(this,"Restore backup này? BrowserPro sẽ tạo backup hiện tại trước khi thay.","Rollback",MessageBoxButtons.YesNo,MessageBoxIcon.Warning)!=DialogResult.Yes)return;Run(()=>ExtensionManager.RestoreBackup(_id,backup),"Rollback thành công.");}
 /// <summary>
 /// The returned extension is not used, and RefreshAll reads it again through Ext. Any exception,
 /// including one from that refresh, is shown in an error box.
 /// </summary>
 private void Run(Func<InstalledExtension> action,string ok){try{action();lblStatus.Text=ok+" Hãy reload tab để content script mới có hiệu lực.";RefreshAll();}catch(Exception ex){MessageBox.Show(this,ex.Message,"Extension Update",MessageBoxButtons.OK,MessageBoxIcon.Error);}}
 private void InitializeComponent(){Text="Extension Package & Update Center";StartPosition=FormStartPosition.CenterParent;ClientSize=new Size(820,600);MinimumSize=new Size(760,520);
  lblTitle=new Label{Left=16,Top=14,Width=780,Height=28,Font=new Font("Segoe UI",13,FontStyle.Bold)};lblVersion=new Label{Left=16,Top=44,Width=780,Height=22};
  var actions=new FlowLayoutPanel{Left=16,Top=75,Width=788,Height=78,AutoSize=false};btnUpdateFolder=new Button{Text="Cập nhật từ Folder",Width=145,Height=32};btnUpdateZip=new Button{Text="Cập nhật từ ZIP",Width=135,Height=32};btnExport=new Button{Text="Export ZIP",Width=110,Height=32};btnBackup=new Button{Text="Tạo Backup",Width=110,Height=32};btnValidate=new Button{Text="Validate",Width=100,Height=32};btnRestore=new Button{Text="Restore Backup",Width=125,Height=32};
  actions.Controls.AddRange(new Control[]{btnUpdateFolder,btnUpdateZip,btnExport,btnBackup,btnValidate,btnRestore});
  var p1=new GroupBox{Left=16,Top=160,Width=385,Height=360,Text="Package validation / diagnostics"};lstValidation=new ListBox{Dock=DockStyle.Fill,HorizontalScrollbar=true};p1.Controls.Add(lstValidation);
  var p2=new GroupBox{Left=419,Top=160,Width=385,Height=360,Text="Backup / rollback"};lstBackups=new ListBox{Dock=DockStyle.Fill,HorizontalScrollbar=true};p2.Controls.Add(lstBackups);
  lblStatus=new Label{Left=16,Top=530,Width=650,Height=45,Text="Sẵn sàng."};btnClose=new Button{Left=694,Top=535,Width=110,Height=34,Text="Đóng"};
  Controls.AddRange(new Control[]{lblTitle,lblVersion,actions,p1,p2,lblStatus,btnClose});}
}
