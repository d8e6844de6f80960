/*
 * Stores commands and key/value settings in SQLite, opening a new connection for each call. Every
 * public method first calls Initialize, so the tables exist before any query. Writes are
 * serialised on Gate, but reads take no lock. Changed is raised after Save, Delete and Touch, but
 * not after SetBool. Kind is stored as an integer, flags as 0 or 1, and dates as round-trip "O"
 * strings.
 */
using BrowserPro.Models;
using Microsoft.Data.Sqlite;

namespace BrowserPro.Core;

/// <summary>
/// Quick Start commands and their own settings in the SQLite database AppPaths.QuickLaunchDbFile.
/// Aliases are unique regardless of case; every value goes in as a parameter.
/// </summary>
public static class QuickLaunchRepository
{
    private static readonly object Gate = new();
    /// <summary>
    /// Per-process flag, checked inside Gate.
    /// </summary>
    private static bool _initialized;
    /// <summary>
    /// The column order must match the indexes that Read uses.
    /// </summary>
    private const string Columns = "Id,Alias,DisplayName,Target,Arguments,Kind,IsPinned,IsAutoLearned,UseCount,CreatedAt,LastUsedAt";

    public static event Action? Changed;

    /// <summary>
    /// ReadWriteCreate creates the database file if it does not exist.
    /// </summary>
    private static string Cs => new SqliteConnectionStringBuilder { DataSource = AppPaths.QuickLaunchDbFile, Mode = SqliteOpenMode.ReadWriteCreate }.ToString();

    /// <summary>
    /// Creates the tables once per process and seeds the default "brarovo" alias (a new browser
    /// window) and the browser's internal pages while the table is empty.
    /// </summary>
    public static void Initialize()
    {
        lock (Gate)
        {
            if (_initialized) return;
            using var c = Open();
            using (var cmd = c.CreateCommand())
            {
                // COLLATE NOCASE makes both the UNIQUE constraint and Alias=$a ignore ASCII case,
                // so inserting "History" when "history" exists throws a SqliteException.
                cmd.CommandText = @"CREATE TABLE IF NOT EXISTS Commands(Id INTEGER PRIMARY KEY AUTOINCREMENT, Alias TEXT NOT NULL UNIQUE COLLATE NOCASE, DisplayName TEXT NOT NULL DEFAULT '', Target TEXT NOT NULL DEFAULT '', Arguments TEXT NOT NULL DEFAULT '', Kind INTEGER NOT NULL DEFAULT 0, IsPinned INTEGER NOT NULL DEFAULT 0, IsAutoLearned INTEGER NOT NULL DEFAULT 0, UseCount INTEGER NOT NULL DEFAULT 0, CreatedAt TEXT NOT NULL, LastUsedAt TEXT NULL);
CREATE TABLE IF NOT EXISTS Settings(Key TEXT PRIMARY KEY, Value TEXT NOT NULL);";
                cmd.ExecuteNonQuery();
            }
            // Seeding runs only when the table is empty, so the defaults return at the next start
            // only if every command has been deleted.
            _initialized = true;
            using var count = c.CreateCommand();
            count.CommandText = "SELECT COUNT(*) FROM Commands";
            if (Convert.ToInt64(count.ExecuteScalar()) > 0) return;
            foreach (var seed in new[]
            {
                new QuickLaunchCommand { Alias = "brarovo", DisplayName = "Mở cửa sổ BrowserPro mới", Kind = QuickLaunchKind.BrowserPro, IsPinned = true },
                new QuickLaunchCommand { Alias = "history", DisplayName = "Lịch sử duyệt web", Target = "browserpro://history", Kind = QuickLaunchKind.InternalCommand },
                new QuickLaunchCommand { Alias = "downloads", DisplayName = "Tải xuống", Target = "browserpro://downloads", Kind = QuickLaunchKind.InternalCommand },
                new QuickLaunchCommand { Alias = "settings", DisplayName = "Cài đặt", Target = "browserpro://settings", Kind = QuickLaunchKind.InternalCommand },
            })
                Insert(c, seed);
        }
    }

    private static SqliteConnection Open()
    {
        // Callers dispose the connection through using.
        var c = new SqliteConnection(Cs);
        c.Open();
        return c;
    }

    /// <summary>
    /// Pinned commands first, then the most used; a query matches alias, name or target.
    /// </summary>
    public static List<QuickLaunchCommand> GetAll(string? query = null)
    {
        Initialize();
        using var c = Open();
        using var q = c.CreateCommand();
        // $q='' returns every row for a null or blank query; otherwise "dow" matches "downloads"
        // through LIKE '%dow%', which SQLite compares without ASCII case.
        q.CommandText = $"SELECT {Columns} FROM Commands WHERE $q='' OR Alias LIKE $like OR DisplayName LIKE $like OR Target LIKE $like ORDER BY IsPinned DESC, UseCount DESC, Alias";
        q.Parameters.AddWithValue("$q", query?.Trim() ?? "");
        q.Parameters.AddWithValue("$like", "%" + (query?.Trim() ?? "") + "%");
        return Read(q);
    }

    public static QuickLaunchCommand? Find(string alias)
    {
        Initialize();
        using var c = Open();
        using var q = c.CreateCommand();
        q.CommandText = $"SELECT {Columns} FROM Commands WHERE Alias=$a";
        // The alias is trimmed; a null alias becomes "" and finds nothing.
        q.Parameters.AddWithValue("$a", alias?.Trim() ?? "");
        return Read(q).FirstOrDefault();
    }

    /// <summary>
    /// Id 0 inserts (and sets the new Id); any other Id updates that row.
    /// </summary>
    public static void Save(QuickLaunchCommand command)
    {
        Initialize();
        lock (Gate)
        {
            using var c = Open();
            // Insert writes the new row id back into command.Id.
            if (command.Id == 0) Insert(c, command);
            else
            {
                using var q = c.CreateCommand();
                // UseCount, CreatedAt and LastUsedAt are not part of the UPDATE, so usage history
                // survives an edit; an unknown Id updates nothing.
                q.CommandText = "UPDATE Commands SET Alias=$a,DisplayName=$n,Target=$t,Arguments=$args,Kind=$k,IsPinned=$p,IsAutoLearned=$l WHERE Id=$id";
                AddValues(q, command);
                q.Parameters.AddWithValue("$id", command.Id);
                q.ExecuteNonQuery();
            }
        }
        Changed?.Invoke();
    }

    public static void Delete(long id) => Execute("DELETE FROM Commands WHERE Id=$id", ("$id", id));

    /// <summary>
    /// Adds one to UseCount, which drives the GetAll order, and stamps LastUsedAt in round-trip
    /// format.
    /// </summary>
    public static void Touch(long id) => Execute("UPDATE Commands SET UseCount=UseCount+1, LastUsedAt=$d WHERE Id=$id", ("$d", DateTime.Now.ToString("O")), ("$id", id));

    public static bool GetBool(string key, bool defaultValue)
    {
        Initialize();
        using var c = Open();
        using var q = c.CreateCommand();
        q.CommandText = "SELECT Value FROM Settings WHERE Key=$k";
        q.Parameters.AddWithValue("$k", key);
        // A missing key gives defaultValue; any stored value other than "1" reads as false.
        return q.ExecuteScalar() is string v ? v == "1" : defaultValue;
    }

    public static void SetBool(string key, bool value)
    {
        Initialize();
        lock (Gate)
        {
            using var c = Open();
            using var q = c.CreateCommand();
            // An upsert: the first call inserts the key, and later calls overwrite its value.
            q.CommandText = "INSERT INTO Settings(Key,Value) VALUES($k,$v) ON CONFLICT(Key) DO UPDATE SET Value=excluded.Value";
            q.Parameters.AddWithValue("$k", key);
            q.Parameters.AddWithValue("$v", value ? "1" : "0");
            q.ExecuteNonQuery();
        }
    }

    private static void Insert(SqliteConnection c, QuickLaunchCommand command)
    {
        using var q = c.CreateCommand();
        // The insert and last_insert_rowid run in one command on the same connection, so
        // ExecuteScalar returns this row's id; LastUsedAt starts NULL.
        q.CommandText = "INSERT INTO Commands(Alias,DisplayName,Target,Arguments,Kind,IsPinned,IsAutoLearned,UseCount,CreatedAt) VALUES($a,$n,$t,$args,$k,$p,$l,$u,$c); SELECT last_insert_rowid();";
        AddValues(q, command);
        q.Parameters.AddWithValue("$u", command.UseCount);
        q.Parameters.AddWithValue("$c", command.CreatedAt.ToString("O"));
        command.Id = Convert.ToInt64(q.ExecuteScalar());
    }

    private static void AddValues(SqliteCommand q, QuickLaunchCommand x)
    {
        // Alias must not be null, since it is trimmed here; the other text fields fall back to "".
        q.Parameters.AddWithValue("$a", x.Alias.Trim());
        q.Parameters.AddWithValue("$n", x.DisplayName ?? "");
        q.Parameters.AddWithValue("$t", x.Target ?? "");
        q.Parameters.AddWithValue("$args", x.Arguments ?? "");
        q.Parameters.AddWithValue("$k", (int)x.Kind);
        q.Parameters.AddWithValue("$p", x.IsPinned ? 1 : 0);
        q.Parameters.AddWithValue("$l", x.IsAutoLearned ? 1 : 0);
    }

    private static void Execute(string sql, params (string, object)[] ps)
    {
        Initialize();
        lock (Gate)
        {
            using var c = Open();
            using var q = c.CreateCommand();
            q.CommandText = sql;
            foreach (var (name, value) in ps) q.Parameters.AddWithValue(name, value);
            q.ExecuteNonQuery();
        }
        Changed?.Invoke();
    }

    private static List<QuickLaunchCommand> Read(SqliteCommand q)
    {
        var list = new List<QuickLaunchCommand>();
        using var r = q.ExecuteReader();
        while (r.Read())
            list.Add(new QuickLaunchCommand
            {
                Id = r.GetInt64(0), Alias = r.GetString(1), DisplayName = r.GetString(2), Target = r.GetString(3), Arguments = r.GetString(4),
                Kind = (QuickLaunchKind)r.GetInt32(5), IsPinned = r.GetInt32(6) != 0, IsAutoLearned = r.GetInt32(7) != 0, UseCount = r.GetInt32(8),
                CreatedAt = DateTime.TryParse(r.GetString(9), out var created) ? created : DateTime.Now,
                LastUsedAt = r.IsDBNull(10) ? null : DateTime.TryParse(r.GetString(10), out var used) ? used : null,
            });
        return list;
    }
}
