/*
 * Keeps a three-level website directory (groups, subgroups, web items) plus a key/value settings
 * table in one SQLite file. Initialize creates the schema once per process under Gate and seeds a
 * default group when Groups is empty. Reads open their own connection without taking Gate. Edits
 * go through Exec, which first snapshots the database file, while open counts and favorite toggles
 * use ExecNoBackup. Backup, restore and export copy the whole file, and a restore resets the
 * initialized flag so the schema is checked again on the restored file.
 */
using System.Collections.Generic;
using BrowserPro.Models;
using Microsoft.Data.Sqlite;
namespace BrowserPro.Core;
public static class WebsiteDirectoryRepository
{
    /// <summary>
    /// Serializes initialization, every write and the whole-file copy and restore operations, so a
    /// copy never overlaps a write made through this class.
    /// </summary>
    private static readonly object Gate = new();
    /// <summary>
    /// Set once the schema script has run; RestoreBackup clears it so Initialize runs again against
    /// the replaced file.
    /// </summary>
    private static bool _initialized;
    /// <summary>
    /// Built fresh on each access; ReadWriteCreate creates a missing file, and ForeignKeys turns on
    /// foreign key enforcement for every connection, which the ON DELETE CASCADE rules need.
    /// </summary>
    private static string Cs => new SqliteConnectionStringBuilder { DataSource = AppPaths.WebsiteDirectoryDbFile, Mode = SqliteOpenMode.ReadWriteCreate, ForeignKeys = true }.ToString();
    /// <summary>
    /// Every statement uses IF NOT EXISTS, so rerunning it on an existing file changes nothing.
    /// DELETE journal mode leaves no write-ahead sidecar file, so committed data lives in the main
    /// file that the backup and export methods copy. Deleting a group cascades to its subgroups and
    /// their items.
    /// </summary>
    public static void Initialize() { lock (Gate) { if (_initialized) return; Directory.CreateDirectory(Path.GetDirectoryName(AppPaths.WebsiteDirectoryDbFile)!); using var c = new SqliteConnection(Cs); c.Open(); using var cmd = c.CreateCommand(); cmd.CommandText = @"
PRAGMA foreign_keys=ON;
PRAGMA journal_mode=DELETE;
PRAGMA synchronous=FULL;
CREATE TABLE IF NOT EXISTS Groups(Id INTEGER PRIMARY KEY AUTOINCREMENT, Name TEXT NOT NULL, Description TEXT NOT NULL DEFAULT '', SortOrder INTEGER NOT NULL DEFAULT 0, IconData BLOB NULL, IsEnabled INTEGER NOT NULL DEFAULT 1);
CREATE TABLE IF NOT EXISTS SubGroups(Id INTEGER PRIMARY KEY AUTOINCREMENT, GroupId INTEGER NOT NULL, Name TEXT NOT NULL, Description TEXT NOT NULL DEFAULT '', SortOrder INTEGER NOT NULL DEFAULT 0, IconData BLOB NULL, IsEnabled INTEGER NOT NULL DEFAULT 1, FOREIGN KEY(GroupId) REFERENCES Groups(Id) ON DELETE CASCADE);
CREATE TABLE IF NOT EXISTS WebItems(Id INTEGER PRIMARY KEY AUTOINCREMENT, SubGroupId INTEGER NOT NULL, DisplayName TEXT NOT NULL, Url TEXT NOT NULL, Description TEXT NOT NULL DEFAULT '', Tags TEXT NOT NULL DEFAULT '', SortOrder INTEGER NOT NULL DEFAULT 0, IconData BLOB NULL, OpenMode INTEGER NOT NULL DEFAULT 0, ExternalBrowserPath TEXT NOT NULL DEFAULT '', ExternalBrowserArgs TEXT NOT NULL DEFAULT '', IsFavorite INTEGER NOT NULL DEFAULT 0, IsEnabled INTEGER NOT NULL DEFAULT 1, OpenCount INTEGER NOT NULL DEFAULT 0, LastOpenedAt TEXT NULL, FOREIGN KEY(SubGroupId) REFERENCES SubGroups(Id) ON DELETE CASCADE);
CREATE TABLE IF NOT EXISTS DirectorySettings(Key TEXT PRIMARY KEY, Value TEXT NOT NULL);
CREATE INDEX IF NOT EXISTS IX_SubGroups_GroupId ON SubGroups(GroupId, SortOrder, Name);
CREATE INDEX IF NOT EXISTS IX_WebItems_SubGroupId ON WebItems(SubGroupId, SortOrder, DisplayName);
CREATE INDEX IF NOT EXISTS IX_WebItems_NameUrl ON WebItems(DisplayName, Url);
"; cmd.ExecuteNonQuery(); SeedIfEmpty(c); _initialized = true; } }
    /// <summary>
    /// Runs only when Groups has zero rows: it inserts one group, then three subgroups with
    /// SortOrder 0, 1 and 2 under the new group id. Because Initialize runs once per process or
    /// after a restore, a directory emptied of groups is seeded again at the next start.
    /// </summary>
    private static void SeedIfEmpty(SqliteConnection c) { using var q = c.CreateCommand(); q.CommandText = "SELECT COUNT(*) FROM Groups"; if (System.Convert.ToInt64(q.ExecuteScalar()) > 0) return; long gid = Insert(c, "INSERT INTO Groups(Name,Description,SortOrder) VALUES($n,$d,0); SELECT last_insert_rowid();", ("$n","Công nghệ thông tin"),("$d","Danh bạ công nghệ, phần mềm, phần cứng và mua sắm.")); foreach ((string n, int so) in new[] { ("Phần mềm",0),("Phần cứng",1),("Khu bán đồ",2)}) Insert(c, "INSERT INTO SubGroups(GroupId,Name,Description,SortOrder) VALUES($g,$n,'',$s); SELECT last_insert_rowid();", ("$g",gid),("$n",n),("$s",so)); }
    /// <summary>
    /// Uses the caller's open connection; null values are bound as DBNull, and the scalar result is
    /// the new id because each statement passed here ends with SELECT last_insert_rowid().
    /// </summary>
    private static long Insert(SqliteConnection c, string sql, params (string, object?)[] ps) { using var q=c.CreateCommand(); q.CommandText=sql; foreach(var p in ps) q.Parameters.AddWithValue(p.Item1, p.Item2 ?? System.DBNull.Value); return System.Convert.ToInt64(q.ExecuteScalar()); }
    /// <summary>
    /// Opens a new connection per call and takes a snapshot before the write; Initialize locks Gate
    /// on its own, and C# locks are reentrant, so nesting is harmless.
    /// </summary>
    private static void Exec(string sql, params (string, object?)[] ps) { Initialize(); lock(Gate){ BackupBeforeMutation(); using var c=new SqliteConnection(Cs); c.Open(); using var q=c.CreateCommand(); q.CommandText=sql; foreach(var p in ps) q.Parameters.AddWithValue(p.Item1,p.Item2??System.DBNull.Value); q.ExecuteNonQuery(); } }

    /// <summary>
    /// Copies the live file to a timestamped snapshot, then keeps only the 20 newest .db files by
    /// last write time. The pattern also matches manual backups, so they count toward the 20 and
    /// can be pruned.
    /// </summary>
    private static void BackupBeforeMutation()
    {
        try
        {
            // Nothing to copy yet; RestoreBackup can reach here before the file exists.
            if (!File.Exists(AppPaths.WebsiteDirectoryDbFile)) return;
            Directory.CreateDirectory(AppPaths.WebsiteDirectoryBackupRoot);
            // The millisecond timestamp gives two writes in the same second distinct names.
            string backup = Path.Combine(AppPaths.WebsiteDirectoryBackupRoot, $"website-directory-{DateTime.Now:yyyyMMdd-HHmmssfff}.db");
            File.Copy(AppPaths.WebsiteDirectoryDbFile, backup, true);

            var dir = new DirectoryInfo(AppPaths.WebsiteDirectoryBackupRoot);
            foreach (var old in dir.GetFiles("*.db").OrderByDescending(x => x.LastWriteTimeUtc).Skip(20))
            {
                // A file that cannot be deleted is skipped so the rest are still pruned.
                try { old.Delete(); } catch { }
            }
        }
        catch
        {
            // Việc sao lưu không được làm hỏng thao tác chính của người dùng.
        }
    }
    /// <summary>
    /// Same path as Exec without the snapshot, for frequent small updates such as open counts and
    /// favorite flags.
    /// </summary>
    private static void ExecNoBackup(string sql, params (string,object?)[] ps){ Initialize(); lock(Gate){ using var c=new SqliteConnection(Cs); c.Open(); using var q=c.CreateCommand(); q.CommandText=sql; foreach(var p in ps) q.Parameters.AddWithValue(p.Item1,p.Item2??System.DBNull.Value); q.ExecuteNonQuery(); } }


    /// <summary>
    /// Unlike the automatic snapshot, copy errors propagate to the caller. The name has only second
    /// resolution, and overwrite is on, so two calls in the same second leave one file. Returns the
    /// full path of the copy.
    /// </summary>
    public static string CreateBackup()
    {
        Initialize();
        lock (Gate)
        {
            Directory.CreateDirectory(AppPaths.WebsiteDirectoryBackupRoot);
            string backup = Path.Combine(AppPaths.WebsiteDirectoryBackupRoot, $"website-directory-manual-{DateTime.Now:yyyyMMdd-HHmmss}.db");
            File.Copy(AppPaths.WebsiteDirectoryDbFile, backup, true);
            return backup;
        }
    }
    /// <summary>
    /// The source is read into memory before the pre-restore snapshot, so its contents are held
    /// even if pruning deletes that file. Clearing the pools closes pooled connections to the old
    /// file before it is overwritten, and rerunning Initialize reapplies the schema and seeds the
    /// file if it has no groups.
    /// </summary>
    public static void RestoreBackup(string file)
    {
        lock (Gate)
        {
            // A missing source throws before anything is changed.
            if (!File.Exists(file)) throw new FileNotFoundException(file);
            byte[] restored = File.ReadAllBytes(file);
            BackupBeforeMutation();
            SqliteConnection.ClearAllPools();
            File.WriteAllBytes(AppPaths.WebsiteDirectoryDbFile, restored);
            _initialized = false;
            Initialize();
        }
    }
    /// <summary>
    /// Overwrites any existing destination file; pools are cleared first so no pooled connection
    /// holds the file.
    /// </summary>
    public static void ExportDatabase(string file)
    {
        Initialize();
        lock (Gate)
        {
            SqliteConnection.ClearAllPools();
            File.Copy(AppPaths.WebsiteDirectoryDbFile, file, true);
        }
    }
    /// <summary>
    /// Import goes through the same path as restore, including the snapshot of the current file.
    /// </summary>
    public static void ImportDatabase(string file) => RestoreBackup(file);

    /// <summary>
    /// Sorted by SortOrder, then Name; disabled rows are dropped unless requested, a NULL icon
    /// becomes null, and any nonzero IsEnabled is read as true.
    /// </summary>
    public static List<WebsiteDirectoryGroup> GetGroups(bool includeDisabled = false){Initialize();var r=new List<WebsiteDirectoryGroup>();using var c=new SqliteConnection(Cs);c.Open();using var q=c.CreateCommand();q.CommandText="SELECT Id,Name,Description,SortOrder,IconData,IsEnabled FROM Groups "+(includeDisabled?"":"WHERE IsEnabled=1 ")+"ORDER BY SortOrder,Name";using var d=q.ExecuteReader();while(d.Read())r.Add(new WebsiteDirectoryGroup{Id=d.GetInt64(0),Name=d.GetString(1),Description=d.GetString(2),SortOrder=d.GetInt32(3),IconData=d.IsDBNull(4)?null:(byte[])d[4],IsEnabled=d.GetInt32(5)!=0});return r;}
    /// <summary>
    /// Same mapping as GetGroups, limited to one group id.
    /// </summary>
    public static List<WebsiteDirectorySubGroup> GetSubGroups(long groupId, bool includeDisabled=false){Initialize();var r=new List<WebsiteDirectorySubGroup>();using var c=new SqliteConnection(Cs);c.Open();using var q=c.CreateCommand();q.CommandText="SELECT Id,GroupId,Name,Description,SortOrder,IconData,IsEnabled FROM SubGroups WHERE GroupId=$g "+(includeDisabled?"":"AND IsEnabled=1 ")+"ORDER BY SortOrder,Name";q.Parameters.AddWithValue("$g",groupId);using var d=q.ExecuteReader();while(d.Read())r.Add(new WebsiteDirectorySubGroup{Id=d.GetInt64(0),GroupId=d.GetInt64(1),Name=d.GetString(2),Description=d.GetString(3),SortOrder=d.GetInt32(4),IconData=d.IsDBNull(5)?null:(byte[])d[5],IsEnabled=d.GetInt32(6)!=0});return r;}
    /// <summary>
    /// The list starts with "1=1" so each optional filter can be appended with AND; a null
    /// subgroupId searches every subgroup.
    /// </summary>
    public static List<WebsiteDirectoryItem> GetItems(long? subgroupId=null,string? search=null,bool favoritesOnly=false,bool includeDisabled=false){Initialize();var r=new List<WebsiteDirectoryItem>();using var c=new SqliteConnection(Cs);c.Open();using var q=c.CreateCommand();var where=new List<string>{"1=1"};
 if(subgroupId!=null){where.Add("SubGroupId=$sg");q.Parameters.AddWithValue("$sg",subgroupId.Value);}
 // Blank or whitespace-only searches are ignored; otherwise the trimmed text is wrapped for a
 // substring match over four columns, e.g. "  mail " becomes "%mail%".
 if(!string.IsNullOrWhiteSpace(search)){where.Add("(DisplayName LIKE $q OR Url LIKE $q OR Description LIKE $q OR Tags LIKE $q)");q.Parameters.AddWithValue("$q","%"+search.Trim()+"%");}
 if(favoritesOnly)where.Add("IsFavorite=1");if(!includeDisabled)where.Add("IsEnabled=1");
 // Favorites come first, then SortOrder, then name; the column order must match the ordinals in
 // ReadItem.
 q.CommandText="SELECT Id,SubGroupId,DisplayName,Url,Description,Tags,SortOrder,IconData,OpenMode,ExternalBrowserPath,ExternalBrowserArgs,IsFavorite,IsEnabled,OpenCount,LastOpenedAt FROM WebItems WHERE "+string.Join(" AND ",where)+" ORDER BY IsFavorite DESC,SortOrder,DisplayName";using var d=q.ExecuteReader();while(d.Read())r.Add(ReadItem(d));return r;}
    /// <summary>
    /// LastOpenedAt becomes null when the column is NULL or the text does not parse; RecordOpen
    /// writes it in the round-trip "O" format.
    /// </summary>
    private static WebsiteDirectoryItem ReadItem(SqliteDataReader r)=>new(){Id=r.GetInt64(0),SubGroupId=r.GetInt64(1),DisplayName=r.GetString(2),Url=r.GetString(3),Description=r.GetString(4),Tags=r.GetString(5),SortOrder=r.GetInt32(6),IconData=r.IsDBNull(7)?null:(byte[])r[7],OpenMode=(WebsiteOpenMode)r.GetInt32(8),ExternalBrowserPath=r.GetString(9),ExternalBrowserArgs=r.GetString(10),IsFavorite=r.GetInt32(11)!=0,IsEnabled=r.GetInt32(12)!=0,OpenCount=r.GetInt64(13),LastOpenedAt=r.IsDBNull(14)?null:System.DateTime.TryParse(r.GetString(14),out var d)?d:null};

    /// <summary>
    /// Id 0 means insert, any other id updates that row; the new row id is not written back to x.
    /// </summary>
    public static void SaveGroup(WebsiteDirectoryGroup x){if(x.Id==0)Exec("INSERT INTO Groups(Name,Description,SortOrder,IconData,IsEnabled) VALUES($n,$d,$s,$i,$e)",("$n",x.Name),("$d",x.Description),("$s",x.SortOrder),("$i",x.IconData),("$e",x.IsEnabled?1:0));else Exec("UPDATE Groups SET Name=$n,Description=$d,SortOrder=$s,IconData=$i,IsEnabled=$e WHERE Id=$id",("$n",x.Name),("$d",x.Description),("$s",x.SortOrder),("$i",x.IconData),("$e",x.IsEnabled?1:0),("$id",x.Id));}
    public static void SaveSubGroup(WebsiteDirectorySubGroup x){if(x.Id==0)Exec("INSERT INTO SubGroups(GroupId,Name,Description,SortOrder,IconData,IsEnabled) VALUES($g,$n,$d,$s,$i,$e)",("$g",x.GroupId),("$n",x.Name),("$d",x.Description),("$s",x.SortOrder),("$i",x.IconData),("$e",x.IsEnabled?1:0));else Exec("UPDATE SubGroups SET GroupId=$g,Name=$n,Description=$d,SortOrder=$s,IconData=$i,IsEnabled=$e WHERE Id=$id",("$g",x.GroupId),("$n",x.Name),("$d",x.Description),("$s",x.SortOrder),("$i",x.IconData),("$e",x.IsEnabled?1:0),("$id",x.Id));}
    /// <summary>
    /// OpenCount and LastOpenedAt are absent from both statements, so an insert gets the column
    /// defaults and an update keeps the stored values. OpenMode is stored as its integer value.
    /// </summary>
    public static void SaveItem(WebsiteDirectoryItem x){if(x.Id==0)Exec("INSERT INTO WebItems(SubGroupId,DisplayName,Url,Description,Tags,SortOrder,IconData,OpenMode,ExternalBrowserPath,ExternalBrowserArgs,IsFavorite,IsEnabled) VALUES($sg,$n,$u,$d,$t,$s,$i,$m,$bp,$ba,$f,$e)",("$sg",x.SubGroupId),("$n",x.DisplayName),("$u",x.Url),("$d",x.Description),("$t",x.Tags),("$s",x.SortOrder),("$i",x.IconData),("$m",(int)x.OpenMode),("$bp",x.ExternalBrowserPath),("$ba",x.ExternalBrowserArgs),("$f",x.IsFavorite?1:0),("$e",x.IsEnabled?1:0));else Exec("UPDATE WebItems SET SubGroupId=$sg,DisplayName=$n,Url=$u,Description=$d,Tags=$t,SortOrder=$s,IconData=$i,OpenMode=$m,ExternalBrowserPath=$bp,ExternalBrowserArgs=$ba,IsFavorite=$f,IsEnabled=$e WHERE Id=$id",("$sg",x.SubGroupId),("$n",x.DisplayName),("$u",x.Url),("$d",x.Description),("$t",x.Tags),("$s",x.SortOrder),("$i",x.IconData),("$m",(int)x.OpenMode),("$bp",x.ExternalBrowserPath),("$ba",x.ExternalBrowserArgs),("$f",x.IsFavorite?1:0),("$e",x.IsEnabled?1:0),("$id",x.Id));}
    /// <summary>
    /// Each delete takes a snapshot first, and the foreign keys cascade a group or subgroup delete
    /// down to its items.
    /// </summary>
    public static void DeleteGroup(long id)=>Exec("DELETE FROM Groups WHERE Id=$id",("$id",id)); public static void DeleteSubGroup(long id)=>Exec("DELETE FROM SubGroups WHERE Id=$id",("$id",id)); public static void DeleteItem(long id)=>Exec("DELETE FROM WebItems WHERE Id=$id",("$id",id));
    /// <summary>
    /// Stores local time as an ISO 8601 round-trip string and takes no snapshot.
    /// </summary>
    public static void RecordOpen(long id)=>ExecNoBackup("UPDATE WebItems SET OpenCount=OpenCount+1,LastOpenedAt=$d WHERE Id=$id",("$d",System.DateTime.Now.ToString("O")),("$id",id));
    public static void ToggleFavorite(long id,bool fav)=>ExecNoBackup("UPDATE WebItems SET IsFavorite=$f WHERE Id=$id",("$f",fav?1:0),("$id",id));
}
