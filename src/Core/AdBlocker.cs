/*
 * Decides whether a request URL should be blocked. It uses a blocked-host set and an allowed-host
 * set, plus optional URL substring patterns and a tracker heuristic that are switched on by
 * settings. Reload fills both sets from an embedded list resource and the custom rules file, and
 * the static constructor calls it once before first use. SetCustomRulesText writes the rules file
 * and then reloads. ShouldBlock first exempts requests related to the page's own host, then checks
 * the allowed set, the blocked set, the common patterns and finally the tracker heuristic.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace BrowserPro.Core
{
    public static class AdBlocker
    {
        private static readonly object Lock = new();
        private static HashSet<string> _blockedDomains = new(StringComparer.OrdinalIgnoreCase);
        private static HashSet<string> _allowedDomains = new(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Plain substrings matched anywhere in the lowered URL, path and query included, not just
        /// the host.
        /// </summary>
        private static readonly string[] CommonPatterns = new[] { "/ads/", "/adserver", "/adserve", "/advert", "/banner", "/tracking", "/tracker", "/analytics.js", "doubleclick.net", "googlesyndication.com", "googleadservices.com", "adservice.google.", "facebook.net/tr/", "connect.facebook.net/en_US/fbevents", "pixel.", "/pixel?", "utm_source=ad", "adnxs.com", "taboola.com", "outbrain.com" };

        static AdBlocker() => Reload();

        public static void Reload()
        {
            // Fresh sets are built outside the lock, so a failed or partial load never touches the
            // sets in use until the swap below.
            var blocked = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var allowed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            LoadEmbedded(blocked);
            LoadCustom(blocked, allowed);
            // Both references are replaced together under Lock, so the two sets are published as a
            // matching pair.
            lock (Lock) { _blockedDomains = blocked; _allowedDomains = allowed; }
        }

        public static string GetCustomRulesText()
        {
            // A missing file or any read error gives an empty string.
            try { return File.Exists(AppPaths.CustomAdBlockListFile) ? File.ReadAllText(AppPaths.CustomAdBlockListFile) : ""; } catch { return ""; }
        }

        public static void SetCustomRulesText(string text)
        {
            // Write errors are swallowed, but Reload still runs, so the sets match whatever the
            // file now holds.
            try { File.WriteAllText(AppPaths.CustomAdBlockListFile, text ?? ""); } catch { }
            Reload();
        }

        /// <summary>
        /// Without a page URL, the same-host and dependency exemptions and the tracker heuristic
        /// are all skipped.
        /// </summary>
        public static bool IsBlocked(string url) => ShouldBlock(url, null);

        public static bool ShouldBlock(string url, string? pageUrl)
        {
            // Empty, relative or unparsable URLs are never blocked.
            if (string.IsNullOrWhiteSpace(url) || !Uri.TryCreate(url, UriKind.Absolute, out var uri)) return false;
            // A trailing dot is dropped so that "ads.example.com." matches the entry
            // "ads.example.com".
            var host = uri.Host.TrimEnd('.');
            if (host.Length == 0) return false;
            if (!string.IsNullOrWhiteSpace(pageUrl) && Uri.TryCreate(pageUrl, UriKind.Absolute, out var pageUri))
            {
                if (SameRegistrableHost(pageUri.Host, host)) return false;
                if (IsKnownApplicationDependency(pageUri.Host, host)) return false;
            }
            // The allowed set is checked first, so an "@@" exception overrides a blocked entry for
            // the same host or parent.
            if (MatchesDomainOrParent(_allowedDomains, host)) return false;
            if (MatchesDomainOrParent(_blockedDomains, host)) return true;
            // The patterns apply only when both settings are on.
            if (SettingsManager.Current.EnhancedAdBlockEnabled && SettingsManager.Current.BlockCommonAdUrlPatterns)
            {
                var lower = url.ToLowerInvariant();
                foreach (var p in CommonPatterns) if (lower.Contains(p, StringComparison.OrdinalIgnoreCase)) return true;
            }
            if (SettingsManager.Current.BlockKnownTrackers && !string.IsNullOrWhiteSpace(pageUrl) && Uri.TryCreate(pageUrl, UriKind.Absolute, out var pageUri2) && !SameRegistrableHost(pageUri2.Host, host) && LooksLikeTracker(url)) return true;
            return false;
        }

        public static bool IsThirdParty(string requestUrl, string pageUrl)
        {
            // If either URL fails to parse, the request is reported as not third-party.
            if (!Uri.TryCreate(requestUrl, UriKind.Absolute, out var r) || !Uri.TryCreate(pageUrl, UriKind.Absolute, out var p)) return false;
            return !SameRegistrableHost(r.Host, p.Host);
        }

        private static bool IsKnownApplicationDependency(string pageHost, string requestHost)
        {
            // Allow Google's own application/static endpoints on Google products.
            pageHost = pageHost.Trim('.').ToLowerInvariant();
            requestHost = requestHost.Trim('.').ToLowerInvariant();
            // Matching on an exact host or a dot-prefixed suffix means that maps.google.com
            // counts, while notgoogle.com does not.
            return (pageHost == "google.com" || pageHost.EndsWith(".google.com")) &&
                   (requestHost == "gstatic.com" || requestHost.EndsWith(".gstatic.com") ||
                    requestHost == "googleapis.com" || requestHost.EndsWith(".googleapis.com") ||
                    requestHost == "googleusercontent.com" || requestHost.EndsWith(".googleusercontent.com"));
        }

        private static bool LooksLikeTracker(string url)
        {
            var lower = url.ToLowerInvariant();
            // Plain substring tests over the lowered URL, so "/pixel.gif" or "?analytics=1"
            // anywhere in the URL match.
            return lower.Contains("track") || lower.Contains("analytics") || lower.Contains("pixel") || lower.Contains("telemetry") || lower.Contains("beacon") || lower.Contains("collect?");
        }

        private static bool SameRegistrableHost(string a, string b)
        {
            a = a.Trim('.').ToLowerInvariant(); b = b.Trim('.').ToLowerInvariant();
            // Hosts match only when they are equal or one is a dot-suffix of the other. There is
            // no public-suffix logic, so sibling subdomains are treated as different.
            return a == b || a.EndsWith("." + b) || b.EndsWith("." + a);
        }

        /// <summary>
        /// Walks from the full host up through its parents. For a.b.example.com it tests
        /// a.b.example.com, b.example.com, example.com and then com.
        /// </summary>
        private static bool MatchesDomainOrParent(HashSet<string> set, string host)
        {
            var h = host;
            while (h.Length > 0)
            {
                if (set.Contains(h)) return true;
                var i = h.IndexOf('.');
                // Stops when no dot remains or the dot is the last character, so no empty label is
                // ever looked up.
                if (i < 0 || i == h.Length - 1) break;
                h = h.Substring(i + 1);
            }
            return false;
        }

        private static void LoadEmbedded(HashSet<string> blocked)
        {
            try
            {
                var asm = Assembly.GetExecutingAssembly();
                // Uses the first manifest resource whose name ends with "adblock-list.txt",
                // ignoring case. If there is none, nothing embedded is loaded.
                var name = asm.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith("adblock-list.txt", StringComparison.OrdinalIgnoreCase));
                if (name == null) return;
                using var s = asm.GetManifestResourceStream(name); if (s == null) return;
                using var r = new StreamReader(s);
                string? line;
                // Each line goes through NormalizeDomain, and lines that reduce to an empty string
                // are skipped.
                while ((line = r.ReadLine()) != null) { var d = NormalizeDomain(line); if (d.Length > 0) blocked.Add(d); }
            }
            catch { }
        }

        private static void LoadCustom(HashSet<string> blocked, HashSet<string> allowed)
        {
            try
            {
                if (!File.Exists(AppPaths.CustomAdBlockListFile)) return;
                foreach (var raw in File.ReadLines(AppPaths.CustomAdBlockListFile))
                {
                    var line = raw.Trim();
                    // Blank lines and lines starting with '!' or '#' are treated as comments.
                    if (line.Length == 0 || line.StartsWith('!') || line.StartsWith('#')) continue;
                    // A leading "@@" marks the rule as an exception, so it goes to the allowed
                    // set.
                    bool exception = line.StartsWith("@@", StringComparison.Ordinal);
                    if (exception) line = line.Substring(2);
                    if (line.StartsWith("||")) line = line.Substring(2);
                    // Everything from the first '^' onward is discarded, along with any options
                    // after it. For example, "@@||cdn.example.com^$script" becomes
                    // "cdn.example.com" and is added to the allowed set.
                    int dollar = line.IndexOf('^'); if (dollar >= 0) line = line.Substring(0, dollar);
                    var d = NormalizeDomain(line);
                    if (d.Length == 0) continue;
                    if (exception) allowed.Add(d); else blocked.Add(d);
                }
            }
            catch { }
        }

        /// <summary>
        /// Reduces a list line to a bare host. Hosts-file lines keep only their second token, URLs
        /// give their host, and outer dots are trimmed, so ".example.com" becomes "example.com".
        /// Any result that still contains '/', such as "/ads/", is rejected as empty.
        /// </summary>
        private static string NormalizeDomain(string value)
        {
            var v = (value ?? "").Trim();
            if (v.Length == 0 || v.StartsWith('#') || v.StartsWith('!')) return "";
            var parts = v.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length >= 2 && (parts[0] == "0.0.0.0" || parts[0] == "127.0.0.1" || parts[0] == "::1")) v = parts[1];
            if (Uri.TryCreate(v, UriKind.Absolute, out var uri)) v = uri.Host;
            v = v.Trim().TrimStart('.').TrimEnd('.');
            return v.Contains('/') ? "" : v;
        }
    }
}
