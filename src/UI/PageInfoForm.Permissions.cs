/*
 * Adds the remembered-permission part of the page info dialog. For the page's host it lists each
 * stored allow or deny decision. It also adds three buttons: one clears those decisions, one
 * denies every permission, and one wipes all per-site settings. Each button acts at once through
 * the core managers and then reports in a message box. The listed decisions are read once when the
 * section is built and are not redrawn after a button is used.
 */
namespace BrowserPro.UI;

using BrowserPro.Core;

public partial class PageInfoForm
{
    private void AddPermissionSection(System.Windows.Forms.TableLayoutPanel layout, string host)
    {
        layout.Controls.Add(new System.Windows.Forms.Label
        {
            Text = "Quyền đã ghi nhớ cho site này:",
            AutoSize = true,
            Margin = new System.Windows.Forms.Padding(0, 10, 0, 4),
        });

        bool any = false;
        // Only these five permission names are queried, so a decision stored under any other name
        // is not listed here. GetDecision returns null when nothing is remembered; with Camera
        // allowed and Geolocation denied, exactly two lines appear.
        foreach (string permission in new[] { "Camera", "Microphone", "Geolocation", "Notifications", "ClipboardRead" })
        {
            bool? decision = SitePermissionsManager.GetDecision(host, permission);
            if (decision is not null)
            {
                any = true;
                AddLabel(layout, "  • " + permission + ": " + (decision.Value ? "Cho phép" : "Từ chối"));
            }
        }
        // The placeholder line appears only when none of the five lookups returned a decision.
        if (!any)
        {
            AddLabel(layout, "  (chưa có quyền nào được ghi nhớ)");
        }

        var resetBtn = new System.Windows.Forms.Button
        {
            Text = "Xóa quyền đã ghi nhớ cho site này",
            AutoSize = true,
            Margin = new System.Windows.Forms.Padding(0, 8, 0, 4),
        };
        resetBtn.Click += (s, e) =>
        {
            // The handler uses the _host field rather than the host parameter, and the constructor
            // passes that same value, so both name the page's host.
            SitePermissionsManager.Forget(_host);
            System.Windows.Forms.MessageBox.Show(this, "Đã xóa. Site sẽ hỏi lại quyền ở lần yêu cầu kế tiếp.", "BrowserPro",
                System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
        };
        layout.Controls.Add(resetBtn);

        var denyAllBtn = new System.Windows.Forms.Button
        {
            Text = "Chặn tất cả quyền cho site này",
            AutoSize = true,
            Margin = new System.Windows.Forms.Padding(0, 0, 0, 0),
        };
        denyAllBtn.Click += (s, e) =>
        {
            SitePermissionsManager.DenyAll(_host);
            System.Windows.Forms.MessageBox.Show(this, "Đã chặn camera/mic/vị trí/thông báo/clipboard cho site này.", "BrowserPro",
                System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
        };
        layout.Controls.Add(denyAllBtn);

        var resetSettingsBtn = new System.Windows.Forms.Button
        {
            Text = "Đặt lại toàn bộ tuỳ chỉnh riêng của site này về mặc định",
            AutoSize = true,
            Margin = new System.Windows.Forms.Padding(0, 4, 0, 4),
        };
        resetSettingsBtn.Click += (s, e) =>
        {
            // Unlike the other two buttons, this one asks first, and any answer other than Yes
            // leaves the stored settings untouched.
            var confirm = System.Windows.Forms.MessageBox.Show(
                this,
                "Xóa toàn bộ tuỳ chỉnh riêng (JS/CSS/UA/AdBlock/ghim/ẩn danh) đã lưu cho site này?",
                "BrowserPro",
                System.Windows.Forms.MessageBoxButtons.YesNo,
                System.Windows.Forms.MessageBoxIcon.Question);
            if (confirm == System.Windows.Forms.DialogResult.Yes)
            {
                SiteSettingsManager.ResetSite(_host);
                // The settings controls above still show the old values after the reset, which is
                // why the message asks the user to reopen the dialog.
                System.Windows.Forms.MessageBox.Show(this, "Đã đặt lại. Đóng và mở lại hộp thoại này để thấy thay đổi.", "BrowserPro",
                    System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
            }
        };
        layout.Controls.Add(resetSettingsBtn);
    }
}
