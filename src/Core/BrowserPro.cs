/*
 * Hosts Chrome-style extensions inside WebView2 pages, and keeps per-extension key-value storage
 * and browsing history on disk. AttachAsync registers one bridge script per enabled extension,
 * which defines chrome.* and browserPro shims. It also registers that extension's content scripts,
 * each guarded by a page-side URL test and timed by its run_at value, and then subscribes
 * HandleWebMessage. Page-side calls post JSON messages tagged bpExt. HandleWebMessage checks the
 * sender and the settings before it writes to ExtensionStorage, logs, or sets badges and context
 * menus. ExtensionStorage keeps one JSON file per extension id behind a single lock, and
 * HistoryManager keeps visits in memory, newest first, saving the whole list after each change and
 * raising a version counter.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Data.Sqlite;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.WinForms;
using Microsoft.Win32;

namespace BrowserPro.Core
{
    /// <summary>
    /// Turns extension URL patterns into two forms: C# matches, used to check message senders, and
    /// JavaScript regex literals, used to guard content scripts. Only wildcard characters are
    /// special, and every other character matches literally.
    /// </summary>
    public static class ExtensionMatchPattern
    {
        public static bool IsMatch(string url, string pattern)
        {
            if (string.IsNullOrWhiteSpace(url) || string.IsNullOrWhiteSpace(pattern)) return false;
            // "<all_urls>" accepts only http and https URLs, so file: and about: pages never match
            // it.
            if (pattern == "<all_urls>") return url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase);
            try
            {
                string rx = "^" + Regex.Escape(pattern).Replace("\\*", ".*").Replace("\\?", ".") + "$";
                // A match that runs past 100 ms throws, and an invalid pattern also throws; the
                // catch turns both into false.
                return Regex.IsMatch(url, rx, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant, TimeSpan.FromMilliseconds(100));
            }
            catch { return false; }
        }
        /// <summary>
        /// Builds a JavaScript boolean expression that tests location.href in the page: true when
        /// any include regex matches and no exclude regex does. An empty include list gives
        /// "false", so the script never runs. For example, include ["&lt;all_urls&gt;"] with no
        /// excludes gives "((/^https?:\/\//i.test(location.href)))&amp;&amp;!(false)".
        /// </summary>
        public static string BuildJavaScriptCondition(IEnumerable<string> include, IEnumerable<string>? exclude = null)
        {
            var inc = include.Where(x => !string.IsNullOrWhiteSpace(x)).Select(ToJsRegex).ToArray();
            var exc = (exclude ?? Array.Empty<string>()).Where(x => !string.IsNullOrWhiteSpace(x)).Select(ToJsRegex).ToArray();
            string a = inc.Length == 0 ? "false" : "(" + string.Join("||", inc.Select(x => x + ".test(location.href)")) + ")";
            string b = exc.Length == 0 ? "false" : "(" + string.Join("||", exc.Select(x => x + ".test(location.href)")) + ")";
            return $"({a})&&!({b})";
        }
        private static string ToJsRegex(string pattern)
        {
            if (pattern == "<all_urls>") return "/^https?:\\/\\//i";
            // .NET escaping is reused, "\*" becomes ".*", and forward slashes are escaped so they
            // do not end the JS literal. A '?' stays escaped here, so the page-side test matches
            // only a literal question mark.
            string escaped = Regex.Escape(pattern).Replace("\\*", ".*").Replace("/", "\\/");
            return "/^" + escaped + "$/i";
        }
    }

    public static class ExtensionRuntime
    {
        /// <summary>
        /// Each call subscribes another WebMessageReceived handler, so a second call on the same
        /// core would handle every message twice.
        /// </summary>
        public static async Task AttachAsync(CoreWebView2 core, bool incognito)
        {
            foreach (var ext in ExtensionManager.GetEnabled(incognito))
                await AttachExtensionAsync(core, ext, true);
            core.WebMessageReceived += (_, e) => HandleWebMessage(core, e);
        }

        /// <summary>
        /// Registers the bridge first and then each content script. A failure in any registration
        /// skips the remaining ones for this extension and is logged and recorded as a health
        /// error.
        /// </summary>
        public static async Task AttachExtensionAsync(CoreWebView2 core, Models.InstalledExtension ext, bool includeContentScripts)
        {
            try
            {
                await core.AddScriptToExecuteOnDocumentCreatedAsync(BuildBridge(ext));
                // The load is marked successful as soon as the bridge registers, even if a content
                // script registration fails afterwards.
                ExtensionManager.MarkSuccessfulLoad(ext.Id);
                if (includeContentScripts)
                {
                    foreach (var script in ext.Manifest.ContentScripts)
                    {
                        string condition = ExtensionMatchPattern.BuildJavaScriptCondition(script.Matches, script.ExcludeMatches);
                        var body = BuildContentBody(ext, script);
                        // A script entry whose files are all missing or lie outside the extension
                        // folder gives an empty body, and nothing is registered for it.
                        if (!string.IsNullOrWhiteSpace(body))
                        {
                            string wrapped = ScheduleByRunAt(script.RunAt, body);
                            // The outer try logs errors from the URL condition or the scheduling
                            // code, tagged with the extension name. The name is escaped by Js
                            // because it sits inside a single-quoted string, and the braces are
                            // doubled because the string is interpolated.
                            await core.AddScriptToExecuteOnDocumentCreatedAsync($@"(()=>{{try{{if({condition}){{{wrapped}}}}}catch(e){{console.error('[BrowserPro Extension {Js(ext.Manifest.Name)}]',e);}}}})();");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExtensionManager.Log(ext.Id, "Attach failed: " + ex.Message);
                ExtensionHealthManager.RecordError(ext.Id, ex.Message);
            }
        }

        /// <summary>
        /// Maps the manifest run_at value, compared case-insensitively: "document_start" runs at
        /// once, and "document_end" waits for DOMContentLoaded unless parsing has already finished.
        /// Anything else, including null, waits for window load and then a zero-delay timeout. The
        /// inner try is needed because callbacks fire after the outer try has already returned.
        /// </summary>
        private static string ScheduleByRunAt(string runAt, string body)
        {
            string inner = "()=>{try{" + body + "}catch(e){console.error('[BrowserPro extension content script]',e);}}";
            return (runAt ?? "document_idle").ToLowerInvariant() switch
            {
                "document_start" => "(" + inner + ")();",
                "document_end" => "if(document.readyState==='loading')document.addEventListener('DOMContentLoaded'," + inner + ",{once:true});else(" + inner + ")();",
                _ => "if(document.readyState==='complete')setTimeout(" + inner + ",0);else window.addEventListener('load',()=>setTimeout(" + inner + ",0),{once:true});"
            };
        }

        /// <summary>
        /// Adds the CSS files first, as style elements, and then the JS files, each group in
        /// manifest order. All JS file text is joined into one function body, so top-level
        /// declarations from different files share one scope.
        /// </summary>
        private static string BuildContentBody(Models.InstalledExtension ext, Models.ExtensionContentScript script)
        {
            List<string> parts = new();
            foreach (string css in script.Css)
            {
                // SafeFile gives null for paths that resolve outside the folder; those paths and
                // missing files are skipped without notice.
                string? file = SafeFile(ext.Folder, css);
                if (file != null && File.Exists(file))
                {
                    string text = File.ReadAllText(file);
                    // JsonSerializer.Serialize turns the CSS text into a valid JavaScript string
                    // literal, whatever quotes or newlines it contains.
                    parts.Add($@"var s=document.createElement('style');s.dataset.browserproExtension='{Js(ext.Id)}';s.textContent={JsonSerializer.Serialize(text)};(document.head||document.documentElement).appendChild(s);");
                }
            }
            foreach (string js in script.Js)
            {
                string? file = SafeFile(ext.Folder, js);
                if (file != null && File.Exists(file)) parts.Add(File.ReadAllText(file));
            }
            return string.Join("\n", parts);
        }

        /// <summary>
        /// The storage snapshot, the manifest and the capability flags are written into the script
        /// text once, at attach time. Later documents on the same core therefore start from these
        /// values, not from the current storage file or settings.
        /// </summary>
        private static string BuildBridge(Models.InstalledExtension ext)
        {
            string id = Js(ext.Id);
            var cache = ExtensionStorage.GetAll(ext.Id);
            string cacheJson = JsonSerializer.Serialize(cache);
            string manifestJson = JsonSerializer.Serialize(ext.Manifest);
            string commandsJson = JsonSerializer.Serialize(ext.Manifest.Commands.Select(x => new { id = x.Key, description = x.Value.Description ?? "", key = x.Value.SuggestedKey?.ToString() ?? "" }));
            // Each capability needs its global setting. Tabs, context menus and downloads also
            // need the matching manifest permission, and scripting accepts either "scripting" or
            // "activeTab". Commands and badge depend only on the setting.
            bool tabsPermission = SettingsManager.Current.AllowExtensionTabsApi && ExtensionManager.HasPermission(ext, "tabs");
            bool scriptingPermission = SettingsManager.Current.AllowExtensionScriptingApi && (ExtensionManager.HasPermission(ext, "scripting") || ExtensionManager.HasPermission(ext, "activeTab"));
            bool commandsPermission = SettingsManager.Current.AllowExtensionCommandsApi;
            bool badgePermission = SettingsManager.Current.AllowExtensionBadgeApi;
            bool contextMenusPermission = SettingsManager.Current.AllowExtensionContextMenusApi && ExtensionManager.HasPermission(ext, "contextMenus");
            bool downloadsPermission = SettingsManager.Current.AllowExtensionDownloadsApi && ExtensionManager.HasPermission(ext, "downloads");
            // The window flag stops the shim from running twice in one document. Storage reads
            // come synchronously from the in-page cache. Writes change the cache at once and post
            // {bpExt, ext, op, key, value}, which HandleWebMessage persists only if storage is
            // permitted. Tabs calls report one tab, id 1, for the current page. Context-menu
            // clicks arrive as host messages carrying browserProExtensionContextMenu and this
            // extensionId, and go to listeners added through onClicked.
            return $@"(()=>{{if(window.__browserProExt_{id})return;window.__browserProExt_{id}=true;
const __bpCache={cacheJson}; const __bpManifest={manifestJson}; const __bpTabs={tabsPermission.ToString().ToLowerInvariant()}; const __bpScripting={scriptingPermission.ToString().ToLowerInvariant()};
const __bpPost=(op,key,value)=>chrome.webview.postMessage(JSON.stringify({{bpExt:true,ext:'{id}',op:op,key:key||'',value:value}}));
window.browserPro=window.browserPro||{{}};window.browserPro.extensionId='{id}';
window.browserPro.storage={{get:(k)=>k==null?{{...__bpCache}}:__bpCache[k],set:(k,v)=>{{__bpCache[k]=v;__bpPost('set',k,v);}},remove:(k)=>{{delete __bpCache[k];__bpPost('remove',k);}},clear:()=>{{Object.keys(__bpCache).forEach(k=>delete __bpCache[k]);__bpPost('clear');}}}};
window.browserPro.log=(m)=>__bpPost('log','',String(m));
window.chrome=window.chrome||{{}};chrome.runtime=chrome.runtime||{{}};chrome.runtime.id='{id}';chrome.runtime.lastError=null;
chrome.runtime.getManifest=()=>__bpManifest;
chrome.runtime.getURL=(path='')=>'browserpro-extension://{id}/'+String(path).replace(/^\/+/, '');
chrome.runtime.sendMessage=(message,cb)=>{{__bpPost('message','',message);const r={{ok:true,extensionId:'{id}'}};if(cb)cb(r);return Promise.resolve(r);}};
chrome.storage=chrome.storage||{{}};chrome.storage.local={{
 get:(keys,cb)=>{{let out={{}};if(keys==null)out={{...__bpCache}};else if(typeof keys==='string')out[keys]=__bpCache[keys];else if(Array.isArray(keys))keys.forEach(k=>out[k]=__bpCache[k]);else if(typeof keys==='object')Object.keys(keys).forEach(k=>out[k]=(__bpCache[k]===undefined?keys[k]:__bpCache[k]));if(cb)cb(out);return Promise.resolve(out);}},
 set:(obj,cb)=>{{Object.keys(obj||{{}}).forEach(k=>{{__bpCache[k]=obj[k];__bpPost('set',k,obj[k]);}});if(cb)cb();return Promise.resolve();}},
 remove:(keys,cb)=>{{(Array.isArray(keys)?keys:[keys]).forEach(k=>{{delete __bpCache[k];__bpPost('remove',k);}});if(cb)cb();return Promise.resolve();}},
 clear:(cb)=>{{Object.keys(__bpCache).forEach(k=>delete __bpCache[k]);__bpPost('clear');if(cb)cb();return Promise.resolve();}}
}};
chrome.tabs=chrome.tabs||{{}};
chrome.tabs.getCurrent=(cb)=>{{const t={{id:1,index:0,active:true,url:location.href,title:document.title}};if(cb)cb(t);return Promise.resolve(t);}};
chrome.tabs.query=(query,cb)=>{{const a=__bpTabs?[{{id:1,index:0,active:true,url:location.href,title:document.title}}]:[];if(cb)cb(a);return Promise.resolve(a);}};
chrome.tabs.reload=()=>{{if(!__bpTabs)return Promise.reject(new Error('tabs permission denied'));location.reload();return Promise.resolve();}};
chrome.tabs.update=(tabId,props,cb)=>{{if(!__bpTabs)return Promise.reject(new Error('tabs permission denied'));props=props||tabId||{{}};if(props.url)location.href=props.url;const t={{id:1,active:true,url:location.href,title:document.title}};if(cb)cb(t);return Promise.resolve(t);}};
chrome.scripting=chrome.scripting||{{}};
chrome.scripting.executeScript=async(details)=>{{if(!__bpScripting)throw new Error('scripting/activeTab permission denied');let result;if(typeof details?.func==='function')result=await details.func(...(details.args||[]));else if(typeof details?.code==='string')result=(0,eval)(details.code);return [{{frameId:0,result}}];}};
chrome.scripting.insertCSS=async(details)=>{{if(!__bpScripting)throw new Error('scripting permission denied');const st=document.createElement('style');st.dataset.browserproExtension='{id}';st.textContent=details?.css||'';(document.head||document.documentElement).appendChild(st);return;}};
chrome.action=chrome.action||{{}};
chrome.action.setBadgeText=async(details)=>{{if({badgePermission.ToString().ToLowerInvariant()})__bpPost('badgeText','',String(details?.text||''));}};
chrome.action.setBadgeBackgroundColor=async(details)=>{{if({badgePermission.ToString().ToLowerInvariant()})__bpPost('badgeColor','',String(details?.color||''));}};
chrome.commands=chrome.commands||{{}};
chrome.commands.getAll=(cb)=>{{const a={commandsJson};if(cb)cb(a);return Promise.resolve(a);}};
chrome.contextMenus=chrome.contextMenus||{{}};
const __bpContextListeners=[];chrome.contextMenus.onClicked=chrome.contextMenus.onClicked||{{addListener:(fn)=>{{if(typeof fn==='function')__bpContextListeners.push(fn);}},removeListener:(fn)=>{{const i=__bpContextListeners.indexOf(fn);if(i>=0)__bpContextListeners.splice(i,1);}}}};
chrome.webview.addEventListener('message',(ev)=>{{const m=ev.data;if(!m||!m.browserProExtensionContextMenu||m.extensionId!=='{id}')return;const info={{menuItemId:m.menuItemId,pageUrl:m.pageUrl,selectionText:m.selectionText||'',linkUrl:m.linkUrl||'',srcUrl:m.sourceUrl||''}};const tab={{id:1,index:0,active:true,url:location.href,title:document.title}};__bpContextListeners.slice().forEach(fn=>{{try{{fn(info,tab);}}catch(e){{console.error(e);}}}});}});
chrome.contextMenus.create=(props,cb)=>{{if(!{contextMenusPermission.ToString().ToLowerInvariant()})throw new Error('contextMenus permission denied');const id=String(props?.id||('m_'+Math.random().toString(36).slice(2)));__bpPost('contextCreate',id,{{title:String(props?.title||''),contexts:props?.contexts||['page']}});if(cb)cb();return id;}};
chrome.contextMenus.remove=(id,cb)=>{{__bpPost('contextRemove',String(id),'');if(cb)cb();return Promise.resolve();}};
chrome.contextMenus.removeAll=(cb)=>{{__bpPost('contextRemoveAll','','');if(cb)cb();return Promise.resolve();}};
chrome.downloads=chrome.downloads||{{}};
chrome.downloads.download=async(options,cb)=>{{if(!{downloadsPermission.ToString().ToLowerInvariant()})throw new Error('downloads permission denied');const a=document.createElement('a');a.href=String(options?.url||'');if(options?.filename)a.download=String(options.filename);a.style.display='none';document.documentElement.appendChild(a);a.click();a.remove();const downloadId=Date.now();if(cb)cb(downloadId);return downloadId;}};
window.browserPro.capabilities={{tabs:__bpTabs,scripting:__bpScripting,commands:{commandsPermission.ToString().ToLowerInvariant()},badge:{badgePermission.ToString().ToLowerInvariant()},contextMenus:{contextMenusPermission.ToString().ToLowerInvariant()},downloads:{downloadsPermission.ToString().ToLowerInvariant()}}};
}})();";
        }

        // Receives and handles messages from the injected browserPro/chrome.storage shim.
        // Uses a separate explicit permission setting so storage can be disabled without disabling other extensions.
        public static void HandleWebMessage(CoreWebView2 core, CoreWebView2WebMessageReceivedEventArgs e)
        {
            try
            {
                // The bridge posts JSON text. Anything that does not parse, or lacks a required
                // property, ends in the outer catch and is recorded under "runtime".
                using var doc = JsonDocument.Parse(e.TryGetWebMessageAsString());
                var root = doc.RootElement;
                // Page messages without bpExt set to true are ignored; a bpExt value that is not a
                // boolean throws into the catch.
                if (!root.TryGetProperty("bpExt", out var flag) || !flag.GetBoolean()) return;
                string extId = root.GetProperty("ext").GetString() ?? "";
                var ext = ExtensionManager.Find(extId);
                // The claimed id alone is not enough: the extension must be enabled, and the
                // message source must pass IsExtensionSource for that extension.
                if (ext == null || !ext.Enabled || !IsExtensionSource(ext, e.Source)) return;
                ExtensionHealthManager.RecordMessage(extId);
                string op = root.GetProperty("op").GetString() ?? "";
                var current = ExtensionManager.Find(extId);
                // Storage writes need both the global setting and a "storage" manifest permission,
                // matched case-insensitively.
                bool storagePermission = SettingsManager.Current.AllowExtensionStorage && current != null && current.Manifest.Permissions.Any(p => p.Equals("storage", StringComparison.OrdinalIgnoreCase));
                // An op that is unknown, or whose setting is off, does nothing. The page gets no
                // reply, so its cache may already differ from the file.
                if (op == "set" && storagePermission)
                    ExtensionStorage.Set(extId, root.GetProperty("key").GetString() ?? "", root.GetProperty("value"));
                else if (op == "remove" && storagePermission)
                    ExtensionStorage.Remove(extId, root.GetProperty("key").GetString() ?? "");
                else if (op == "clear" && storagePermission)
                    ExtensionStorage.Clear(extId);
                else if (op == "log" && SettingsManager.Current.ExtensionLoggingEnabled)
                    ExtensionManager.Log(extId, root.TryGetProperty("value", out var lv) ? lv.ToString() : "");
                else if (op == "message" && SettingsManager.Current.ExtensionLoggingEnabled)
                    ExtensionManager.Log(extId, "runtime.sendMessage: " + (root.TryGetProperty("value", out var mv) ? mv.ToString() : ""));
                else if (op == "badgeText" && SettingsManager.Current.AllowExtensionBadgeApi)
                    ExtensionManager.SetBadge(extId, root.TryGetProperty("value", out var bv) ? bv.ToString() : "", null);
                else if (op == "badgeColor" && SettingsManager.Current.AllowExtensionBadgeApi)
                    ExtensionManager.SetBadge(extId, current?.BadgeText ?? "", root.TryGetProperty("value", out var bc) ? bc.ToString() : "#D13438");
                else if (op == "contextCreate" && SettingsManager.Current.AllowExtensionContextMenusApi && current != null && ExtensionManager.HasPermission(current, "contextMenus"))
                {
                    // Context-menu ids come from the key field. The page side generates an "m_"
                    // random id when props carry none.
                    string id = root.TryGetProperty("key", out var key) ? key.GetString() ?? "" : "";
                    if (root.TryGetProperty("value", out var val))
                    {
                        string title = val.TryGetProperty("title", out var t) ? t.GetString() ?? "" : "";
                        var contexts = new List<string>();
                        if (val.TryGetProperty("contexts", out var ctx) && ctx.ValueKind == JsonValueKind.Array)
                            foreach (var item in ctx.EnumerateArray()) contexts.Add(item.GetString() ?? "page");
                        ExtensionContextMenuRegistry.Create(extId, id, title, contexts);
                    }
                }
                else if (op == "contextRemove")
                    ExtensionContextMenuRegistry.Remove(extId, root.TryGetProperty("key", out var key) ? key.GetString() ?? "" : "");
                else if (op == "contextRemoveAll")
                    ExtensionContextMenuRegistry.RemoveAll(extId);
            }
            catch (Exception ex) { try { ExtensionHealthManager.RecordError("runtime", ex.Message); } catch { } }
        }

        /// <summary>
        /// A message speaks for an extension only from a page its content scripts run on, or from a
        /// file inside its folder such as its popup.
        /// </summary>
        private static bool IsExtensionSource(Models.InstalledExtension ext, string source)
        {
            // For file: sources the local path must lie under the extension folder. Path.Combine
            // returns a rooted second argument unchanged, so the absolute path is checked
            // directly.
            if (Uri.TryCreate(source, UriKind.Absolute, out var uri) && uri.IsFile) return SafeFile(ext.Folder, uri.LocalPath) != null;
            // Other sources must match some content script's include patterns and none of that
            // script's exclude patterns.
            return ext.Manifest.ContentScripts.Any(s => s.Matches.Any(p => ExtensionMatchPattern.IsMatch(source, p)) && !s.ExcludeMatches.Any(p => ExtensionMatchPattern.IsMatch(source, p)));
        }

        /// <summary>
        /// Accepts a path only if it lies strictly below the root. The added separator rejects the
        /// root itself and sibling folders that share its prefix, such as "ext2" beside "ext".
        /// Paths that GetFullPath cannot resolve give null.
        /// </summary>
        private static string? SafeFile(string root, string relative)
        {
            try
            {
                string full = Path.GetFullPath(Path.Combine(root, relative));
                string basePath = Path.GetFullPath(root);
                return full.StartsWith(basePath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase) ? full : null;
            }
            catch { return null; }
        }
        /// <summary>
        /// Escapes text for a single-quoted JavaScript string. Backslashes come first so the
        /// escapes added later are not doubled; for example, a'b becomes a\'b.
        /// </summary>
        private static string Js(string value) => value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "").Replace("\n", "\\n");
    }

    /// <summary>
    /// Each extension id has one file holding a JSON object of key to JsonElement. One static lock
    /// serializes all reads and writes for all ids.
    /// </summary>
    public static class ExtensionStorage
    {
        private static readonly object Sync = new();
        private static readonly JsonSerializerOptions Json = new() { WriteIndented = true };

        private static string PathFor(string id) => System.IO.Path.Combine(AppPaths.ExtensionStorageRoot, id + ".json");

        /// <summary>
        /// Read errors are swallowed here and give an empty dictionary.
        /// </summary>
        public static Dictionary<string, System.Text.Json.JsonElement> GetAll(string id)
        {
            lock (Sync)
            {
                try { return Read(id); }
                catch { return new(); }
            }
        }

        /// <summary>
        /// Throws on a file that cannot be read, so a write never replaces stored values it could
        /// not see.
        /// </summary>
        private static Dictionary<string, System.Text.Json.JsonElement> Read(string id)
        {
            if (!System.IO.File.Exists(PathFor(id))) return new();
            // A file containing JSON null is treated as empty.
            return System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, System.Text.Json.JsonElement>>(System.IO.File.ReadAllText(PathFor(id))) ?? new();
        }

        public static System.Text.Json.JsonElement? Get(string id, string key)
        {
            var all = GetAll(id);
            return all.TryGetValue(key, out var v) ? v : null;
        }

        public static void Set(string id, string key, System.Text.Json.JsonElement value)
        {
            lock (Sync)
            {
                var all = Read(id);
                // Clone copies the element away from its JsonDocument, which HandleWebMessage
                // disposes after this call returns.
                all[key] = value.Clone();
                System.IO.Directory.CreateDirectory(AppPaths.ExtensionStorageRoot);
                string path = PathFor(id);
                // Writing to a temporary file and then moving it over the target leaves the
                // previous file whole if the write stops partway.
                string tmp = path + ".tmp";
                System.IO.File.WriteAllText(tmp, System.Text.Json.JsonSerializer.Serialize(all, Json));
                System.IO.File.Move(tmp, path, true);
            }
        }

        public static void Remove(string id, string key)
        {
            lock (Sync)
            {
                // GetAll treats an unreadable file as empty, so the key is not found and nothing
                // is written. The file is written only when the key existed.
                var all = GetAll(id);
                if (all.Remove(key)) System.IO.File.WriteAllText(PathFor(id), System.Text.Json.JsonSerializer.Serialize(all, Json));
            }
        }

        public static void Clear(string id)
        {
            // Deletes the whole file; a missing file is not an error, and other failures are
            // ignored.
            lock (Sync) { try { System.IO.File.Delete(PathFor(id)); } catch { } }
        }
    }

    /// <summary>
    /// The visit list is loaded once, when the type is first used. Every change saves the whole
    /// list and raises the version.
    /// </summary>
    public static class HistoryManager
    {
        private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };
        private static readonly object Lock = new();
        private static List<Models.HistoryEntry> _entries = Load();
        /// <summary>
        /// Starts at 1 and only grows. Callers can compare a stored value with it to tell whether
        /// their cached view is stale.
        /// </summary>
        private static long _version = 1;

        public static long Version
        {
            get { lock (Lock) return _version; }
        }

        public static IReadOnlyList<Models.HistoryEntry> Entries
        {
            // Returns a copy taken under the lock, so callers can enumerate it freely; the entry
            // objects themselves are shared.
            get { lock (Lock) return _entries.ToList(); }
        }

        /// <summary>Forces a re-read from disk. Recovers in-memory/disk mismatch and invalidates caller caches.</summary>
        public static void ReloadFromDisk()
        {
            lock (Lock)
            {
                _entries = Load();
                _version++;
            }
        }

        public static void AddVisit(string url, string title)
        {
            if (string.IsNullOrWhiteSpace(url)) return;
            if (url.StartsWith("about:", StringComparison.OrdinalIgnoreCase)) return;
            lock (Lock)
            {
                // Inserting at index 0 keeps the list newest first.
                _entries.Insert(0, new Models.HistoryEntry
                {
                    Url = url,
                    Title = string.IsNullOrWhiteSpace(title) ? url : title,
                    VisitedAt = DateTime.Now
                });
                // Overflow drops the oldest entries from the end. For example, 20000 entries plus
                // one new visit leaves the 20000 newest.
                if (_entries.Count > 20000) _entries = _entries.Take(20000).ToList();
                SaveInternal();
                // The version rises even when the save failed, because SaveInternal swallows
                // errors.
                _version++;
            }
        }

        public static void Remove(Models.HistoryEntry entry)
        {
            lock (Lock)
            {
                // Entries are matched by URL and exact VisitedAt rather than by reference, so an
                // entry taken from a copy still removes. Every visit with the same URL and
                // timestamp is removed.
                _entries.RemoveAll(e => e.Url == entry.Url && e.VisitedAt == entry.VisitedAt);
                SaveInternal();
                _version++;
            }
        }

        public static void ClearAll()
        {
            lock (Lock)
            {
                _entries.Clear();
                SaveInternal();
                _version++;
            }
        }

        public static void RemoveSince(DateTime from)
        {
            lock (Lock)
            {
                // The start time is inclusive and is compared with the local times recorded by
                // DateTime.Now.
                _entries.RemoveAll(e => e.VisitedAt >= from);
                SaveInternal();
                _version++;
            }
        }

        /// <summary>
        /// Every field is quoted and inner quotes are doubled. The rows come from the Entries
        /// snapshot, so the lock is not held while the file is written.
        /// </summary>
        public static void ExportCsv(string filePath)
        {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine("Title,Url,VisitedAt");
            foreach (var e in Entries)
                sb.Append('"').Append(e.Title.Replace("\"", "\"\"")).Append("\",")
                  .Append('"').Append(e.Url.Replace("\"", "\"\"")).Append("\",")
                  .Append('"').Append(e.VisitedAt.ToString("yyyy-MM-dd HH:mm:ss")).AppendLine("\"");
            File.WriteAllText(filePath, sb.ToString(), System.Text.Encoding.UTF8);
        }

        /// <summary>
        /// Does a case-insensitive substring search on URL or title. Duplicate URLs keep their
        /// first, most recent visit, then at most maxResults entries are returned. A blank query
        /// returns nothing rather than everything.
        /// </summary>
        public static List<Models.HistoryEntry> Search(string query, int maxResults = 20)
        {
            lock (Lock)
            {
                if (string.IsNullOrWhiteSpace(query)) return new List<Models.HistoryEntry>();
                return _entries
                    .Where(e => e.Url.Contains(query, StringComparison.OrdinalIgnoreCase)
                             || e.Title.Contains(query, StringComparison.OrdinalIgnoreCase))
                    .GroupBy(e => e.Url)
                    .Select(g => g.First())
                    .Take(maxResults)
                    .ToList();
            }
        }

        /// <summary>
        /// A missing file, JSON null, or an unreadable or invalid file all give an empty list. The
        /// next save then overwrites that file with only the newer entries.
        /// </summary>
        private static List<Models.HistoryEntry> Load()
        {
            try
            {
                if (File.Exists(AppPaths.HistoryFile))
                {
                    var list = JsonSerializer.Deserialize<List<Models.HistoryEntry>>(File.ReadAllText(AppPaths.HistoryFile));
                    if (list != null) return list;
                }
            }
            catch { }
            return new List<Models.HistoryEntry>();
        }

        /// <summary>
        /// Every mutator calls this under Lock, and it writes straight over the file. Errors are
        /// ignored, so memory and disk can differ until ReloadFromDisk runs.
        /// </summary>
        private static void SaveInternal()
        {
            try
            {
                string json = JsonSerializer.Serialize(_entries, JsonOptions);
                File.WriteAllText(AppPaths.HistoryFile, json);
            }
            catch { }
        }
    }
}
