using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Plugin.Sdk.Wpf.Services
{
    /// <summary>
    /// Светлые и темные ресурсы окон плагина (кисти по ключам, см. <see cref="SetTheme"/>)
    /// </summary>
    public abstract class ResourceService
    {
        /// <summary>
        /// Both tables must keep the same keys. SetTheme writes only the keys of the chosen table,
        /// and windows look brushes up by these names.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, string> LightColors = new Dictionary<string, string>
        {
            ["BackgroundBrush"] = "#FFFFFFFF",
            ["ForegroundBrush"] = "#FF212121",
            ["InputBackgroundBrush"] = "#FFF2F2F2",
            ["BorderBrush"] = "#FFBDBDBD",
            ["AccentBrush"] = "#FF1E88E5",
            ["AccentForegroundBrush"] = "#FFFFFFFF",
            ["SuccessBrush"] = "#FF43A047",
            ["WarningBrush"] = "#FFFB8C00",
            ["ErrorBrush"] = "#FFE53935"
        };

        private static readonly IReadOnlyDictionary<string, string> DarkColors = new Dictionary<string, string>
        {
            ["BackgroundBrush"] = "#FF263238",
            ["ForegroundBrush"] = "#FFECEFF1",
            ["InputBackgroundBrush"] = "#FF37474F",
            ["BorderBrush"] = "#FF546E7A",
            ["AccentBrush"] = "#FF42A5F5",
            ["AccentForegroundBrush"] = "#FF102027",
            ["SuccessBrush"] = "#FF66BB6A",
            ["WarningBrush"] = "#FFFFA726",
            ["ErrorBrush"] = "#FFEF5350"
        };

        /// <summary>
        /// Null until Load runs. SetTheme calls Load on first use, so IsDarkTheme is read at that
        /// point unless Load is called again.
        /// </summary>
        private IReadOnlyDictionary<string, string> _colors;

        /// <summary>
        /// Темная ли тема
        /// </summary>
        protected abstract bool IsDarkTheme { get; }

        /// <summary>
        /// Загрузить ресурсы темы по <see cref="IsDarkTheme"/>
        /// </summary>
        public void Load()
        {
            // A later call switches the table. Dictionaries already themed keep their old brushes
            // until SetTheme runs on them again.
            _colors = IsDarkTheme ? DarkColors : LightColors;
        }

        /// <summary>
        /// Добавить кисти темы в ресурсы окна или представления: BackgroundBrush, ForegroundBrush, InputBackgroundBrush,
        /// BorderBrush, AccentBrush, AccentForegroundBrush, SuccessBrush, WarningBrush, ErrorBrush
        /// </summary>
        /// <param name="resources">Ресурсы</param>
        public void SetTheme(ResourceDictionary resources)
        {
            if (_colors == null)
            {
                Load();
            }

            foreach (var pair in _colors)
            {
                // Each call builds new brushes for the given dictionary and overwrites keys that
                // already exist there.
                var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(pair.Value));
                // кисть используется окнами разных потоков
                brush.Freeze();
                resources[pair.Key] = brush;
            }
        }
    }
}
