// ES3::: stand-in for the game's save library (Easy Save 3): each save name is a file of "key<TAB>value" lines beside the
// program, so a later process reads the values back.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

public static class ES3
{
    static string PathOf(string file) => Path.Combine(AppContext.BaseDirectory, "saves", file);

    static Dictionary<string, string> Read(string file) => File.Exists(PathOf(file))
        ? File.ReadAllLines(PathOf(file)).Select(l => l.Split(new[] { '\t' }, 2)).Where(p => p.Length == 2).ToDictionary(p => p[0], p => p[1])
        : new Dictionary<string, string>();

    public static void Save<T>(string key, T value, string filePath)
    {
        var all = Read(filePath);
        all[key] = Convert.ToString(value, CultureInfo.InvariantCulture);
        Directory.CreateDirectory(Path.GetDirectoryName(PathOf(filePath)));
        File.WriteAllLines(PathOf(filePath), all.Select(p => p.Key + "\t" + p.Value));
    }

    public static T Load<T>(string key, string filePath, T defaultValue) =>
        Read(filePath).TryGetValue(key, out var s) ? (T)Convert.ChangeType(s, typeof(T), CultureInfo.InvariantCulture) : defaultValue;
}
