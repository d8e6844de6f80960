/*
 * Dialog for adding or editing a QuickLaunchCommand. It works on a copy of the given item, so
 * cancelling leaves the caller's object unchanged. On OK it validates the alias, checks uniqueness
 * through QuickLaunchRepository.Find, writes the fields back and saves through
 * QuickLaunchRepository.Save. DialogResult becomes OK only after that save succeeds.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using BrowserPro.Core;
using BrowserPro.Models;

namespace BrowserPro.UI;

public partial class QuickLaunchEditForm : Form
{
    private readonly QuickLaunchCommand _item;

    public QuickLaunchEditForm(QuickLaunchCommand? item)
    {
        InitializeComponent();
        // The copy keeps Id, usage counters and timestamps, so saving updates the same record;
        // null starts a new command with default values.
        _item = item == null ? new QuickLaunchCommand() : new QuickLaunchCommand
        {
            Id = item.Id, Alias = item.Alias, DisplayName = item.DisplayName, Kind = item.Kind,
            Target = item.Target, Arguments = item.Arguments, IsPinned = item.IsPinned,
            IsAutoLearned = item.IsAutoLearned, UseCount = item.UseCount, LastUsedAt = item.LastUsedAt, CreatedAt = item.CreatedAt,
        };
        // The list must be bound before SelectedItem is assigned, or there is nothing to select.
        cboKind.DataSource = Enum.GetValues<QuickLaunchKind>();
        txtAlias.Text = _item.Alias;
        txtName.Text = _item.DisplayName;
        cboKind.SelectedItem = _item.Kind;
        txtTarget.Text = _item.Target;
        txtArgs.Text = _item.Arguments;
        chkPinned.Checked = _item.IsPinned;
        btnBrowse.Click += (_, _) => Browse();
        btnOk.Click += (_, _) => SaveItem();
        btnCancel.Click += (_, _) => { DialogResult = DialogResult.Cancel; Close(); };
    }

    private void Browse()
    {
        // Browsing only applies to the Application kind; for any other kind the button does
        // nothing.
        if ((QuickLaunchKind)cboKind.SelectedItem! != QuickLaunchKind.Application) return;
        using var dialog = new OpenFileDialog { Filter = "Ứng dụng (*.exe)|*.exe|Tất cả file|*.*", CheckFileExists = true };
        if (dialog.ShowDialog(this) == DialogResult.OK) txtTarget.Text = dialog.FileName;
    }

    private void SaveItem()
    {
        // Aliases are trimmed and lower-cased, so " Gh " becomes "gh". A value with inner spaces,
        // such as "my app", is rejected below.
        var alias = txtAlias.Text.Trim().ToLowerInvariant();
        if (string.IsNullOrWhiteSpace(alias) || alias.Any(char.IsWhiteSpace))
        {
            MessageBox.Show(this, "Alias không được trống hoặc chứa khoảng trắng.");
            return;
        }
        var existing = QuickLaunchRepository.Find(alias);
        // A match with the same Id is the command being edited, so keeping its own alias is
        // allowed.
        if (existing != null && existing.Id != _item.Id)
        {
            MessageBox.Show(this, "Alias này đã tồn tại.");
            return;
        }

        _item.Alias = alias;
        // An empty display name falls back to the alias.
        _item.DisplayName = string.IsNullOrWhiteSpace(txtName.Text) ? alias : txtName.Text.Trim();
        _item.Kind = (QuickLaunchKind)cboKind.SelectedItem!;
        _item.Target = txtTarget.Text.Trim();
        _item.Arguments = txtArgs.Text.Trim();
        _item.IsPinned = chkPinned.Checked;
        try
        {
            QuickLaunchRepository.Save(_item);
            DialogResult = DialogResult.OK;
            Close();
        }
        catch (Exception ex)
        {
            // On failure the dialog stays open and DialogResult is left unset.
            MessageBox.Show(this, ex.Message, "Không lưu được alias", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}
