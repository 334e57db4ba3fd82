// ColorLab » Log.cs —— 输出日志（只给开发者用）
// 作用：mod 出问题时看这个文件排查。
using System;
using System.IO;

namespace ColorLab;

internal static class Log
{
    /// <summary>
    /// Serializes appends so lines written from several threads do not interleave.
    /// </summary>
    private static readonly object Gate = new();
    // 默认指一个必然可写的临时目录；SetRoot() 指向 mod 自己的文件夹。
    private static string _file = Path.Combine(Path.GetTempPath(), "colorlab.txt");

    public static void SetRoot(string root)
    {
        // A null or empty root keeps the current path, which is the temp-folder file by default.
        if (!string.IsNullOrEmpty(root)) _file = Path.Combine(root, "colorlab.txt");
    }

    public static void Write(string line)
    {
        try
        {
            // Each call opens the file, appends one timestamped line and closes it again.
            lock (Gate) File.AppendAllText(_file, $"{DateTime.Now:HH:mm:ss.fff} {line}{Environment.NewLine}");
        }
        catch
        {
            /* 日志失败不影响功能，静默忽略 */
        }
    }
}
