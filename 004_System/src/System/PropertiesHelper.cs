using System.Threading.Tasks;
using Xamarin.Forms;

namespace System
{
    /// <summary>
    /// Typed access to Application.Properties, the settings kept between runs.
    /// </summary>
    public static class PropertiesHelper
    {
        /// <summary>
        /// A missing or null key gives default(T); a value stored as another type is converted.
        /// </summary>
        public static T Get<T>(this Application app, string key)
        {
            if (!app.Properties.TryGetValue(key, out var value) || value == null)
                return default(T);
            return value is T t ? t : (T)Convert.ChangeType(value, typeof(T));
        }

        public static void Set(this Application app, string key, object value)
        {
            app.Properties[key] = value;
        }

        public static void Remove(this Application app, string key)
        {
            app.Properties.Remove(key);
        }

        public static Task Save(this Application app)
        {
            return app.SavePropertiesAsync();
        }
    }
}
