// Stand-in for the Java side of Mono.Android (Java.Lang, Java.IO, Java.Util.Logging) and for Org.Json,
// written from the Android head's calls only.
using System.Text.Json;

namespace Java.Lang
{
    /// <summary>Base of every bound Java object; disposing it releases the Java peer.</summary>
    public class Object : System.IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public class Throwable : System.Exception
    {
        public Throwable()
        {
        }

        public Throwable(string message) : base(message)
        {
        }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
    }
}

namespace Java.Util.Logging
{
    public class Level
    {
        public static readonly Level Info = new Level("INFO");
        public static readonly Level Warning = new Level("WARNING");

        readonly string name;

        Level(string name)
        {
            this.name = name;
        }

        public override string ToString() => name;
    }

    /// <summary>Log lines go to standard error, the device's log.</summary>
    public class Logger
    {
        public static Logger AnonymousLogger { get; } = new Logger();

        public void Log(Level level, string msg)
        {
            System.Console.Error.WriteLine(level + ": " + msg);
        }
    }
}

namespace Org.Json
{
    public class JSONException : Java.Lang.Throwable
    {
        public JSONException(string message) : base(message)
        {
        }
    }

    public class JSONObject : Java.Lang.Object
    {
        readonly JsonElement root;

        /// <summary>Throws JSONException unless the text is a JSON object.</summary>
        public JSONObject(string json)
        {
            if (json == null)
                throw new JSONException("Value null cannot be converted to JSONObject");
            try
            {
                using (var document = JsonDocument.Parse(json))
                    root = document.RootElement.Clone();
            }
            catch (JsonException e)
            {
                throw new JSONException(e.Message);
            }
            if (root.ValueKind != JsonValueKind.Object)
                throw new JSONException("Value " + json + " cannot be converted to JSONObject");
        }

        /// <summary>The value as text, or "" when the name is missing.</summary>
        public string OptString(string name)
        {
            if (!root.TryGetProperty(name, out var value))
                return "";
            return value.ValueKind == JsonValueKind.String ? value.GetString() : value.GetRawText();
        }
    }
}
