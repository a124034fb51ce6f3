/*
 * Holds the user's preferences as one shared instance, loaded lazily from an XML file under the
 * roaming application data folder and written back by Save. XmlSerializer maps each public
 * read-write property to an element. A new setting therefore needs a field, such a property, and a
 * field initializer for its default, which also applies when a file lacks that element. Clone
 * gives the preferences dialog a working copy with separate lists, and CopyFrom writes an accepted
 * copy back through reflection. Load and Save swallow every exception, so a missing or unreadable
 * file yields defaults and a failed save goes unnoticed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Xml.Serialization;

namespace Resource_Cracker.Services
{
    // Application settings
    public class AppSettings
    {
        /// <summary>
        /// Backing field for Current; it stays null until Current is first read.
        /// </summary>
        private static AppSettings current;

        /// <summary>
        /// Most recent file first. AddRecentFile keeps the list free of case-insensitive duplicates
        /// and no longer than MaxRecentFiles.
        /// </summary>
        private List<string> recentFiles = new List<string>();
        private bool createBackup = true;
        private string language = string.Empty;
        private ThemeMode theme;
        private bool useLoader = false;
        private int hexBytesPerLine = 16;

        // Editor font selection (by face name)
        private string editorFontName = "Microsoft Sans Serif";
        private float editorFontSize = 9.75f;
        private string treeFontName = "Segoe UI";
        private float treeFontSize = 8.25f;
        private string hexFontName = "Microsoft Sans Serif";
        private float hexFontSize = 9.75f;

        // Defaults for which view each resource type opens with
        private System.Collections.Generic.List<EditorTabPreferenceEntry> defaultEditorTabs = new System.Collections.Generic.List<EditorTabPreferenceEntry>();

        private int hexGroupSize = 4;

        private bool hexShowChanges = true;

        // Recent files
        private int maxRecentFiles = 10;
        private bool trackRecentFiles = true;

        // Explorer view options
        private bool showTreeThumbnails = true;
        private bool showTreeImageSize = true;

        private bool largeToolbarIcons = false;

        private int iconTileSize = 64;

        private int cursorTileSize = 64;

        private int bitmapTileSize = 64;

        private int dialogTileSize = 256;

        private int catalogTileSize = 64;

        private int bitmapPreviewFit;
        private int iconPreviewFit;

        private int cursorPreviewFit;

        // Text editor wrapping
        private bool wordWrap = false;

        // Show the pixel grid in the pixel editor
        private bool pixelEditorGrid = true;

        private int pixelEditorZoom;

        // Checkerboard cell colors, stored as ARGB values.
        private int checkerColor1 = unchecked((int)0xFFFFFFFF);
        /// <summary>
        /// unchecked lets a hex literal above int.MaxValue be stored as a negative int without
        /// changing its bits.
        /// </summary>
        private int checkerColor2 = unchecked((int)0xFFDCDCDC);

        // Maximum number of threads the loader service may use. 0 means "as many
        // as there are CPU cores".
        private int maxThreads = 0;

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor to create the object, so the
        /// field initializers run before any stored values are applied.
        /// </summary>
        public AppSettings()
        {
            // Empty
        }

        public static AppSettings Current
        {
            get
            {
                // Loads from disk on the first read and returns the same object on every later
                // read.
                if (current == null) current = Load();
                return current;
            }
        }

        private static string GetConfigFile()
        {
            string appData = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            // Settings.cfg sits in a folder named after the application's company name, inside the
            // roaming application data folder.
            return Path.Combine(appData, System.Windows.Forms.Application.CompanyName, "Settings.cfg");
        }

        public List<string> RecentFiles
        {
            get { return recentFiles; }
            // Replacing the list swaps the reference. AddRecentFile and TrimRecentFiles use the
            // list without a null check.
            set { recentFiles = value; }
        }

        public bool CreateBackup
        {
            get { return createBackup; }
            set { createBackup = value; }
        }

        public string Language
        {
            get { return language; }
            set { language = value; }
        }

        public ThemeMode Theme
        {
            get { return theme; }
            set { theme = value; }
        }

        public bool UseLoader
        {
            get { return useLoader; }
            set { useLoader = value; }
        }

        public int HexBytesPerLine
        {
            get { return hexBytesPerLine; }
            set { hexBytesPerLine = value; }
        }

        public string EditorFontName
        {
            get { return editorFontName; }
            set { editorFontName = value; }
        }

        public float EditorFontSize
        {
            get { return editorFontSize; }
            set { editorFontSize = value; }
        }

        public string TreeFontName
        {
            get { return treeFontName; }
            set { treeFontName = value; }
        }

        public float TreeFontSize
        {
            get { return treeFontSize; }
            set { treeFontSize = value; }
        }

        public string HexFontName
        {
            get { return hexFontName; }
            set { hexFontName = value; }
        }

        public float HexFontSize
        {
            get { return hexFontSize; }
            set { hexFontSize = value; }
        }

        public System.Collections.Generic.List<EditorTabPreferenceEntry> DefaultEditorTabs
        {
            get { return defaultEditorTabs; }
            set { defaultEditorTabs = value; }
        }

        public int HexGroupSize
        {
            get { return hexGroupSize; }
            set { hexGroupSize = value; }
        }

        public bool HexShowChanges
        {
            get { return hexShowChanges; }
            set { hexShowChanges = value; }
        }

        public int MaxRecentFiles
        {
            get { return maxRecentFiles; }
            // Values below 1 act as 1 when the list is trimmed.
            set { maxRecentFiles = value; }
        }

        public bool TrackRecentFiles
        {
            get { return trackRecentFiles; }
            set { trackRecentFiles = value; }
        }

        public bool ShowTreeThumbnails
        {
            get { return showTreeThumbnails; }
            set { showTreeThumbnails = value; }
        }

        public bool ShowTreeImageSize
        {
            get { return showTreeImageSize; }
            set { showTreeImageSize = value; }
        }

        public bool LargeToolbarIcons
        {
            get { return largeToolbarIcons; }
            set { largeToolbarIcons = value; }
        }

        public int IconTileSize
        {
            get { return iconTileSize; }
            set { iconTileSize = value; }
        }

        public int CursorTileSize
        {
            get { return cursorTileSize; }
            set { cursorTileSize = value; }
        }

        public int BitmapTileSize
        {
            get { return bitmapTileSize; }
            set { bitmapTileSize = value; }
        }

        public int DialogTileSize
        {
            get { return dialogTileSize; }
            set { dialogTileSize = value; }
        }

        public int CatalogTileSize
        {
            get { return catalogTileSize; }
            set { catalogTileSize = value; }
        }

        public int BitmapPreviewFit
        {
            get { return bitmapPreviewFit; }
            set { bitmapPreviewFit = value; }
        }

        public int IconPreviewFit
        {
            get { return iconPreviewFit; }
            set { iconPreviewFit = value; }
        }

        public int CursorPreviewFit
        {
            get { return cursorPreviewFit; }
            set { cursorPreviewFit = value; }
        }

        public bool WordWrap
        {
            get { return wordWrap; }
            set { wordWrap = value; }
        }

        public bool PixelEditorGrid
        {
            get { return pixelEditorGrid; }
            set { pixelEditorGrid = value; }
        }

        public int PixelEditorZoom
        {
            get { return pixelEditorZoom; }
            set { pixelEditorZoom = value; }
        }

        public int CheckerColor1
        {
            get { return checkerColor1; }
            set { checkerColor1 = value; }
        }

        public int CheckerColor2
        {
            get { return checkerColor2; }
            set { checkerColor2 = value; }
        }

        public int MaxThreads
        {
            // Stored as entered; ThreadCount applies the limits.
            get { return maxThreads; }
            set { maxThreads = value; }
        }

        // Number of threads actually used by the loader service.
        public int ThreadCount
        {
            get
            {
                // For example, on 8 cores: 0 gives 8, 4 gives 4, and 32 is capped at 16, twice the
                // core count.
                if (maxThreads <= 0) return Environment.ProcessorCount;
                return Math.Min(maxThreads, Environment.ProcessorCount * 2);
            }
        }

        // Font used by the text editor. Built from the stored face name and size;
        // if the face cannot be resolved it falls back to Microsoft Sans Serif
        // so the app never fails to start over a bad or missing font.
        [XmlIgnore]
        public Font EditorFont
        {
            // Returns a new Font on every read, which the caller then owns. XmlIgnore keeps it out
            // of the settings file.
            get { return CreateFont(editorFontName, editorFontSize, "Microsoft Sans Serif"); }
        }

        public static Font CreateFont(string name, float size, string fallback)
        {
            // An empty name uses the fallback, and a size of 0 or less uses 9.75. If the Font
            // constructor throws ArgumentException, the fallback face at 9.75 is used and the
            // requested size is dropped. For example, ("", 0, "Arial") gives Arial at 9.75.
            try { return new Font(string.IsNullOrEmpty(name) ? fallback : name, size > 0 ? size : 9.75f); }
            catch (ArgumentException) { return new Font(fallback, 9.75f); }
        }

        // Returns a copy of the settings, used by the preferences dialog so that
        // the live settings are not modified until the dialog is accepted.
        public AppSettings Clone()
        {
            // MemberwiseClone copies values and references alike, so both list references are
            // replaced next to keep the copy's lists separate.
            AppSettings copy = (AppSettings)this.MemberwiseClone();
            // A null list becomes an empty list in the copy.
            copy.RecentFiles = new List<string>(this.RecentFiles ?? new List<string>());
            copy.DefaultEditorTabs = CloneDefaultEditorTabs(defaultEditorTabs);
            return copy;
        }

        private static List<EditorTabPreferenceEntry> CloneDefaultEditorTabs(List<EditorTabPreferenceEntry> source)
        {
            var result = new List<EditorTabPreferenceEntry>();
            if (source == null) return result;

            foreach (var entry in source)
            {
                // Null entries and entries without a key are dropped. The rest are rebuilt as new
                // objects, so editing the copy leaves the source entries untouched.
                if (entry == null || string.IsNullOrEmpty(entry.TypeKey)) continue;
                result.Add(new EditorTabPreferenceEntry { TypeKey = entry.TypeKey, Mode = entry.Mode });
            }

            return result;
        }

        // Copies the values of another settings object into this one
        public void CopyFrom(AppSettings settings)
        {
            // Copies every public property that has both accessors, so ThreadCount and EditorFont
            // are skipped. settings must not be null. The lists are copied by reference here and
            // then replaced with copies below.
            foreach (System.Reflection.PropertyInfo prop in typeof(AppSettings).GetProperties())
            {
                if (prop.CanRead && prop.CanWrite)
                {
                    prop.SetValue(this, prop.GetValue(settings, null), null);
                }
            }
            this.RecentFiles = new List<string>(settings.RecentFiles ?? new List<string>());
            this.DefaultEditorTabs = CloneDefaultEditorTabs(settings.DefaultEditorTabs);
        }

        public EditorTabPreference DefaultEditorMode(string typeKey)
        {
            // Automatic is the answer whenever nothing is stored, matching SetDefaultEditorMode,
            // which stores no entry for Automatic.
            if (defaultEditorTabs == null || string.IsNullOrEmpty(typeKey)) return EditorTabPreference.Automatic;

            foreach (var entry in defaultEditorTabs)
            {
                if (entry == null) continue;
                // Matches case-insensitively and returns the first match, so the keys "Dialog" and
                // "DIALOG" are treated as the same.
                if (string.Equals(entry.TypeKey, typeKey, StringComparison.OrdinalIgnoreCase))
                    return entry.Mode;
            }

            return EditorTabPreference.Automatic;
        }

        public EditorTabPreference DefaultEditorMode(ResourceEntry5 entry)
        {
            // Maps the resource entry to its key through EditorTabCatalog, then looks that key up.
            return DefaultEditorMode(EditorTabCatalog.EntryFilterKey(entry));
        }

        public void SetDefaultEditorMode(string typeKey, EditorTabPreference mode)
        {
            if (string.IsNullOrEmpty(typeKey)) return;
            if (defaultEditorTabs == null) defaultEditorTabs = new System.Collections.Generic.List<EditorTabPreferenceEntry>();

            // Any earlier entry for the key is removed first, so each key appears at most once
            // after this call.
            defaultEditorTabs.RemoveAll(e => string.Equals(e.TypeKey, typeKey, StringComparison.OrdinalIgnoreCase));
            // Automatic is recorded as the absence of an entry.
            if (mode != EditorTabPreference.Automatic)
            {
                defaultEditorTabs.Add(new EditorTabPreferenceEntry { TypeKey = typeKey, Mode = mode });
            }
        }

        // Extension used by "Save as image"
        private string imageExportFormat = "png";
        public string ImageExportFormat
        {
            get { return imageExportFormat; }
            set { imageExportFormat = value; }
        }

        // Saved main window placement
        private int windowX = -1;
        private int windowY = -1;
        private int windowWidth;
        private int windowHeight;
        private bool windowMaximized = false;

        public int WindowX
        {
            get { return windowX; }
            set { windowX = value; }
        }

        public int WindowY
        {
            get { return windowY; }
            set { windowY = value; }
        }

        public int WindowWidth
        {
            get { return windowWidth; }
            set { windowWidth = value; }
        }

        public int WindowHeight
        {
            get { return windowHeight; }
            set { windowHeight = value; }
        }

        public bool WindowMaximized
        {
            get { return windowMaximized; }
            set { windowMaximized = value; }
        }

        public void AddRecentFile(string fileName)
        {
            // Does nothing when tracking is off or the name is empty, and leaves the existing list
            // as it is.
            if (!TrackRecentFiles || string.IsNullOrEmpty(fileName))
            {
                return;
            }

            // Moves an existing name to the front instead of duplicating it. For example, [a, b,
            // c] plus "B" gives [B, a, c], keeping the new spelling.
            recentFiles.RemoveAll(f => string.Equals(f, fileName, StringComparison.OrdinalIgnoreCase));
            recentFiles.Insert(0, fileName);
            TrimRecentFiles();
        }

        public void TrimRecentFiles()
        {
            // For example, 12 entries with a limit of 10 removes the 2 entries at indexes 10 and
            // 11. A MaxRecentFiles of 0 still keeps 1 entry.
            int limit = Math.Max(1, MaxRecentFiles);
            if (recentFiles.Count > limit)
            {
                recentFiles.RemoveRange(limit, recentFiles.Count - limit);
            }
        }

        private static AppSettings Load()
        {
            try
            {
                // Any error while reading, such as malformed XML, falls through to a fresh default
                // instance.
                if (File.Exists(GetConfigFile()))
                {
                    XmlSerializer s = new XmlSerializer(typeof(AppSettings));
                    using (FileStream fs = File.OpenRead(GetConfigFile()))
                    {
                        // Values missing from the file keep their field-initializer defaults.
                        return (AppSettings)s.Deserialize(fs);
                    }
                }
            }
            catch (Exception)
            {
                // Ignore
            }

            return new AppSettings();
        }

        public void Save()
        {
            try
            {
                // Creates the folder on the first save, and File.Create replaces any earlier file.
                Directory.CreateDirectory(Path.GetDirectoryName(GetConfigFile()));
                XmlSerializer sz = new XmlSerializer(typeof(AppSettings));
                using (FileStream fs = File.Create(GetConfigFile()))
                {
                    sz.Serialize(fs, this);
                }
            }
            catch (Exception)
            {
                // Ignore
            }
        }
    }

    // Primitive types serialize cleanly with XmlSerializer.
    public class EditorTabPreferenceEntry
    {
        private string typeKey;
        private EditorTabPreference mode;

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to rebuild entries from the file.
        /// </summary>
        public EditorTabPreferenceEntry() { }

        public string TypeKey
        {
            get { return typeKey; }
            set { typeKey = value; }
        }

        public EditorTabPreference Mode
        {
            get { return mode; }
            set { mode = value; }
        }
    }
}
