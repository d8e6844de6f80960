/*
 * Shows a structural report of the page loaded in a browser tab's WebView2. When the window opens,
 * on the refresh button or on F5, one injected script walks the DOM, lists resource elements and
 * runs markup checks, then returns a single JSON object. Render turns that object into the outline
 * tree, the resource and audit lists and the page info text, and the indented JSON is kept for
 * export. Each tree node and list row carries a record with a CSS selector and an XPath, which the
 * property grid, copy, highlight and preview actions read from the selected tab.
 */
using BrowserPro.Core;
using System.Drawing;
using System.Text.Json;
using Microsoft.Web.WebView2.Core;

namespace BrowserPro.UI;

public class SourceInspectorForm:Form
{
 readonly BrowserTab _tab;
 /// <summary>
 /// Yields null once the WebView control is disposed, and also while CoreWebView2 is not yet
 /// initialized, so every caller checks for null before running scripts.
 /// </summary>
 CoreWebView2? Core=>!_tab.WebView.IsDisposed?_tab.WebView.CoreWebView2:null;
 /// <summary>
 /// Optional navigation callback: OpenCurrent does nothing without it, and it is handed on to the
 /// workspace window.
 /// </summary>
 readonly Action<string>? _openUrl;
 ToolStrip tool=null!;ToolStripButton btnRefresh=null!,btnCopy=null!,btnOpen=null!,btnInspect=null!,btnExport=null!,btnCopySelector=null!,btnCopyXPath=null!,btnHighlight=null!,btnMutation=null!,btnWorkspace=null!,btnPreview=null!;ToolStripTextBox txtFilter=null!;
 /// <summary>
 /// _lastJson holds the indented result of the last successful refresh; it starts as "{}" so an
 /// export before any refresh writes an empty object.
 /// </summary>
 SplitContainer split=null!;TabControl tabs=null!;TabPage tabOutline=null!,tabResources=null!,tabAudit=null!,tabHeaders=null!;TreeView treeOutline=null!;ListView listResources=null!,listAudit=null!;ColumnHeader resType=null!,resUrl=null!,resInfo=null!,resLazy=null!,auditSeverity=null!,auditType=null!,auditNode=null!,auditInfo=null!;TextBox txtHeaders=null!;PropertyGrid props=null!;StatusStrip status=null!;ToolStripStatusLabel lblStatus=null!;string _lastJson="{}";
 public SourceInspectorForm(BrowserTab tab,Action<string>? openUrl=null){_tab=tab;_openUrl=openUrl;InitializeComponent();BrowserPro.Core.ThemeManager.ApplyToControl(this);Wire();}
 void Wire(){
  // The Shown handler performs the first refresh, so data loads only after the window is visible.
  // The form-level KeyDown shortcuts work because InitializeComponent sets KeyPreview, which lets
  // the form see keys before the focused control.
  Shown+=async(_,_)=>await RefreshAsync();btnRefresh.Click+=async(_,_)=>await RefreshAsync();txtFilter.TextChanged+=(_,_)=>ApplyFilter();treeOutline.AfterSelect+=(_,e)=>props.SelectedObject=e.Node?.Tag;listResources.SelectedIndexChanged+=(_,_)=>SelectResource();listAudit.SelectedIndexChanged+=(_,_)=>SelectAudit();btnCopy.Click+=(_,_)=>CopyCurrent();btnOpen.Click+=(_,_)=>OpenCurrent();btnInspect.Click+=(_,_)=>Core?.OpenDevToolsWindow();btnExport.Click+=(_,_)=>ExportJson();btnCopySelector.Click+=(_,_)=>CopySelector();btnCopyXPath.Click+=(_,_)=>CopyXPath();btnHighlight.Click+=async(_,_)=>await HighlightCurrentAsync();btnMutation.Click+=(_,_)=>new DomMutationMonitorForm(_tab).Show(this);btnWorkspace.Click+=(_,_)=>new DeveloperWorkspaceForm(_tab,_openUrl).Show(this);btnPreview.Click+=async(_,_)=>await PreviewResourceAsync();listResources.DoubleClick+=async(_,_)=>await PreviewResourceAsync();KeyDown+=(_,e)=>{
   // The refresh task is discarded here; RefreshAsync reports its own failures in the status
   // label, so nothing escapes unobserved.
   if(e.KeyCode==Keys.F5){e.SuppressKeyPress=true;_=RefreshAsync();}
   else if(e.Control&&e.KeyCode==Keys.F){e.SuppressKeyPress=true;txtFilter.Focus();}
   else if(e.Control&&e.Shift&&e.KeyCode==Keys.C){e.SuppressKeyPress=true;CopySelector();}
  };
 }
 /// <summary>
 /// The refresh button is disabled for the duration and re-enabled in finally, even when the script
 /// or the parsing throws; errors end up as status text rather than a dialog.
 /// </summary>
 async Task RefreshAsync(){var c=Core;if(c is null){lblStatus.Text="WebView2 chưa sẵn sàng";return;}btnRefresh.Enabled=false;try{
  // The walk stops after 3000 elements because count is tested before it increments: calls 1 to
  // 3000 build nodes and call 3001 returns null. It also visits at most 220 children per element
  // and keeps leaf text up to 100 characters. The css helper uses the id when one exists.
  // Otherwise it climbs at most 6 levels, adds up to two classes and appends nth-of-type only when
  // siblings share the tag. The xpath helper gives a full 1-based indexed path. Resources and
  // audit entries are each cut to 3500.
  var script=@"(()=>{const max=3000;let count=0;
 const css=(el)=>{if(!el||!el.tagName)return '';if(el.id)return '#'+CSS.escape(el.id);let parts=[];while(el&&el.nodeType===1&&parts.length<6){let p=el.tagName.toLowerCase();if(typeof el.className==='string'&&el.className.trim())p+='.'+el.className.trim().split(/\s+/).slice(0,2).map(CSS.escape).join('.');let same=el.parentElement?Array.from(el.parentElement.children).filter(x=>x.tagName===el.tagName):[];if(same.length>1)p+=':nth-of-type('+(same.indexOf(el)+1)+')';parts.unshift(p);el=el.parentElement}return parts.join(' > ')};
 const xpath=(el)=>{if(!el||!el.tagName)return '';if(el.id)return '//*[@id='+JSON.stringify(el.id)+']';let a=[];while(el&&el.nodeType===1){let i=1,s=el.previousElementSibling;while(s){if(s.tagName===el.tagName)i++;s=s.previousElementSibling}a.unshift(el.tagName.toLowerCase()+'['+i+']');el=el.parentElement}return '/'+a.join('/')};
 function walk(el,depth){if(!el||count++>=max)return null;let o={tag:(el.tagName||'').toLowerCase(),id:el.id||'',cls:(typeof el.className==='string'?el.className:''),text:(el.childElementCount===0?(el.textContent||'').trim().slice(0,100):''),selector:css(el),xpath:xpath(el),depth,children:[]};for(const c of Array.from(el.children||[]).slice(0,220)){let x=walk(c,depth+1);if(x)o.children.push(x)}return o}
 const resources=[...document.querySelectorAll('script[src],link[href],img[src],source[src],video[src],audio[src],iframe[src]')].slice(0,3500).map(e=>({type:(e.tagName||'').toLowerCase(),url:e.src||e.href||'',info:e.rel||e.type||e.media||e.alt||'',loading:e.loading||'',selector:css(e),xpath:xpath(e)}));
 const audit=[];const add=(severity,type,e,info)=>audit.push({severity,type,node:e?((e.tagName||'').toLowerCase()+(e.id?'#'+e.id:'')):'',info:info||'',selector:e?css(e):'',xpath:e?xpath(e):''});
 let ids=new Map;document.querySelectorAll('[id]').forEach(e=>ids.set(e.id,(ids.get(e.id)||0)+1));document.querySelectorAll('[id]').forEach(e=>{if((ids.get(e.id)||0)>1)add('Error','duplicate-id',e,'ID xuất hiện '+ids.get(e.id)+' lần')});
 document.querySelectorAll('img:not([alt])').forEach(e=>add('Warn','missing-alt',e,(e.currentSrc||e.src||'').slice(0,180)));
 document.querySelectorAll('iframe:not([title])').forEach(e=>add('Warn','iframe-no-title',e,(e.src||'').slice(0,160)));
 document.querySelectorAll('a:not([href])').forEach(e=>add('Info','link-no-href',e,(e.textContent||'').trim().slice(0,120)));
 document.querySelectorAll('input:not([name]),select:not([name]),textarea:not([name])').forEach(e=>add('Warn','form-no-name',e,e.type||''));
 document.querySelectorAll('button').forEach(e=>{if(!(e.innerText||e.getAttribute('aria-label')||e.title||'').trim())add('Warn','button-no-label',e,'Không có text/aria-label/title')});
 document.querySelectorAll('input,select,textarea').forEach(e=>{let label=e.id?document.querySelector('label[for='+CSS.escape(e.id)+']'):null;if(!label&&!e.getAttribute('aria-label')&&!e.getAttribute('aria-labelledby'))add('Warn','field-no-label',e,e.type||'')});
 let hs=[...document.querySelectorAll('h1,h2,h3,h4,h5,h6')];hs.forEach(e=>{if(!(e.textContent||'').trim())add('Warn','empty-heading',e,'Heading rỗng')});
 for(let i=1;i<hs.length;i++){let a=+hs[i-1].tagName[1],b=+hs[i].tagName[1];if(b>a+1)add('Info','heading-skip',hs[i],hs[i-1].tagName+' → '+hs[i].tagName)}
 if(!document.documentElement.lang)audit.push({severity:'Warn',type:'html-no-lang',node:'html',info:'Thiếu thuộc tính lang',selector:'html',xpath:'/html[1]'});
 if(!document.querySelector('meta[name=viewport]'))audit.push({severity:'Warn',type:'missing-viewport',node:'head',info:'Không có meta viewport',selector:'head',xpath:'/html[1]/head[1]'});
 if(document.querySelectorAll('h1').length>1)audit.push({severity:'Info',type:'multiple-h1',node:'h1',info:document.querySelectorAll('h1').length+' H1',selector:'h1',xpath:'//h1'});
 if(!document.title.trim())audit.push({severity:'Warn',type:'empty-title',node:'title',info:'document.title rỗng',selector:'title',xpath:'/html[1]/head[1]/title[1]'});
 return {url:location.href,title:document.title,compatMode:document.compatMode,charset:document.characterSet,lang:document.documentElement.lang||'',readyState:document.readyState,elementCount:document.getElementsByTagName('*').length,outline:walk(document.documentElement,0),resources,audit:audit.slice(0,3500),stats:{scripts:document.scripts.length,styles:document.styleSheets.length,images:document.images.length,links:document.links.length,forms:document.forms.length,frames:document.querySelectorAll('iframe,frame').length,headings:hs.length,h1:document.querySelectorAll('h1').length,buttons:document.querySelectorAll('button').length,inputs:document.querySelectorAll('input,select,textarea').length}}})()";
  // ExecuteScriptAsync returns the script's result as JSON text, so the object is parsed directly.
  // It is re-serialized indented for export before Render, so a Render failure still leaves the
  // new JSON exportable.
  using var doc=JsonDocument.Parse(await c.ExecuteScriptAsync(script));_lastJson=JsonSerializer.Serialize(doc.RootElement,new JsonSerializerOptions{WriteIndented=true});Render(doc.RootElement);lblStatus.Text="Inspector cập nhật: "+DateTime.Now.ToString("HH:mm:ss");}catch(Exception ex){lblStatus.Text="Inspector lỗi: "+ex.Message;}finally{btnRefresh.Enabled=true;}}

 void Render(JsonElement root){
  // The tree is built only when outline is an object. BeginUpdate/EndUpdate suspend repainting
  // while thousands of nodes are added.
  treeOutline.BeginUpdate();treeOutline.Nodes.Clear();if(root.TryGetProperty("outline",out var outline)&&outline.ValueKind==JsonValueKind.Object){ var node=BuildNode(outline);treeOutline.Nodes.Add(node);}treeOutline.EndUpdate();
  // Each resource row's Tag is an InspectorRow with Type "Resource", the URL as Value and the
  // rel/type/media/alt text as Info. Only "loading" is read tolerantly; a missing required field
  // throws and lands in RefreshAsync's catch.
  listResources.BeginUpdate();listResources.Items.Clear();foreach(var r in root.GetProperty("resources").EnumerateArray()){var item=new ListViewItem(r.GetProperty("type").GetString()??"");item.SubItems.Add(r.GetProperty("url").GetString()??"");item.SubItems.Add(r.GetProperty("info").GetString()??"");item.SubItems.Add(r.TryGetProperty("loading",out var l)?l.GetString()??"":"");item.Tag=new InspectorRow("Resource",item.SubItems[1].Text,item.SubItems[2].Text,r.GetProperty("selector").GetString()??"",r.GetProperty("xpath").GetString()??"");listResources.Items.Add(item);}listResources.EndUpdate();
  // Audit rows map the check name to Type, the node label to Value and the detail to Info; a null
  // severity is shown as "Info".
  listAudit.BeginUpdate();listAudit.Items.Clear();foreach(var a in root.GetProperty("audit").EnumerateArray()){var item=new ListViewItem(a.GetProperty("severity").GetString()??"Info");item.SubItems.Add(a.GetProperty("type").GetString()??"");item.SubItems.Add(a.GetProperty("node").GetString()??"");item.SubItems.Add(a.GetProperty("info").GetString()??"");item.Tag=new InspectorRow(item.SubItems[1].Text,item.SubItems[2].Text,item.SubItems[3].Text,a.GetProperty("selector").GetString()??"",a.GetProperty("xpath").GetString()??"");listAudit.Items.Add(item);}listAudit.EndUpdate();
  // Elements are formatted with N0 in the current culture, so 12345 shows with a group separator
  // (for example "12,345"). ApplyFilter runs last so the filter text already typed applies to the
  // fresh data.
  txtHeaders.Text=$"URL: {root.GetProperty("url").GetString()}\r\nTitle: {root.GetProperty("title").GetString()}\r\nReady: {root.GetProperty("readyState").GetString()}\r\nCharset: {root.GetProperty("charset").GetString()}\r\nLanguage: {root.GetProperty("lang").GetString()}\r\nCompatMode: {root.GetProperty("compatMode").GetString()}\r\nElements: {root.GetProperty("elementCount").GetInt32():N0}\r\n\r\nStats:\r\n{JsonSerializer.Serialize(root.GetProperty("stats"),new JsonSerializerOptions{WriteIndented=true})}";ApplyFilter();}
 /// <summary>
 /// Builds the label from the tag, the id, at most three classes and any leaf text. For example,
 /// tag "div", id "main" and classes "a b c d" give "div#main.a.b.c". Recursion depth follows DOM
 /// depth, which the script's 3000-element cap bounds.
 /// </summary>
 TreeNode BuildNode(JsonElement e){var tag=e.GetProperty("tag").GetString()??"node";var id=e.GetProperty("id").GetString()??"";var cls=e.GetProperty("cls").GetString()??"";var text=e.GetProperty("text").GetString()??"";var selector=e.GetProperty("selector").GetString()??"";var xpath=e.GetProperty("xpath").GetString()??"";var ui=new TreeNode(tag+(id.Length>0?"#"+id:"")+(cls.Length>0?"."+string.Join(".",cls.Split(' ',StringSplitOptions.RemoveEmptyEntries).Take(3)):"")+(text.Length>0?"  “"+text+"”":""));ui.Tag=new InspectorNode(tag,id,cls,text,selector,xpath);foreach(var child in e.GetProperty("children").EnumerateArray())ui.Nodes.Add(BuildNode(child));return ui;}
 /// <summary>
 /// Non-matching list rows are greyed to (245,245,245) rather than removed, so selection and
 /// indexes stay stable. An empty query resets every row and leaves the tree selection alone;
 /// otherwise the first matching tree node is selected and scrolled into view.
 /// </summary>
 void ApplyFilter(){var q=txtFilter.Text.Trim();foreach(ListViewItem i in listResources.Items)i.BackColor=Match(i,q)?SystemColors.Window:Color.FromArgb(245,245,245);foreach(ListViewItem i in listAudit.Items)i.BackColor=Match(i,q)?SystemColors.Window:Color.FromArgb(245,245,245);if(q.Length==0)return;var node=FindNode(treeOutline.Nodes,q);if(node is not null){treeOutline.SelectedNode=node;node.EnsureVisible();}}
 /// <summary>
 /// SubItems includes the first column, so type and severity text are searched too; an empty query
 /// matches every row.
 /// </summary>
 static bool Match(ListViewItem i,string q)=>q.Length==0||i.SubItems.Cast<ListViewItem.ListViewSubItem>().Any(s=>s.Text.Contains(q,StringComparison.OrdinalIgnoreCase));
 /// <summary>
 /// Depth-first pre-order search: a parent is tested before its children, and the first hit in
 /// document order wins.
 /// </summary>
 static TreeNode? FindNode(TreeNodeCollection nodes,string q){foreach(TreeNode n in nodes){if(n.Text.Contains(q,StringComparison.OrdinalIgnoreCase))return n;var c=FindNode(n.Nodes,q);if(c is not null)return c;}return null;}
 void SelectResource(){if(listResources.SelectedItems.Count>0)props.SelectedObject=listResources.SelectedItems[0].Tag;}
 void SelectAudit(){if(listAudit.SelectedItems.Count>0)props.SelectedObject=listAudit.SelectedItems[0].Tag;}
 /// <summary>
 /// Resolves the selection from the active tab. The Page info tab falls through to the resources
 /// list, so actions there use the selected resource row.
 /// </summary>
 object? CurrentObject()=>tabs.SelectedTab==tabOutline?treeOutline.SelectedNode?.Tag:tabs.SelectedTab==tabAudit?(listAudit.SelectedItems.Count>0?listAudit.SelectedItems[0].Tag:null):(listResources.SelectedItems.Count>0?listResources.SelectedItems[0].Tag:null);
 /// <summary>
 /// Reads the resources list whatever tab is active, so a resource selected earlier still supplies
 /// the URL from other tabs.
 /// </summary>
 string CurrentUrl()=>listResources.SelectedItems.Count>0?listResources.SelectedItems[0].SubItems[1].Text:"";
 string CurrentSelector()=>CurrentObject() is InspectorNode n?n.Selector:CurrentObject() is InspectorRow r?r.Selector:"";
 string CurrentXPath()=>CurrentObject() is InspectorNode n?n.XPath:CurrentObject() is InspectorRow r?r.XPath:"";
 /// <summary>
 /// Falls back to the selected tree node's label only when no resource row is selected.
 /// </summary>
 void CopyCurrent(){var u=CurrentUrl();if(string.IsNullOrEmpty(u)&&treeOutline.SelectedNode is not null)u=treeOutline.SelectedNode.Text;if(!string.IsNullOrEmpty(u))Clipboard.SetText(u);}
 void CopySelector(){var v=CurrentSelector();if(!string.IsNullOrEmpty(v))Clipboard.SetText(v);}
 void CopyXPath(){var v=CurrentXPath();if(!string.IsNullOrEmpty(v))Clipboard.SetText(v);}
 /// <summary>
 /// Only absolute URIs reach the callback; relative or empty text is ignored.
 /// </summary>
 void OpenCurrent(){var u=CurrentUrl();if(Uri.TryCreate(u,UriKind.Absolute,out _))_openUrl?.Invoke(u);}
 /// <summary>
 /// JSON-serializing the selector turns it into a quoted JavaScript string literal, so quotes in it
 /// cannot break the script. An invalid selector is caught inside the page and returns false. The
 /// old outline style is restored after 2.2 seconds, and host-side exceptions are ignored.
 /// </summary>
 async Task HighlightCurrentAsync(){var c=Core;var selector=CurrentSelector();if(c is null||string.IsNullOrWhiteSpace(selector))return;var escaped=JsonSerializer.Serialize(selector);try{await c.ExecuteScriptAsync($"(()=>{{let e=null;try{{e=document.querySelector({escaped})}}catch{{}}if(!e)return false;e.scrollIntoView({{behavior:'smooth',block:'center'}});let old=e.style.outline;e.style.outline='3px solid #ff9500';setTimeout(()=>e.style.outline=old,2200);return true}})()");}catch{}}
 /// <summary>
 /// The fetch runs inside the page with credentials included, so it sees the same cookies and
 /// origin rules as the page; cross-origin resources without CORS come back as a rejected fetch,
 /// reported through the catch branch as status 0 with the error text. ExecuteScriptAsync does not
 /// wait for a promise, so the protocol's Runtime.evaluate awaits the fetch.
 /// </summary>
 async Task PreviewResourceAsync(){string url=CurrentUrl();var c=Core;if(c is null||!Uri.TryCreate(url,UriKind.Absolute,out _))return;try{string escaped=JsonSerializer.Serialize(url);using var doc=JsonDocument.Parse(await c.CallDevToolsProtocolMethodAsync("Runtime.evaluate",JsonSerializer.Serialize(new{expression=$"fetch({escaped},{{credentials:'include'}}).then(async r=>({{ok:r.ok,status:r.status,type:r.headers.get('content-type')||'',text:(await r.text()).slice(0,1200000)}})).catch(e=>({{ok:false,status:0,type:'',text:String(e)}}))",awaitPromise=true,returnByValue=true})));var e=doc.RootElement.GetProperty("result").GetProperty("value");string text=e.GetProperty("text").GetString()??"";string type=e.GetProperty("type").GetString()??"";CodeSyntaxLanguage lang=type.Contains("javascript")?CodeSyntaxLanguage.JavaScript:type.Contains("css")?CodeSyntaxLanguage.Css:type.Contains("json")?CodeSyntaxLanguage.Json:type.Contains("html")||type.Contains("xml")?CodeSyntaxLanguage.Html:CodeSyntaxLanguage.PlainText;new ResourcePreviewForm(url,type,text,lang).Show(this);}catch(Exception ex){MessageBox.Show(this,"Không đọc được resource qua fetch của trang:\n"+ex.Message,"Preview",MessageBoxButtons.OK,MessageBoxIcon.Information);}}
 /// <summary>
 /// Writes the JSON of the last refresh, not the current view, under a default name stamped
 /// yyyyMMdd-HHmmss; cancelling the dialog writes nothing.
 /// </summary>
 void ExportJson(){using var d=new SaveFileDialog{Filter="JSON|*.json",FileName="source-inspector-"+DateTime.Now.ToString("yyyyMMdd-HHmmss")+".json"};if(d.ShowDialog(this)==DialogResult.OK)File.WriteAllText(d.FileName,_lastJson);}

private System.ComponentModel.IContainer components = null;
/// <summary>
/// Only the components container is disposed here; child controls are released through the base
/// Form disposal.
/// </summary>
protected override void Dispose(bool disposing){if(disposing){components?.Dispose();}base.Dispose(disposing);}
/// <summary>
/// The split is added before the tool and status strips. WinForms docks the last-added controls
/// first, so the strips take the top and bottom edges and the split fills what remains.
/// </summary>
private void InitializeComponent(){this.components=new System.ComponentModel.Container();
this.tool=new ToolStrip();this.btnRefresh=new ToolStripButton("⟳ Làm mới");this.btnCopy=new ToolStripButton("Copy");this.btnOpen=new ToolStripButton("Mở URL");this.btnInspect=new ToolStripButton("DevTools");this.btnExport=new ToolStripButton("Export JSON");this.btnCopySelector=new ToolStripButton("Copy CSS");this.btnCopyXPath=new ToolStripButton("Copy XPath");this.btnHighlight=new ToolStripButton("Highlight");this.btnMutation=new ToolStripButton("⚡ Mutation");this.btnWorkspace=new ToolStripButton("🗂 Workspace");this.btnPreview=new ToolStripButton("Preview resource");
this.txtFilter=new ToolStripTextBox{AutoSize=false,Width=220,ToolTipText="Lọc outline/resource/audit"};
this.split=new SplitContainer();this.tabs=new TabControl();this.tabOutline=new TabPage("DOM Outline");this.tabResources=new TabPage("Resources");this.tabAudit=new TabPage("Audit");this.tabHeaders=new TabPage("Page info");
this.treeOutline=new TreeView{Dock=DockStyle.Fill,HideSelection=false};this.tabOutline.Controls.Add(this.treeOutline);
this.listResources=new ListView{Dock=DockStyle.Fill,View=View.Details,FullRowSelect=true,HideSelection=false};
this.resType=new ColumnHeader{Text="Loại",Width=90};this.resUrl=new ColumnHeader{Text="URL",Width=500};this.resInfo=new ColumnHeader{Text="Thông tin",Width=170};this.resLazy=new ColumnHeader{Text="Loading",Width=85};this.listResources.Columns.AddRange(new ColumnHeader[]{this.resType,this.resUrl,this.resInfo,this.resLazy});this.tabResources.Controls.Add(this.listResources);
this.listAudit=new ListView{Dock=DockStyle.Fill,View=View.Details,FullRowSelect=true,HideSelection=false};
this.auditSeverity=new ColumnHeader{Text="Mức",Width=75};this.auditType=new ColumnHeader{Text="Kiểm tra",Width=145};this.auditNode=new ColumnHeader{Text="Node",Width=240};this.auditInfo=new ColumnHeader{Text="Chi tiết",Width=400};this.listAudit.Columns.AddRange(new ColumnHeader[]{this.auditSeverity,this.auditType,this.auditNode,this.auditInfo});this.tabAudit.Controls.Add(this.listAudit);
this.txtHeaders=new TextBox{Dock=DockStyle.Fill,Multiline=true,ReadOnly=true,ScrollBars=ScrollBars.Both,WordWrap=false,Font=new Font("Consolas",10)};this.tabHeaders.Controls.Add(this.txtHeaders);
this.tabs.TabPages.AddRange(new[]{this.tabOutline,this.tabResources,this.tabAudit,this.tabHeaders});this.split.Panel1.Controls.Add(this.tabs);
this.props=new PropertyGrid{Dock=DockStyle.Fill};this.split.Panel2.Controls.Add(this.props);
this.status=new StatusStrip();this.lblStatus=new ToolStripStatusLabel{Spring=true,TextAlign=ContentAlignment.MiddleLeft};this.status.Items.Add(this.lblStatus);
this.tool.Items.AddRange(new ToolStripItem[]{this.btnRefresh,new ToolStripSeparator(),new ToolStripLabel("Lọc:"),this.txtFilter,new ToolStripSeparator(),this.btnCopy,this.btnCopySelector,this.btnCopyXPath,this.btnHighlight,new ToolStripSeparator(),this.btnOpen,this.btnPreview,this.btnInspect,new ToolStripSeparator(),this.btnMutation,this.btnWorkspace,this.btnExport});this.tool.Dock=DockStyle.Top;this.split.Dock=DockStyle.Fill;this.split.Orientation=Orientation.Vertical;this.split.SplitterDistance=830;this.split.Panel2MinSize=280;this.split.Panel1MinSize=420;this.tabs.Dock=DockStyle.Fill;this.status.Dock=DockStyle.Bottom;
this.Controls.Add(this.split);this.Controls.Add(this.tool);this.Controls.Add(this.status);this.Text="BrowserPro - Source Inspector Pro V2";this.StartPosition=FormStartPosition.CenterParent;this.MinimumSize=new Size(1040,640);this.ClientSize=new Size(1420,840);this.KeyPreview=true;}
 /// <summary>
 /// Shown in the property grid for outline nodes; Selector and XPath feed the copy and highlight
 /// actions.
 /// </summary>
 sealed record InspectorNode(string Tag,string Id,string Classes,string Text,string Selector,string XPath);
 /// <summary>
 /// One record type serves both lists; what Type, Value and Info hold depends on whether Render
 /// filled it from a resource or an audit entry.
 /// </summary>
 sealed record InspectorRow(string Type,string Value,string Info,string Selector,string XPath);
}
