/*
 * The licence-activation store: the cached signed token and the times of the last run and of the
 * last server check, kept as JSON in one file. A missing or unreadable file reads as empty.
 */
using System;
using System.IO;
using Newtonsoft.Json;

internal sealed class jy
{
    private readonly string path;

    public jy(string path)
    {
        this.path = path;
    }

    public sealed class jz
    {
        /// <summary>The cached signed token.</summary>
        public string bng;

        /// <summary>The last run that read the token, or the first sight of legacy data.</summary>
        public DateTime? bnh;

        /// <summary>The last server check.</summary>
        public DateTime? bni;
    }

    public jz eya()
    {
        try
        {
            if (File.Exists(path)) return JsonConvert.DeserializeObject<jz>(File.ReadAllText(path)) ?? new jz();
        }
        catch (Exception)
        {
        }
        return new jz();
    }

    /// <summary>Records a run at now, and a server check when checkedServer is set.</summary>
    public void bnf(DateTime now, bool checkedServer)
    {
        jz current = eya();
        current.bnh = now;
        if (checkedServer) current.bni = now;
        bnf(current);
    }

    /// <summary>Keeps a newly verified token, checked at now.</summary>
    public void bnf(string token, DateTime now)
    {
        bnf(new jz { bng = token, bnh = now, bni = now });
    }

    public void bnf(jz state)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, JsonConvert.SerializeObject(state));
    }

    public void eyb()
    {
        if (File.Exists(path)) File.Delete(path);
    }
}
