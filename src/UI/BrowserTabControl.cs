/*
 * Owner-drawn tab strip for a browser window. The host supplies per-tab state through delegate
 * properties: loading, pinned, muted, playing audio, group color, tooltip text and spinner frame.
 * OnDrawItem reads these to paint each tab and records each tab's close-button and speaker
 * rectangles, keyed by tab index. The mouse handlers hit-test against those rectangles. The
 * control never adds, removes or moves pages itself; it raises events for the host to act on. A
 * page whose Name equals AddTabKey is drawn and handled as the "+" button, and tab widths are
 * recomputed on resize and when compact mode changes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using BrowserPro.Core;

namespace BrowserPro.UI;

public class BrowserTabControl : TabControl
{
    /// <summary>
    /// Marker stored in TabPage.Name for the "+" page. That page is left out of the width
    /// calculation, hover, tooltips, double-click and drop targets, and a left click on it raises
    /// AddTabRequested.
    /// </summary>
    public const string AddTabKey = "__add_tab__";

    /// <summary>
    /// Set on left mouse down over a tab. Dragging only starts once the cursor has moved
    /// horizontally further than the system drag width from this point.
    /// </summary>
    private Point _dragStartPoint;
    private bool _isDragging;

    // Compact mode state (grid/vertical layout): shrink tabs.
    private bool _compactMode;

    // Track per-tab hit rects so OnMouseDown can hit-test correctly.
    private readonly Dictionary<int, Rectangle> _closeButtonRects = new();
    /// <summary>
    /// Both dictionaries are rebuilt during painting, so a tab's rectangle exists only after that
    /// tab has been drawn in its current state.
    /// </summary>
    private readonly Dictionary<int, Rectangle> _speakerRects = new();

    /// <summary>
    /// For all three index fields, -1 means no tab.
    /// </summary>
    private int _hoveredCloseIndex = -1;
    private int _hoveredTabIndex = -1;
    private int _dragFromIndex = -1;

    /// <summary>
    /// Re-entry guard. Assigning ItemSize inside RefreshTabMetrics can lead back into it through
    /// layout and OnResize.
    /// </summary>
    private bool _refreshingTabMetrics;

    public event Action<int>? CloseTabRequested;

    public event Action? AddTabRequested;

    /// <summary>
    /// Arguments are (source index, target index); the host performs the actual move.
    /// </summary>
    public event Action<int, int>? ReorderRequested;

    public event Action<int>? HoverTabChanged;

    public event Action? HoverTabCleared;

    public event Action<int>? TabDoubleClicked;

    /// <summary>
    /// Argument is a direction: -1 for wheel up (positive Delta), +1 for wheel down.
    /// </summary>
    public event Action<int>? TabWheelRequested;

    public bool AdaptiveWidthEnabled { get; set; } = true;

    public bool CloseButtonOnlyOnHover { get; set; } = true;

    public bool MiddleClickCloseEnabled { get; set; } = true;

    public bool WheelSwitchEnabled { get; set; } = true;

    /// <summary>
    /// Used only when AdaptiveWidthEnabled is true; compact mode narrows both bounds further.
    /// </summary>
    public int MinimumTabWidth { get; set; } = 96;

    public int MaximumTabWidth { get; set; } = 220;

    /// <summary>Return true for tabs currently waiting on a load/operation to complete.</summary>
    public Func<int, bool>? IsTabLoading { get; set; }

    /// <summary>Return true if the tab at given index is pinned.</summary>
    public Func<int, bool>? IsTabPinned { get; set; }

    /// <summary>Return true if the tab is muted.</summary>
    public Func<int, bool>? IsTabMuted { get; set; }

    /// <summary>Return true if audio(or video) is currently playing in the tab.</summary>
    public Func<int, bool>? IsTabPlayingAudio { get; set; }

    /// <summary>Current spinner frame.</summary>
    public Func<int>? SpinnerFrame { get; set; }

    /// <summary>Tool tip for a specific tab (URL or status).</summary>
    public Func<int, string>? GetTabToolTip { get; set; }

    /// <summary>Return the tab group color (if tab belongs to a group).</summary>
    public Func<int, Color?>? GetTabGroupColor { get; set; }

    /// <summary>Raised when the speaker icon of a tab is clicked.</summary>
    public event Action<int>? SpeakerClicked;

    public BrowserTabControl()
    {
        // The native control still paints the strip, and because DrawMode is owner-draw it calls
        // OnDrawItem for each tab.
        SetStyle(ControlStyles.UserPaint, false);
        SetStyle(ControlStyles.OptimizedDoubleBuffer, true);

        DrawMode = TabDrawMode.OwnerDrawFixed;
        Appearance = TabAppearance.Normal;
        Alignment = TabAlignment.Top;
        Multiline = false;
        HotTrack = true;
        // Default tab width large enough to comfortably fit a close button
        // and a reasonable title; SizeMode = Fixed pins the width.
        ItemSize = new Size(190, 34);
        SizeMode = TabSizeMode.Fixed;
        Padding = new Point(12, 5);
        ShowToolTips = true;
    }

    /// <summary>
    /// Compact mode (notebook-style grid): reduced item height and width so
    /// more tabs fit per visible row.
    /// </summary>
    public void SetCompactMode(bool compact)
    {
        // Changing the mode immediately recomputes ItemSize for the new height and width bounds.
        _compactMode = compact;
        RefreshTabMetrics();
    }

    /// <summary>
    /// Adaptive width: distribute available client width across current tabs
    /// (Chrome-like) bounded by <see cref="MinimumTabWidth"/> /
    /// <see cref="MaximumTabWidth"/>. Compact mode overrides the bounds.
    /// </summary>
    public void RefreshTabMetrics()
    {
        // Skips re-entrant calls and calls made while the control is being torn down.
        if (_refreshingTabMetrics || IsDisposed || Disposing)
        {
            return;
        }

        _refreshingTabMetrics = true;
        try
        {
            // Counts real tabs only. The floor of 1 avoids dividing by zero when only the "+" page
            // exists or there are no pages.
            var normalTabCount = Math.Max(1, TabPages.Cast<TabPage>().Count(p => p.Name != AddTabKey));
            var targetHeight = _compactMode ? 30 : 34;

            var baseWidth = _compactMode ? 132 : 190;
            // Normal mode with defaults gives min = max(60, 96) = 96 and max = max(96, 220) = 220.
            // Compact mode gives min = min(74, 96) = 74 and max = min(150, 220) = 150.
            var minWidth = _compactMode ? Math.Min(74, MinimumTabWidth) : Math.Max(60, MinimumTabWidth);
            var maxWidth = _compactMode ? Math.Min(150, MaximumTabWidth) : Math.Max(minWidth, MaximumTabWidth);

            // Reserve only enough space for the native TabControl scroll
            // buttons. Reserving space for the "+" page made Edge-style tabs
            // look artificially narrow and hid titles unnecessarily.
            var usable = Math.Max(240, ClientSize.Width - 46);
            // Example: a width of 1000 gives usable 954. With 5 tabs, 954/5 = 190, which lies
            // inside [96, 220], so tabs are 190 wide. With 20 tabs, 47 is clamped up to 96.
            var tabWidth = AdaptiveWidthEnabled
                ? Math.Clamp(usable / normalTabCount, minWidth, maxWidth)
                : baseWidth;

            var newSize = new Size(tabWidth, targetHeight);
            // Assigns only on change, so an unchanged size does not trigger another relayout.
            if (ItemSize != newSize)
            {
                ItemSize = newSize;
            }

            Invalidate();
        }
        finally
        {
            _refreshingTabMetrics = false;
        }
    }

    protected override void OnResize(EventArgs e)
    {
        base.OnResize(e);
        RefreshTabMetrics();
    }

    /// <summary>
    /// Mono keeps showing the page that used to sit at the selected index when a page is inserted
    /// there, so once the insert is done only the selected page is left visible.
    /// </summary>
    protected override void OnControlAdded(ControlEventArgs e)
    {
        base.OnControlAdded(e);
        // Runs only on the Mono runtime and only once a handle exists. BeginInvoke defers the
        // fix-up until the insertion has finished.
        if (Type.GetType("Mono.Runtime") == null || !IsHandleCreated) return;
        BeginInvoke(new Action(() =>
        {
            int selected = SelectedIndex;
            // No selection means there is nothing to correct.
            if (selected < 0) return;
            // Selecting a page shows it and hides the page selected before, so each page left
            // showing is selected once and then the right one again.
            for (int i = 0; i < TabPages.Count; i++)
                if (i != selected && TabPages[i].Visible) { SelectedIndex = i; SelectedIndex = selected; }
            // If the selected page itself ended up hidden, deselecting and reselecting it forces
            // it to be shown.
            if (!TabPages[selected].Visible) { SelectedIndex = -1; SelectedIndex = selected; }
        }));
    }

    public bool IsAddTab(int index)
    {
        // Out-of-range indices return false rather than throwing.
        return index >= 0 && index < TabPages.Count && TabPages[index].Name == AddTabKey;
    }

    /// <summary>
    /// Paints one tab left to right: background, bottom border, optional group strip, spinner or
    /// favicon, speaker icon, title, then close button. It also refreshes that tab's hit rectangles
    /// for the mouse handlers.
    /// </summary>
    protected override void OnDrawItem(DrawItemEventArgs e)
    {
        if (e.Index < 0 || e.Index >= TabPages.Count)
        {
            return;
        }

        var page = TabPages[e.Index];
        var rect = GetTabRect(e.Index);
        var selected = e.Index == SelectedIndex;
        var isAddTab = page.Name == AddTabKey;

        using (var bg = new SolidBrush(selected ? ThemeManager.TabActiveBackground : ThemeManager.TabInactiveBackground))
        {
            e.Graphics.FillRectangle(bg, rect);
        }

        e.Graphics.DrawLine(new Pen(ThemeManager.BorderColor), rect.Left, rect.Bottom - 1, rect.Right, rect.Bottom - 1);

        // Tab group indicator (colored strip along the top edge of each tab)
        var groupColor = isAddTab ? null : GetTabGroupColor?.Invoke(e.Index);
        if (groupColor.HasValue)
        {
            using var gb = new SolidBrush(groupColor.Value);
            e.Graphics.FillRectangle(gb, rect.Left, rect.Top, rect.Width, 3);
        }

        if (isAddTab)
        {
            // The "+" page has no close or speaker area, so clicks on it fall through to the
            // AddTabRequested branch in OnMouseDown.
            _closeButtonRects.Remove(e.Index);
            _speakerRects.Remove(e.Index);
            TextRenderer.DrawText(
                e.Graphics,
                "+",
                new Font(Font.FontFamily, 12f, FontStyle.Bold),
                rect,
                ThemeManager.TextColor,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
            return;
        }

        var isPinned = IsTabPinned?.Invoke(e.Index) ?? false;
        var isLoading = IsTabLoading?.Invoke(e.Index) ?? false;
        var isMuted = IsTabMuted?.Invoke(e.Index) ?? false;
        // Muted takes priority, so a muted tab shows the muted icon even while audio plays.
        var isPlaying = !isMuted && (IsTabPlayingAudio?.Invoke(e.Index) ?? false);

        // Pinned tabs skip the close button entirely (Chrome behavior).
        var paddingLeft = rect.Left + 8;
        const int iconSize = 16;

        if (isLoading)
        {
            // Vertically centred; for example, a height of 34 puts the 16px icon at rect.Top + 9.
            DrawSpinner(e.Graphics, paddingLeft, rect.Top + (rect.Height - iconSize) / 2, iconSize);
        }
        else if (ImageList != null && page.ImageIndex >= 0 && page.ImageIndex < ImageList.Images.Count)
        {
            var img = ImageList.Images[page.ImageIndex];
            e.Graphics.DrawImage(img, paddingLeft, rect.Top + (rect.Height - iconSize) / 2, iconSize, iconSize);
        }
        // Advances even when no icon was drawn, so titles line up across tabs.
        paddingLeft += iconSize + 6;

        // Cleared before the pinned check so a pinned tab never keeps a stale speaker hit area; it
        // is re-added below only when the icon is drawn.
        _speakerRects.Remove(e.Index);

        if (isPinned)
        {
            // pinned tab: only favicon (taken above). No mute, no close.
            _closeButtonRects.Remove(e.Index);
            // Pinned tabs also draw no title, only the icon or spinner.
            return;
        }

        if (isMuted || isPlaying)
        {
            var speakerText = isMuted ? "🔇" : "🔊";
            // An 18px-wide column at full tab height, which also serves as the click target for
            // SpeakerClicked.
            var rectSpk = new Rectangle(paddingLeft, rect.Top, 18, rect.Height);
            TextRenderer.DrawText(e.Graphics, speakerText, Font, rectSpk,
                ThemeManager.TextColor, TextFormatFlags.VerticalCenter);
            _speakerRects[e.Index] = rectSpk;
            paddingLeft += 18;
        }

        var closeButtonSize = 16;
        // 16px square, 8px in from the right edge and vertically centred.
        var closeRect = new Rectangle(
            rect.Right - closeButtonSize - 8,
            rect.Top + ((rect.Height - closeButtonSize) / 2),
            closeButtonSize,
            closeButtonSize);

        // When CloseButtonOnlyOnHover is set, the close button appears only on the selected tab,
        // the hovered tab or a tab whose close area is hovered.
        var showCloseHere = !CloseButtonOnlyOnHover
                            || selected
                            || e.Index == _hoveredTabIndex
                            || e.Index == _hoveredCloseIndex;
        if (showCloseHere)
        {
            _closeButtonRects[e.Index] = closeRect;
        }
        else
        {
            // Removing the rectangle makes a hidden close button unclickable, because OnMouseDown
            // only tests stored rectangles.
            _closeButtonRects.Remove(e.Index);
        }

        // Example: a 190-wide tab at x = 0 with no speaker icon has its title starting at 30 and
        // its close button at 166, giving a title width of 166 - 30 - 4 = 132. The floor of 10
        // keeps very narrow tabs drawable.
        var titleWidth = Math.Max(10, closeRect.Left - paddingLeft - 4);
        var titleRect = new Rectangle(paddingLeft, rect.Top, titleWidth, rect.Height);

        // A blank or whitespace-only page title is replaced by a fixed placeholder label.
        var title = string.IsNullOrWhiteSpace(page.Text) ? "Trang mới" : page.Text;
        TextRenderer.DrawText(
            e.Graphics,
            title,
            Font,
            titleRect,
            ThemeManager.TextColor,
            TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);

        var isCloseHover = e.Index == _hoveredCloseIndex;
        // The translucent accent circle appears only while the pointer is over this tab's close
        // area.
        if (showCloseHere || isCloseHover)
        {
            if (isCloseHover)
            {
                using (var hovBrush = new SolidBrush(Color.FromArgb(60, ThemeManager.AccentColor)))
                {
                    e.Graphics.FillEllipse(hovBrush, closeRect);
                }
            }

            var penClose = new Pen(ThemeManager.SubTextColor, 1.4f);
            try
            {
                e.Graphics.DrawLine(penClose, closeRect.Left + 4, closeRect.Top + 4, closeRect.Right - 4, closeRect.Bottom - 4);
                e.Graphics.DrawLine(penClose, closeRect.Right - 4, closeRect.Top + 4, closeRect.Left + 4, closeRect.Bottom - 4);
            }
            finally
            {
                penClose.Dispose();
            }
        }
    }

    private void DrawSpinner(Graphics g, int x, int y, int size)
    {
        // With no SpinnerFrame callback the arc stays at frame 0.
        var frame = SpinnerFrame?.Invoke() ?? 0;
        using var pen = new Pen(ThemeManager.AccentColor, 2f);
        var rect = new Rectangle(x, y, size, size);
        // classic 8-frame spinner via rotating arcs
        var angle = (frame * 45) % 360;
        g.DrawArc(pen, rect, angle, 270);
    }

    /// <summary>
    /// Updates the hovered tab, the per-tab tooltip and the hovered close button, and starts a drag
    /// once the threshold is passed. Each change invalidates so OnDrawItem can show or hide close
    /// buttons.
    /// </summary>
    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);

        var hoveredTab = -1;
        for (var i = 0; i < TabPages.Count; i++)
        {
            if (IsAddTab(i)) continue;
            if (GetTabRect(i).Contains(e.Location))
            {
                hoveredTab = i;
                break;
            }
        }

        // Hover events fire only when the hovered tab changes, not on every mouse move.
        if (hoveredTab != _hoveredTabIndex)
        {
            _hoveredTabIndex = hoveredTab;
            if (hoveredTab >= 0)
            {
                HoverTabChanged?.Invoke(hoveredTab);
            }
            else
            {
                HoverTabCleared?.Invoke();
            }
            Invalidate();
        }

        // Apply tooltip per tab (URL or status)
        for (var i = 0; i < TabPages.Count; i++)
        {
            if (IsAddTab(i)) continue;
            if (GetTabRect(i).Contains(e.Location))
            {
                if (GetTabToolTip != null)
                {
                    // Tooltip text is fetched at hover time, so the native tooltip shows current
                    // URL or status text.
                    TabPages[i].ToolTipText = GetTabToolTip(i);
                }
                break;
            }
        }

        var hoveredCloseIndex = -1;
        // Hit-tests against rectangles from the last paint, so only visible close buttons can
        // become hovered.
        foreach (var entry in _closeButtonRects)
        {
            if (entry.Value.Contains(e.Location))
            {
                hoveredCloseIndex = entry.Key;
                break;
            }
        }

        if (hoveredCloseIndex != _hoveredCloseIndex)
        {
            _hoveredCloseIndex = hoveredCloseIndex;
            Invalidate();
        }

        // Only horizontal movement counts toward starting a drag, because tabs are reordered along
        // one row.
        if (_dragFromIndex >= 0 && e.Button == MouseButtons.Left && !_isDragging)
        {
            var dx = Math.Abs(e.X - _dragStartPoint.X);
            if (dx > SystemInformation.DragSize.Width)
            {
                _isDragging = true;
                Cursor = Cursors.Hand;
            }
        }
    }

    protected override void OnMouseLeave(EventArgs e)
    {
        base.OnMouseLeave(e);
        // Clears hover state only if some was set, avoiding redundant events and repaints.
        if (_hoveredCloseIndex != -1 || _hoveredTabIndex != -1)
        {
            _hoveredCloseIndex = -1;
            _hoveredTabIndex = -1;
            HoverTabCleared?.Invoke();
            Invalidate();
        }
    }

    /// <summary>
    /// Checks in priority order: middle-click close, close button, speaker icon, "+" page, then
    /// recording a possible drag start. Each early return skips base.OnMouseDown, so MouseDown
    /// subscribers do not see those clicks.
    /// </summary>
    protected override void OnMouseDown(MouseEventArgs e)
    {
        // Middle-click closes tab (browsers behavior): only when the cursor
        // is over a non-add tab.
        if (e.Button == MouseButtons.Middle && MiddleClickCloseEnabled)
        {
            for (var i = 0; i < TabPages.Count; i++)
            {
                if (GetTabRect(i).Contains(e.Location) && !IsAddTab(i))
                {
                    CloseTabRequested?.Invoke(i);
                    return;
                }
            }
        }

        if (e.Button == MouseButtons.Left)
        {
            foreach (var entry in _closeButtonRects)
            {
                if (entry.Value.Contains(e.Location))
                {
                    CloseTabRequested?.Invoke(entry.Key);
                    return;
                }
            }

            foreach (var entry in _speakerRects)
            {
                if (entry.Value.Contains(e.Location))
                {
                    SpeakerClicked?.Invoke(entry.Key);
                    return;
                }
            }

            for (var i = 0; i < TabPages.Count; i++)
            {
                if (GetTabRect(i).Contains(e.Location))
                {
                    if (IsAddTab(i))
                    {
                        AddTabRequested?.Invoke();
                        return;
                    }

                    // Records the drag source; _isDragging stays false until OnMouseMove sees
                    // enough movement.
                    _dragFromIndex = i;
                    _dragStartPoint = e.Location;
                    _isDragging = false;
                    break;
                }
            }
        }

        base.OnMouseDown(e);
    }

    protected override void OnMouseDoubleClick(MouseEventArgs e)
    {
        base.OnMouseDoubleClick(e);
        if (e.Button != MouseButtons.Left)
        {
            return;
        }

        for (var i = 0; i < TabPages.Count; i++)
        {
            if (IsAddTab(i))
            {
                continue;
            }

            if (GetTabRect(i).Contains(e.Location))
            {
                TabDoubleClicked?.Invoke(i);
                return;
            }
        }
    }

    protected override void OnMouseWheel(MouseEventArgs e)
    {
        base.OnMouseWheel(e);
        if (!WheelSwitchEnabled)
        {
            return;
        }

        if (e.Delta == 0)
        {
            return;
        }

        // Wheel up (positive Delta) asks for the previous tab; wheel down asks for the next.
        TabWheelRequested?.Invoke(e.Delta > 0 ? -1 : 1);
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
        base.OnMouseUp(e);

        // Reorders only after a real drag and only onto a different, non-"+" tab. Releasing
        // outside every tab does nothing.
        if (_isDragging && _dragFromIndex >= 0)
        {
            for (var i = 0; i < TabPages.Count; i++)
            {
                if (GetTabRect(i).Contains(e.Location) && !IsAddTab(i) && i != _dragFromIndex)
                {
                    ReorderRequested?.Invoke(_dragFromIndex, i);
                    break;
                }
            }
        }

        // Drag state is always reset on release, whether or not a reorder was raised.
        _dragFromIndex = -1;
        _isDragging = false;
        Cursor = Cursors.Default;
    }
}
