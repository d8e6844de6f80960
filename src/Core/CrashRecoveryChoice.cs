namespace BrowserPro.Core;

/// <summary>
/// Phuong an phuc hoi khi phien ban dang dung khong mo duoc do loi
/// hoac mot thanh phan mo rong moi bi hong.
/// </summary>
public enum CrashRecoveryChoice
{
    /// <summary>
    /// Starts safely with a brand-new profile.
    /// </summary>
    SafeStartFreshProfile,
    BlankTabExistingProfile,
    RestorePreviousSession,
    Cancel
}
