namespace BrowserPro.Core;

/// <summary>
/// Line differences of two texts: the common start and end are kept as they are and the middle is
/// compared by longest common subsequence. Each line comes back as ' ' (same), '-' (only in the
/// first text) or '+' (only in the second).
/// </summary>
public static class SourceDiff
{
    private const long MaxCells = 16_000_000;

    public static List<(char Kind, string Line)> Compare(string before, string after)
    {
        var a = Split(before);
        var b = Split(after);
        int start = 0;
        while (start < a.Length && start < b.Length && a[start] == b[start]) start++;
        int endA = a.Length, endB = b.Length;
        while (endA > start && endB > start && a[endA - 1] == b[endB - 1]) { endA--; endB--; }

        var result = new List<(char, string)>();
        for (int i = 0; i < start; i++) result.Add((' ', a[i]));
        int n = endA - start, m = endB - start;
        if ((long)(n + 1) * (m + 1) > MaxCells)
        {
            for (int i = start; i < endA; i++) result.Add(('-', a[i]));
            for (int j = start; j < endB; j++) result.Add(('+', b[j]));
        }
        else
        {
            var lcs = new int[n + 1, m + 1];
            for (int i = n - 1; i >= 0; i--)
                for (int j = m - 1; j >= 0; j--)
                    lcs[i, j] = a[start + i] == b[start + j] ? lcs[i + 1, j + 1] + 1 : Math.Max(lcs[i + 1, j], lcs[i, j + 1]);
            int x = 0, y = 0;
            while (x < n || y < m)
            {
                if (x < n && y < m && a[start + x] == b[start + y]) { result.Add((' ', a[start + x])); x++; y++; }
                else if (x < n && (y == m || lcs[x + 1, y] >= lcs[x, y + 1])) { result.Add(('-', a[start + x])); x++; }
                else { result.Add(('+', b[start + y])); y++; }
            }
        }
        for (int i = endA; i < a.Length; i++) result.Add((' ', a[i]));
        return result;
    }

    private static string[] Split(string text) => (text ?? "").Replace("\r\n", "\n").Split('\n');
}
