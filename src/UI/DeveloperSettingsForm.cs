/*
 * Loads developer-capture and View Source preferences from the shared SettingsManager.Current into
 * checkboxes and spinners, then writes them back and persists them with SettingsManager.Save when
 * Save is clicked. InitializeComponent must run before any control is read, because it creates
 * every control.
 */
using BrowserPro.Core;
namespace BrowserPro.UI;
public class DeveloperSettingsForm : Form
{
    System.ComponentModel.IContainer components;
    CheckBox chkEnabled, chkNetwork, chkResponses, chkConsole, chkWrap, chkPretty, chkAutoScroll, chkErrorsOnly, chkAutoSnapshot;
    NumericUpDown numMaxEvents, numDebugChars;
    Button btnSave, btnCancel;
    Label lblInfo;
    public DeveloperSettingsForm()
    {
        InitializeComponent(); var s=SettingsManager.Current;
        chkEnabled.Checked=s.DeveloperCaptureEnabled; chkNetwork.Checked=s.DeveloperCaptureNetwork; chkResponses.Checked=s.DeveloperCaptureResponses; chkConsole.Checked=s.DeveloperCaptureConsole;
        chkWrap.Checked=s.ViewSourceWordWrap; chkPretty.Checked=s.ViewSourcePrettyPrint; chkAutoScroll.Checked=s.DeveloperAutoScroll; chkErrorsOnly.Checked=s.DeveloperDefaultErrorsOnly;
        // NumericUpDown.Value throws if it is set outside Minimum and Maximum, so stored values
        // are clamped first. For example, a stored 5000 shows as 10000, and that clamped value is
        // written back on save.
        chkAutoSnapshot.Checked=s.ViewSourceAutoSnapshot; numDebugChars.Value=Math.Clamp(s.DebugLabMaxResultChars,(int)numDebugChars.Minimum,(int)numDebugChars.Maximum);
        numMaxEvents.Value=Math.Clamp(s.DeveloperMaxEventsPerTab,(int)numMaxEvents.Minimum,(int)numMaxEvents.Maximum);
        // Only the Save button's Click handler saves. Its DialogResult.OK then closes the dialog,
        // so Cancel, Escape and the close box leave settings unchanged.
        btnSave.Click += (_,_)=>SaveValues(); ThemeManager.ApplyToControl(this);
    }
    void SaveValues()
    {
        var s=SettingsManager.Current;
        s.DeveloperCaptureEnabled=chkEnabled.Checked; s.DeveloperCaptureNetwork=chkNetwork.Checked; s.DeveloperCaptureResponses=chkResponses.Checked; s.DeveloperCaptureConsole=chkConsole.Checked;
        s.ViewSourceWordWrap=chkWrap.Checked; s.ViewSourcePrettyPrint=chkPretty.Checked; s.DeveloperAutoScroll=chkAutoScroll.Checked; s.DeveloperDefaultErrorsOnly=chkErrorsOnly.Checked; s.ViewSourceAutoSnapshot=chkAutoSnapshot.Checked; s.DebugLabMaxResultChars=(int)numDebugChars.Value; s.DeveloperMaxEventsPerTab=(int)numMaxEvents.Value;
        SettingsManager.Save();
    }
    protected override void Dispose(bool disposing)
    {
        if(disposing) components?.Dispose();
        base.Dispose(disposing);
    }
    void InitializeComponent()
    {
        components=new System.ComponentModel.Container();
        chkEnabled=new CheckBox{Text="Bật Developer Capture",AutoSize=true};
        chkNetwork=new CheckBox{Text="Ghi request Network",AutoSize=true};
        chkResponses=new CheckBox{Text="Ghi response/status/content-type",AutoSize=true};
        chkConsole=new CheckBox{Text="Ghi Console + JavaScript exception qua CDP",AutoSize=true};
        chkWrap=new CheckBox{Text="Word wrap trong View Source Pro",AutoSize=true};
        chkPretty=new CheckBox{Text="Pretty source mặc định",AutoSize=true};
        chkAutoScroll=new CheckBox{Text="Developer Center tự cuộn theo event mới",AutoSize=true};
        chkErrorsOnly=new CheckBox{Text="Mặc định chỉ hiện lỗi khi mở Developer Center",AutoSize=true};
        chkAutoSnapshot=new CheckBox{Text="Tự tạo DOM snapshot khi mở View Source Pro",AutoSize=true};
        numMaxEvents=new NumericUpDown{Minimum=100,Maximum=5000,Increment=100,Width=120};
        numDebugChars=new NumericUpDown{Minimum=10000,Maximum=1000000,Increment=10000,Width=120,ThousandsSeparator=true};
        btnSave=new Button{Text="Lưu",DialogResult=DialogResult.OK,Width=100};
        btnCancel=new Button{Text="Hủy",DialogResult=DialogResult.Cancel,Width=100};
        lblInfo=new Label{Text="Debug log chỉ giữ trong RAM theo từng tab. Debug Lab chạy JavaScript/selector trực tiếp trong trang hiện tại; không tự lưu lịch sử lệnh.",AutoSize=true,MaximumSize=new Size(540,0)};
        var table=new TableLayoutPanel{Dock=DockStyle.Fill,Padding=new Padding(16),ColumnCount=2,RowCount=15,AutoSize=true};
        table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,100f));
        table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        var title=new Label{Text="Developer / Debug Lab Pro",Font=new Font(Font,FontStyle.Bold),AutoSize=true};
        table.Controls.Add(title,0,0); table.SetColumnSpan(title,2);
        table.Controls.Add(chkEnabled,0,1); table.SetColumnSpan(chkEnabled,2);
        table.Controls.Add(chkNetwork,0,2); table.SetColumnSpan(chkNetwork,2);
        table.Controls.Add(chkResponses,0,3); table.SetColumnSpan(chkResponses,2);
        table.Controls.Add(chkConsole,0,4); table.SetColumnSpan(chkConsole,2);
        table.Controls.Add(new Label{Text="Tối đa event / tab:",AutoSize=true,Anchor=AnchorStyles.Left},0,5);
        table.Controls.Add(numMaxEvents,1,5);
        table.Controls.Add(chkAutoScroll,0,6); table.SetColumnSpan(chkAutoScroll,2);
        table.Controls.Add(chkErrorsOnly,0,7); table.SetColumnSpan(chkErrorsOnly,2);
        table.Controls.Add(chkWrap,0,8); table.SetColumnSpan(chkWrap,2);
        table.Controls.Add(chkPretty,0,9); table.SetColumnSpan(chkPretty,2);
        table.Controls.Add(chkAutoSnapshot,0,10); table.SetColumnSpan(chkAutoSnapshot,2);
        table.Controls.Add(new Label{Text="Giới hạn ký tự kết quả Debug Lab:",AutoSize=true,Anchor=AnchorStyles.Left},0,11);
        table.Controls.Add(numDebugChars,1,11);
        table.Controls.Add(lblInfo,0,12); table.SetColumnSpan(lblInfo,2);
        var buttons=new FlowLayoutPanel{Dock=DockStyle.Fill,FlowDirection=FlowDirection.RightToLeft,AutoSize=true};
        buttons.Controls.Add(btnCancel); buttons.Controls.Add(btnSave);
        table.Controls.Add(buttons,0,13); table.SetColumnSpan(buttons,2);
        Controls.Add(table);
        Text="Developer Settings"; StartPosition=FormStartPosition.CenterParent;
        ClientSize=new Size(610,540); MinimumSize=new Size(570,500);
        AcceptButton=btnSave; CancelButton=btnCancel;
    }
}
