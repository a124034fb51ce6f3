/*
 * Builds the lookup tables that pick a HighlightEngine for a definition name or a file extension.
 * The private constructor scans the assembly's embedded resources and loads each matching XML
 * resource through ConfigLoader. It files each result by its source name and by each of its
 * keywords, then links every registered definition. Both lookups fall back to a designated default
 * definition when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;

public sealed class ExtensionRegistry
{
    #region Fields

    private static ExtensionRegistry _instance;

    private Dictionary<string, HighlightEngine> _definitions = new Dictionary<string, HighlightEngine>();
    /// <summary>
    /// Case-insensitive by source name, unlike the extension map, whose keys are lowercased on
    /// insert instead.
    /// </summary>
    private Dictionary<string, HighlightEngine> _definitionsByType = new Dictionary<string, HighlightEngine>(System.StringComparer.OrdinalIgnoreCase);

    #endregion

    #region Constructors

    private ExtensionRegistry()
    {
        Init();
    }

    #endregion

    #region Properties

    public static ExtensionRegistry GetInstance()
    {
        if (_instance == null)
        {
            _instance = new ExtensionRegistry();
        }

        return _instance;
    }

    public Dictionary<string, HighlightEngine> GetExtensionMap()
    {
        return _definitions;
    }

    #endregion

    #region Methods

    private void Init()
    {
        HighlightEngine def;

        // find embedded definitions
        Assembly thisAssembly = typeof(ExtensionRegistry).Assembly;
        string[] resourceNames = thisAssembly.GetManifestResourceNames();
        foreach (string resourceName in resourceNames)
        {
            if (resourceName.EndsWith(StringTable.epw(2070973510), System.StringComparison.OrdinalIgnoreCase))
            {
                // The reader's XmlResolver is null, so it does not fetch external resources that
                // the XML refers to.
                using (System.IO.Stream stream = thisAssembly.GetManifestResourceStream(resourceName))
                using (XmlReader reader = new XmlTextReader(stream) { XmlResolver = null })
                {
                    def = ConfigLoader.LoadConfig(reader);

                    if (def == null)
                    {
                        continue;
                    }

                    // add definition by unique name
                    _definitionsByType[def.GetSource()] = def;

                    // special case if this is the 'no known type' definition
                    if (def.GetSource() == StringTable.epw(2071050695))
                    {
                        // The default definition is stored under a special extension key, which
                        // FindByFileName uses as its fallback.
                        GetExtensionMap()[StringTable.epw(2071026360)] = def;
                    }
                    // it's a real file format definition
                    else
                    {
                        // map its extensions
                        if (def.GetKeywords() != null)
                        {
                            foreach (string ext in def.GetKeywords())
                            {
                                if (!string.IsNullOrEmpty(ext))
                                {
                                    // Lowercased so that FindByFileName, which lowercases too,
                                    // matches regardless of case; a later definition claiming the
                                    // same extension replaces an earlier one.
                                    GetExtensionMap()[ext.ToLower()] = def;
                                }
                            }
                        }
                    }
                }
            }
        }

        // Link runs only after every resource is loaded, and once per distinct source name, since
        // a later definition with the same source replaced the earlier entry.
        foreach (HighlightEngine def2 in _definitionsByType.Values)
        {
            def2.Link();
        }
    }

    public HighlightEngine FindByName(string defType)
    {
        // An empty name or the special auto name is redirected to the default definition's source
        // name.
        if (string.IsNullOrEmpty(defType) || string.Equals(defType, StringTable.epw(2071053810), StringComparison.OrdinalIgnoreCase))
        {
            // auto
            defType = StringTable.epw(2071050695);
        }

        HighlightEngine def;

        if (_definitionsByType.TryGetValue(defType, out def))
        {
            return def;
        }

        // Unknown names fall back to the default; def stays null if no default was loaded.
        _definitionsByType.TryGetValue(StringTable.epw(2071050695), out def);
        return def;
    }

    public HighlightEngine FindByFileName(string fileName)
    {
        // Path.GetExtension keeps the dot, so "Notes.TXT" becomes ".txt"; a null or extensionless
        // name gives an empty key.
        string type = Path.GetExtension(fileName ?? string.Empty).ToLower();
        HighlightEngine def;

        // get this one
        if (GetExtensionMap().TryGetValue(type, out def))
        {
            return def;
        }

        GetExtensionMap().TryGetValue(StringTable.epw(2071026360), out def);
        return def;
    }

    #endregion
}
