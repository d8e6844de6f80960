using System.Drawing;
namespace BrowserPro.UI;
public partial class SeoCompareForm
{
 System.ComponentModel.IContainer components=null!;TextBox txtUrls=null!,txtKeyword=null!,txtGap=null!;Button btnCompare=null!,btnStop=null!,btnExport=null!;DataGridView grid=null!,gridShared=null!;Label lblSummary=null!;StatusStrip status=null!;ToolStripStatusLabel statusLabel=null!;
 protected override void Dispose(bool disposing){if(disposing)components?.Dispose();base.Dispose(disposing);}
 void InitializeComponent()
 {
  components=new System.ComponentModel.Container();
  var top=new Panel{Dock=DockStyle.Top,Height=155,Padding=new Padding(12)};
  txtUrls=new(){Left=12,Top=12,Width=610,Height=76,Multiline=true,ScrollBars=ScrollBars.Vertical,PlaceholderText="Mỗi dòng một URL, tối đa 5 URL..."};
  txtKeyword=new(){Left=635,Top=12,Width=245,PlaceholderText="Từ khóa mục tiêu (tùy chọn)"};
  btnCompare=B("So sánh",892,10,90);btnStop=B("Dừng",990,10,70);btnExport=B("HTML",1068,10,70);btnStop.Enabled=false;
  lblSummary=new(){Left=635,Top=55,AutoSize=true,Text="2–5 URL • URL đầu tiên là trang gốc để tìm Content Gap",Font=new Font("Segoe UI Semibold",9.5F)};
  top.Controls.AddRange(new Control[]{txtUrls,txtKeyword,btnCompare,btnStop,btnExport,lblSummary});
  var tabs=new TabControl{Dock=DockStyle.Fill};
  var tab1=new TabPage("So sánh trang");var tab2=new TabPage("Shared Terms");var tab3=new TabPage("Content Gap");
  grid=new(){Dock=DockStyle.Fill,ReadOnly=true,AllowUserToAddRows=false,RowHeadersVisible=false,AutoSizeColumnsMode=DataGridViewAutoSizeColumnsMode.Fill};foreach(var c in new[]{"Status","URL","Title","Description","H1","H2","Words","Images","ALT thiếu","JSON-LD","Internal","Keyword","Density","Canonical","Error"})grid.Columns.Add(c,c);grid.Columns[1].FillWeight=160;grid.Columns[2].FillWeight=120;grid.Columns[3].FillWeight=120;
  gridShared=new(){Dock=DockStyle.Fill,ReadOnly=true,AllowUserToAddRows=false,RowHeadersVisible=false,AutoSizeColumnsMode=DataGridViewAutoSizeColumnsMode.Fill};gridShared.Columns.Add("Term","Term chung");gridShared.Columns.Add("Count","Tổng số lần");
  txtGap=new(){Dock=DockStyle.Fill,Multiline=true,ReadOnly=true,ScrollBars=ScrollBars.Vertical,Font=new Font("Consolas",10),BackColor=Color.White};
  tab1.Controls.Add(grid);tab2.Controls.Add(gridShared);tab3.Controls.Add(txtGap);tabs.TabPages.AddRange(new[]{tab1,tab2,tab3});
  status=new();statusLabel=new();status.Items.Add(statusLabel);
  btnCompare.Click+=(_,_)=>_=CompareAsync();btnStop.Click+=(_,_)=>_cts?.Cancel();btnExport.Click+=(_,_)=>ExportHtml();
  Controls.Add(tabs);Controls.Add(top);Controls.Add(status);
  Text="Bật SEO – Compare & Content Gap";StartPosition=FormStartPosition.CenterParent;MinimumSize=new Size(950,600);ClientSize=new Size(1300,760);
  ResumeLayout(false);
 }
 static Button B(string t,int x,int y,int w)=>new(){Text=t,Left=x,Top=y,Width=w,Height=32};
}
