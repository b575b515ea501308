// Stand-in for kabaladiff.exe, the compare tool the helper program starts from its folder. It is
// not the real tool: it only records the arguments it got, one per line, in kabaladiff.log beside
// itself.
using System;
using System.IO;

class KabalaDiff
{
    static void Main(string[] args)
    {
        File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "kabaladiff.log"),
            string.Join(Environment.NewLine, args) + Environment.NewLine);
    }
}
