/*
 * Edits the runtime-safety extension settings on SettingsManager.Current: auto quarantine with its
 * error threshold, strict host checks, health display, navigation confirmation and the per-minute
 * message limit. They are written and saved only when Save is clicked.
 */
using BrowserPro.Core;
namespace BrowserPro.UI;

public class ExtensionV4SettingsForm : Form
{
    private System.ComponentModel.IContainer? components;
    private CheckBox chkQuarantine=null!, chkStrictHost=null!, chkHealth=null!, chkConfirmNav=null!;
    private NumericUpDown numErrors=null!, numRate=null!;
    private Button btnSave=null!, btnCancel=null!;

    public ExtensionV4SettingsForm()
    {
        InitializeComponent();
        ThemeManager.ApplyToControl(this);
        var s = SettingsManager.Current;
        chkQuarantine.Checked = s.ExtensionAutoQuarantine;
        // Clamped to the box ranges set in InitializeComponent (3 to 100 and 30 to 5000), because
        // NumericUpDown rejects values outside its range.
        numErrors.Value = Math.Clamp(s.ExtensionQuarantineErrorThreshold, 3, 100);
        chkStrictHost.Checked = s.ExtensionStrictHostPermissions;
        chkHealth.Checked = s.ExtensionShowHealthInManager;
        chkConfirmNav.Checked = s.ExtensionConfirmExternalNavigation;
        numRate.Value = Math.Clamp(s.ExtensionMessageRateLimitPerMinute, 30, 5000);
        btnSave.Click += (_,_) => Save();
        btnCancel.Click += (_,_) => { DialogResult = DialogResult.Cancel; Close(); };
    }

    private void Save()
    {
        var s = SettingsManager.Current;
        s.ExtensionAutoQuarantine = chkQuarantine.Checked;
        s.ExtensionQuarantineErrorThreshold = (int)numErrors.Value;
        s.ExtensionStrictHostPermissions = chkStrictHost.Checked;
        s.ExtensionShowHealthInManager = chkHealth.Checked;
        s.ExtensionConfirmExternalNavigation = chkConfirmNav.Checked;
        s.ExtensionMessageRateLimitPerMinute = (int)numRate.Value;
        SettingsManager.Save();
        DialogResult = DialogResult.OK;
        Close();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing) components?.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    /// The Fill layout is added before the Bottom button panel, so the panel takes its strip first
    /// and the grid fills what is left.
    /// </summary>
    private void InitializeComponent()
    {
        components = new System.ComponentModel.Container();
        var layout = new TableLayoutPanel { Dock = DockStyle.Fill, Padding = new Padding(16), ColumnCount = 2, RowCount = 7 };
        layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 68));
        layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 32));
        chkQuarantine=new CheckBox{Text="Tự cách ly extension lỗi lặp lại",AutoSize=true};
        chkStrictHost=new CheckBox{Text="Kiểm tra host permission nghiêm ngặt",AutoSize=true};
        chkHealth=new CheckBox{Text="Hiển thị Health trong Extension Manager",AutoSize=true};
        chkConfirmNav=new CheckBox{Text="Xác nhận navigation ngoài extension",AutoSize=true};
        numErrors=new NumericUpDown{Minimum=3,Maximum=100,Width=100};
        numRate=new NumericUpDown{Minimum=30,Maximum=5000,Increment=30,Width=100};
        layout.Controls.Add(chkQuarantine,0,0); layout.SetColumnSpan(chkQuarantine,2);
        layout.Controls.Add(new Label{Text="Ngưỡng lỗi trước khi cách ly",AutoSize=true,Anchor=AnchorStyles.Left},0,1); layout.Controls.Add(numErrors,1,1);
        layout.Controls.Add(chkStrictHost,0,2); layout.SetColumnSpan(chkStrictHost,2);
        layout.Controls.Add(chkHealth,0,3); layout.SetColumnSpan(chkHealth,2);
        layout.Controls.Add(chkConfirmNav,0,4); layout.SetColumnSpan(chkConfirmNav,2);
        layout.Controls.Add(new Label{Text="Giới hạn message/phút/extension",AutoSize=true,Anchor=AnchorStyles.Left},0,5); layout.Controls.Add(numRate,1,5);
        var actions = new FlowLayoutPanel { Dock=DockStyle.Bottom, Height=52, FlowDirection=FlowDirection.RightToLeft, Padding=new Padding(8) };
        btnSave=new Button{Text="Lưu",Width=90}; btnCancel=new Button{Text="Hủy",Width=90};
        actions.Controls.AddRange(new Control[]{btnSave,btnCancel});
        Text="Extension V4 - Runtime Safety"; StartPosition=FormStartPosition.CenterParent; Size=new Size(560,390); MinimumSize=new Size(520,360);
        Controls.Add(layout); Controls.Add(actions);
    }
}
