/*
 * Switches the application's UI language at run time. SetLanguage captures the startup culture
 * once and applies the chosen culture to the current thread and as the default for new threads.
 * When the culture actually changes, it builds a map from the previous culture's resource strings
 * to the new culture's. It then walks every open form, its controls, tool strips and property
 * grids, replacing any text found in the map, and finally raises the culture-changed event.
 * Property grids pick up the new language because cached category and description values on
 * component-model descriptors are cleared through reflection. GetAvailableCultures supplies the
 * entries for a language picker.
 */
using System;

public static partial class LocalizationHelper
{
    public sealed partial class CultureItem
    {
        private string cultureName;

        private string displayName;

        private string englishName;

        private string text;

        private bool isSystem;

        private System.Globalization.CultureInfo culture;

        public CultureItem()
        {
        }

        public string GetCultureName()
        {
            return cultureName;
        }

        public void SetCultureName(string value)
        {
            cultureName = value;
        }

        public string GetDisplayName()
        {
            return displayName;
        }

        public void SetDisplayName(string value)
        {
            displayName = value;
        }

        public string GetEnglishName()
        {
            return englishName;
        }

        public void SetEnglishName(string value)
        {
            englishName = value;
        }

        public string GetText()
        {
            return text;
        }

        public void SetText(string value)
        {
            text = value;
        }

        public bool IsSystem()
        {
            return isSystem;
        }

        public void SetIsSystem(bool value)
        {
            isSystem = value;
        }

        public System.Globalization.CultureInfo GetCulture()
        {
            return culture;
        }

        public void SetCulture(System.Globalization.CultureInfo value)
        {
            culture = value;
        }

        public override string ToString()
        {
            return GetText() ?? string.Empty;
        }
    }

    /// <summary>
    /// Maps text in the previously selected culture to text in the new one. It is null until the
    /// first effective language change, and while it is null Translate returns its input unchanged.
    /// </summary>
    private static System.Collections.Generic.Dictionary<string, string> translations;

    /// <summary>
    /// The UI culture captured by the first EnsureCultureInitialized call. It is used for empty or
    /// "auto" names and as the fallback for unknown names.
    /// </summary>
    private static System.Globalization.CultureInfo originalCulture;

    /// <summary>
    /// Stays null until SetLanguage first runs, so that first call applies the culture without
    /// translating open forms or raising the event.
    /// </summary>
    private static System.Globalization.CultureInfo selectedCulture;

    /// <summary>
    /// Types whose descriptor caches are reset on every language change, whether or not a property
    /// grid currently shows them.
    /// </summary>
    private static readonly System.Type[] localizedTypes = new System.Type[]
    {
        typeof(Resource_Cracker.Editors.Dialog.DialogProperties),
        typeof(Resource_Cracker.Editors.Dialog.DialogExProperties),
        typeof(Resource_Cracker.Editors.Dialog.ControlProperties)
    };

    /// <summary>
    /// A non-public instance field of CategoryAttribute, looked up once by reflection. It is null
    /// if the lookup fails, and every use checks for null first.
    /// </summary>
    private static readonly System.Reflection.FieldInfo categoryLocalizedField = typeof(System.ComponentModel.CategoryAttribute).GetField(StringTable.GetString(2071025786), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

    /// <summary>
    /// A non-public MemberDescriptor field that ResetPropertyDescriptors sets to null for each
    /// descriptor.
    /// </summary>
    private static readonly System.Reflection.FieldInfo memberCategoryField = typeof(System.ComponentModel.MemberDescriptor).GetField(StringTable.GetString(2071025770), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

    /// <summary>
    /// A second non-public MemberDescriptor field, also nulled per descriptor; null if not found.
    /// </summary>
    private static readonly System.Reflection.FieldInfo memberDescriptionField = typeof(System.ComponentModel.MemberDescriptor).GetField(StringTable.GetString(2071063343), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

    /// <summary>
    /// Raised with a null sender and empty args, only after the open forms have been translated.
    /// </summary>
    private static System.EventHandler cultureChanged;

    public static System.Globalization.CultureInfo GetOriginalCulture()
    {
        return originalCulture;
    }

    private static void SetOriginalCulture(System.Globalization.CultureInfo culture)
    {
        originalCulture = culture;
    }

    public static System.Globalization.CultureInfo GetSelectedCulture()
    {
        return selectedCulture;
    }

    private static void SetSelectedCulture(System.Globalization.CultureInfo culture)
    {
        selectedCulture = culture;
    }

    /// <summary>
    /// Lock-free add. The handler is combined with a snapshot, and the result is published only if
    /// the field still holds that snapshot; otherwise the loop retries with the fresh value, so
    /// concurrent adds are not lost.
    /// </summary>
    public static void AddCultureChangedHandler(System.EventHandler handler)
    {
        System.EventHandler current = cultureChanged;
        System.EventHandler expected;
        do
        {
            expected = current;
            System.EventHandler combined = (System.EventHandler)System.Delegate.Combine(expected, handler);
            current = System.Threading.Interlocked.CompareExchange(ref cultureChanged, combined, expected);
        }
        while (!ReferenceEquals(current, expected));
    }

    /// <summary>
    /// Same compare-and-swap retry as the add. Removing a handler that is not registered leaves the
    /// invocation list as it was.
    /// </summary>
    public static void RemoveCultureChangedHandler(System.EventHandler handler)
    {
        System.EventHandler current = cultureChanged;
        System.EventHandler expected;
        do
        {
            expected = current;
            System.EventHandler remaining = (System.EventHandler)System.Delegate.Remove(expected, handler);
            current = System.Threading.Interlocked.CompareExchange(ref cultureChanged, remaining, expected);
        }
        while (!ReferenceEquals(current, expected));
    }

    /// <summary>
    /// Only the first call captures the culture. Later changes to CurrentUICulture, including those
    /// made by SetLanguage, do not replace it, so "auto" keeps meaning the startup culture.
    /// </summary>
    public static void EnsureCultureInitialized()
    {
        if (GetOriginalCulture() == null)
        {
            SetOriginalCulture(System.Globalization.CultureInfo.CurrentUICulture);
        }
    }

    public static void SetLanguage(string cultureName)
    {
        EnsureCultureInitialized();
        System.Globalization.CultureInfo culture = ResolveCulture(cultureName);
        // The previous selection is read before SetSelectedCulture overwrites it, because it is
        // the source side of the translation map.
        System.Globalization.CultureInfo result = GetSelectedCulture();
        // The default applies to threads created afterwards; the next line changes the calling
        // thread.
        System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = culture;
        System.Globalization.CultureInfo.CurrentUICulture = culture;
        SetSelectedCulture(culture);
        // Forms are translated only when a culture was already selected and the names differ
        // ignoring case; for example, switching from "en-US" to "EN-us" does nothing further.
        if (result != null && !string.Equals(result.Name, culture.Name, System.StringComparison.OrdinalIgnoreCase))
        {
            // The map is built from the previous culture, not the startup one, because the text
            // currently on screen is in the previous culture.
            translations = BuildTranslationMap(result, culture);
            ResetKnownTypes();
            foreach (System.Windows.Forms.Form openForm in System.Windows.Forms.Application.OpenForms)
            {
                if (!openForm.IsDisposed)
                {
                    // Layout is suspended while the texts change, and the finally block resumes it
                    // even if translation throws.
                    openForm.SuspendLayout();
                    try
                    {
                        TranslateControl(openForm);
                    }
                    finally
                    {
                        openForm.ResumeLayout(performLayout: true);
                        // Disposal is checked again before invalidating, since the form may have
                        // been disposed while its controls were translated.
                        if (!openForm.IsDisposed)
                        {
                            openForm.Invalidate(invalidateChildren: true);
                        }
                    }
                }
            }
            cultureChanged?.Invoke(null, System.EventArgs.Empty);
        }
    }

    public static System.Globalization.CultureInfo ResolveCulture(string cultureName)
    {
        EnsureCultureInitialized();
        // Null, empty or "auto" in any case selects the startup culture. The catch below also maps
        // unknown names to it instead of throwing.
        if (string.IsNullOrEmpty(cultureName) || string.Equals(cultureName, "auto", System.StringComparison.OrdinalIgnoreCase))
        {
            return GetOriginalCulture();
        }
        try
        {
            return System.Globalization.CultureInfo.GetCultureInfo(cultureName);
        }
        catch (System.Globalization.CultureNotFoundException)
        {
            return GetOriginalCulture();
        }
    }

    /// <summary>
    /// Title-cases the native name using the culture's own casing rules. It falls back to the
    /// English name when the native name is empty, and returns empty for null.
    /// </summary>
    public static string GetCultureDisplayName(System.Globalization.CultureInfo culture)
    {
        if (culture == null)
        {
            return string.Empty;
        }
        string nativeName = culture.NativeName;
        if (string.IsNullOrEmpty(nativeName))
        {
            return culture.EnglishName ?? string.Empty;
        }
        return culture.TextInfo.ToTitleCase(nativeName);
    }

    /// <summary>
    /// Looks up the whole string with an ordinal match. Null, empty and unmapped text come back
    /// unchanged.
    /// </summary>
    public static string Translate(string text)
    {
        string value;
        if (!string.IsNullOrEmpty(text) && translations != null && translations.TryGetValue(text, out value))
        {
            return value;
        }
        return text;
    }

    public static void TranslateControl(System.Windows.Forms.Control control)
    {
        if (control != null && !control.IsDisposed)
        {
            TranslateControlTree(control);
        }
    }

    /// <summary>
    /// Only top-level items are visited here; TranslateToolStripItem recurses into drop-downs.
    /// </summary>
    public static void TranslateToolStrip(System.Windows.Forms.ToolStrip toolStrip)
    {
        if (toolStrip == null || toolStrip.IsDisposed)
        {
            return;
        }
        System.Windows.Forms.ToolStripItemCollection items = toolStrip.Items;
        for (int i = 0; i < items.Count; i++)
        {
            System.Windows.Forms.ToolStripItem item = items[i];
            TranslateToolStripItem(item);
        }
    }

    /// <summary>
    /// The first entry is always the system item: it has an empty CultureName, IsSystem set, and
    /// text built from a localized label, a separator and the startup culture's display name. The
    /// remaining entries follow it, sorted by English name.
    /// </summary>
    public static System.Collections.Generic.List<LocalizationHelper.CultureItem> GetAvailableCultures(string preferredCulture)
    {
        System.Globalization.CultureInfo cultureInfo = GetOriginalCulture() ?? System.Globalization.CultureInfo.CurrentUICulture;
        System.Collections.Generic.List<LocalizationHelper.CultureItem> list = new System.Collections.Generic.List<LocalizationHelper.CultureItem>();
        LocalizationHelper.CultureItem systemItem = new LocalizationHelper.CultureItem();
        systemItem.SetCultureName(string.Empty);
        systemItem.SetIsSystem(true);
        systemItem.SetCulture(cultureInfo);
        systemItem.SetDisplayName(GetCultureDisplayName(cultureInfo));
        systemItem.SetEnglishName(cultureInfo.EnglishName);
        systemItem.SetText(LocalizedStrings.GetSystemLanguageText() + StringTable.GetString(2071026060) + GetCultureDisplayName(cultureInfo));
        list.Add(systemItem);
        System.Collections.Generic.List<System.Globalization.CultureInfo> list2 = new System.Collections.Generic.List<System.Globalization.CultureInfo>();
        // This culture is always offered, whether or not a resource folder exists for it.
        list2.Add(System.Globalization.CultureInfo.GetCultureInfo(StringTable.GetString(2071060640)));
        string path = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, StringTable.GetString(2071026097));
        // The file looked for in each folder is the executing assembly's name without its
        // extension plus a fixed suffix.
        string text = System.IO.Path.GetFileNameWithoutExtension(System.Reflection.Assembly.GetExecutingAssembly().Location) + StringTable.GetString(2071026081);
        if (System.IO.Directory.Exists(path))
        {
            // Each subdirectory name is tried as a culture name. Folders lacking the file, or not
            // naming a known culture, are skipped silently.
            string[] directories = System.IO.Directory.GetDirectories(path);
            foreach (string path2 in directories)
            {
                if (!System.IO.File.Exists(System.IO.Path.Combine(path2, text)))
                {
                    continue;
                }
                try
                {
                    AddCultureIfMissing(list2, System.Globalization.CultureInfo.GetCultureInfo(System.IO.Path.GetFileName(path2)));
                }
                catch (System.Globalization.CultureNotFoundException)
                {
                }
            }
        }
        // A configured culture is listed even without a resource folder. An invalid name is
        // ignored.
        if (!string.IsNullOrEmpty(preferredCulture) && !string.Equals(preferredCulture, "auto", System.StringComparison.OrdinalIgnoreCase))
        {
            try
            {
                AddCultureIfMissing(list2, System.Globalization.CultureInfo.GetCultureInfo(preferredCulture));
            }
            catch (System.Globalization.CultureNotFoundException)
            {
            }
        }
        // Sorting uses the current culture, ignoring case, on English names. The system entry is
        // added separately beforehand, so it stays first.
        list2.Sort((System.Globalization.CultureInfo a, System.Globalization.CultureInfo b) => string.Compare(a.EnglishName, b.EnglishName, System.StringComparison.CurrentCultureIgnoreCase));
        foreach (System.Globalization.CultureInfo item2 in list2)
        {
            string text2 = GetCultureDisplayName(item2);
            LocalizationHelper.CultureItem cultureItem = new LocalizationHelper.CultureItem();
            cultureItem.SetCultureName(item2.Name);
            cultureItem.SetCulture(item2);
            cultureItem.SetDisplayName(text2);
            cultureItem.SetEnglishName(item2.EnglishName);
            cultureItem.SetText(text2);
            list.Add(cultureItem);
        }
        return list;
    }

    /// <summary>
    /// Names are compared ignoring case, so "de-DE" and "DE-de" appear once, as whichever was added
    /// first.
    /// </summary>
    private static void AddCultureIfMissing(System.Collections.Generic.List<System.Globalization.CultureInfo> cultures, System.Globalization.CultureInfo culture)
    {
        if (!cultures.Exists((System.Globalization.CultureInfo e) => string.Equals(e.Name, culture.Name, System.StringComparison.OrdinalIgnoreCase)))
        {
            cultures.Add(culture);
        }
    }

    /// <summary>
    /// Keys are source-culture strings and values are target-culture strings for the same resource
    /// key, with parent cultures used as fallbacks. If either resource set is missing, an empty map
    /// is returned and Translate changes nothing.
    /// </summary>
    private static System.Collections.Generic.Dictionary<string, string> BuildTranslationMap(System.Globalization.CultureInfo sourceCulture, System.Globalization.CultureInfo targetCulture)
    {
        System.Collections.Generic.Dictionary<string, string> dictionary = new System.Collections.Generic.Dictionary<string, string>(System.StringComparer.Ordinal);
        System.Resources.ResourceSet resourceSet = LocalizedStrings.GetResourceManager().GetResourceSet(sourceCulture, createIfNotExists: true, tryParents: true);
        System.Resources.ResourceSet resourceSet2 = LocalizedStrings.GetResourceManager().GetResourceSet(targetCulture, createIfNotExists: true, tryParents: true);
        if (resourceSet == null || resourceSet2 == null)
        {
            return dictionary;
        }
        System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
        System.Collections.IDictionaryEnumerator enumerator = resourceSet.GetEnumerator();
        try
        {
            while (enumerator.MoveNext())
            {
                System.Collections.DictionaryEntry dictionaryEntry = (System.Collections.DictionaryEntry)enumerator.Current;
                string text = dictionaryEntry.Key as string;
                string text2 = dictionaryEntry.Value as string;
                // Non-string entries, and values shorter than two characters, are never mapped.
                if (text == null || string.IsNullOrEmpty(text2) || text2.Length < 2)
                {
                    continue;
                }
                string @string = resourceSet2.GetString(text);
                // Skipped when the target has no string or the string is identical, because such
                // an entry would change nothing.
                if (string.IsNullOrEmpty(@string) || string.Equals(text2, @string, System.StringComparison.Ordinal))
                {
                    continue;
                }
                string value;
                // Several resource keys can share one source text. An identical target is ignored.
                // Targets equal once StripMnemonic is applied keep the one whose mnemonic position
                // lies closer to the source's. Any other disagreement marks the text as ambiguous.
                if (dictionary.TryGetValue(text2, out value))
                {
                    if (string.Equals(value, @string, System.StringComparison.Ordinal))
                    {
                        continue;
                    }
                    if (string.Equals(StripMnemonic(value), StripMnemonic(@string), System.StringComparison.Ordinal))
                    {
                        if (IsCloserMnemonic(text2, @string, value))
                        {
                            dictionary[text2] = @string;
                        }
                    }
                    else
                    {
                        // Ambiguous texts stay in the map until the loop ends, then are dropped
                        // below. A text can be listed more than once.
                        list.Add(text2);
                    }
                }
                else
                {
                    dictionary[text2] = @string;
                }
            }
        }
        finally
        {
            // The resource-set enumerator is disposed only when it implements IDisposable.
            System.IDisposable disposable = enumerator as System.IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
        }
        // Ambiguous texts are removed entirely, so Translate leaves them untranslated rather than
        // picking one.
        foreach (string item in list)
        {
            dictionary.Remove(item);
        }
        // Second pass: it adds variants with the StripMnemonic string removed from both key and
        // value, so text shown without that marker still translates. A variant is added only if
        // stripping changed the key, the stripped key is not already mapped, and it was not
        // ambiguous.
        System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>> list2 = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>();
        foreach (System.Collections.Generic.KeyValuePair<string, string> item2 in dictionary)
        {
            string text3 = item2.Key.Replace(StringTable.GetString(2071037144), string.Empty);
            string value2 = item2.Value.Replace(StringTable.GetString(2071037144), string.Empty);
            if (!(text3 == item2.Key) && !dictionary.ContainsKey(text3) && !list.Contains(text3))
            {
                list2.Add(new System.Collections.Generic.KeyValuePair<string, string>(text3, value2));
            }
        }
        // If two originals strip to the same key with different values, the second removes the
        // first's variant; equal values keep a single entry.
        foreach (System.Collections.Generic.KeyValuePair<string, string> item3 in list2)
        {
            if (dictionary.TryGetValue(item3.Key, out var value3) && !string.Equals(value3, item3.Value, System.StringComparison.Ordinal))
            {
                dictionary.Remove(item3.Key);
            }
            else
            {
                dictionary[item3.Key] = item3.Value;
            }
        }
        return dictionary;
    }

    private static string StripMnemonic(string text)
    {
        return text.Replace(StringTable.GetString(2071037144), string.Empty);
    }

    private static bool IsCloserMnemonic(string source, string candidate, string current)
    {
        // Compares the distances of the candidate's and the current value's mnemonic positions
        // from the source's. For source "&Open", candidate index 0 and current index 1 give
        // distances 0 and 1, so the candidate wins. A missing mnemonic counts as int.MaxValue, and
        // ties keep the current value.
        int num = GetMnemonicIndex(source);
        int num2 = GetMnemonicIndex(candidate);
        int num3 = GetMnemonicIndex(current);
        int num4 = ((num2 < 0 || num < 0) ? int.MaxValue : System.Math.Abs(num2 - num));
        int num5 = ((num3 < 0 || num < 0) ? int.MaxValue : System.Math.Abs(num3 - num));
        return num4 < num5;
    }

    private static int GetMnemonicIndex(string text)
    {
        // Only the first '&' is examined, so "a&&b&c" returns -1. A doubled "&&" or a trailing '&'
        // also gives -1.
        int num = text.IndexOf('&');
        if (num < 0 || num + 1 >= text.Length || text[num + 1] == '&')
        {
            return -1;
        }
        return num;
    }

    private static void TranslateControlTree(System.Windows.Forms.Control control)
    {
        // For these controls, Text holds content rather than a caption, so it is not translated
        // and their child controls are not visited. Their column headers and context menus are
        // still handled below.
        bool isEditor = control is System.Windows.Forms.TextBoxBase || control is System.Windows.Forms.ComboBox || control is System.Windows.Forms.UpDownBase || control is System.Windows.Forms.DateTimePicker || control is System.Windows.Forms.TreeView || control is System.Windows.Forms.ListView || control is System.Windows.Forms.ListBox || control is System.Windows.Forms.DataGridView || control is System.Windows.Forms.PropertyGrid || control is System.Windows.Forms.WebBrowser;
        // A DocumentHost's own text is left alone, but its children are still walked.
        bool isDocumentHost = control is DocumentHost;
        if (!isEditor && !isDocumentHost)
        {
            SetTextIfChanged(control, Translate(control.Text));
        }
        if (control is System.Windows.Forms.ListView listView)
        {
            System.Windows.Forms.ListView.ColumnHeaderCollection columns = listView.Columns;
            for (int i = 0; i < columns.Count; i++)
            {
                System.Windows.Forms.ColumnHeader columnHeader = columns[i];
                columnHeader.Text = Translate(columnHeader.Text);
            }
        }
        if (control is System.Windows.Forms.DataGridView dataGridView)
        {
            System.Windows.Forms.DataGridViewColumnCollection columns2 = dataGridView.Columns;
            for (int j = 0; j < columns2.Count; j++)
            {
                System.Windows.Forms.DataGridViewColumn dataGridViewColumn = columns2[j];
                dataGridViewColumn.HeaderText = Translate(dataGridViewColumn.HeaderText);
            }
        }
        if (control is System.Windows.Forms.PropertyGrid propertyGrid)
        {
            TranslatePropertyGrid(propertyGrid);
        }
        if (control is System.Windows.Forms.ToolStrip toolStrip)
        {
            TranslateToolStrip(toolStrip);
        }
        if (control.ContextMenuStrip != null)
        {
            TranslateToolStrip(control.ContextMenuStrip);
        }
        // Editors return here, after their headers, grid and menus have been handled.
        if (isEditor)
        {
            return;
        }
        System.Windows.Forms.Control.ControlCollection controls = control.Controls;
        for (int k = 0; k < controls.Count; k++)
        {
            System.Windows.Forms.Control child = controls[k];
            TranslateControlTree(child);
        }
    }

    private static void TranslateToolStripItem(System.Windows.Forms.ToolStripItem item)
    {
        // Separators carry no text and are skipped.
        if (item is System.Windows.Forms.ToolStripSeparator)
        {
            return;
        }
        // For hosted controls, only the tooltip is translated; their Text and any children are
        // left alone.
        if (item is System.Windows.Forms.ToolStripTextBox || item is System.Windows.Forms.ToolStripComboBox || item is System.Windows.Forms.ToolStripControlHost)
        {
            item.ToolTipText = Translate(item.ToolTipText);
            return;
        }
        item.Text = Translate(item.Text);
        item.ToolTipText = Translate(item.ToolTipText);
        System.Windows.Forms.ToolStripDropDownItem dropDownItem = item as System.Windows.Forms.ToolStripDropDownItem;
        if (dropDownItem != null)
        {
            foreach (System.Windows.Forms.ToolStripItem child in dropDownItem.DropDownItems)
            {
                TranslateToolStripItem(child);
            }
        }
    }

    /// <summary>
    /// Assigns only when the text differs by ordinal comparison.
    /// </summary>
    private static void SetTextIfChanged(System.Windows.Forms.Control control, string text)
    {
        if (!string.Equals(control.Text, text, System.StringComparison.Ordinal))
        {
            control.Text = text;
        }
    }

    /// <summary>
    /// With several objects selected, each object's descriptors are reset. The selection is then
    /// cleared and set to a copy so the grid rebuilds its rows. A selection of one goes through
    /// SelectedObject instead. A null selection is set to null twice, because
    /// ResetObjectDescriptors ignores null.
    /// </summary>
    private static void TranslatePropertyGrid(System.Windows.Forms.PropertyGrid propertyGrid)
    {
        object[] selectedObjects = propertyGrid.SelectedObjects;
        if (selectedObjects != null && selectedObjects.Length > 1)
        {
            foreach (object selected in selectedObjects)
            {
                ResetObjectDescriptors(selected);
            }
            object[] array = (object[])selectedObjects.Clone();
            propertyGrid.SelectedObjects = new object[0];
            propertyGrid.SelectedObjects = array;
        }
        else
        {
            object selectedObject = propertyGrid.SelectedObject;
            ResetObjectDescriptors(selectedObject);
            propertyGrid.SelectedObject = null;
            propertyGrid.SelectedObject = selectedObject;
        }
    }

    private static void ResetKnownTypes()
    {
        Type[] array = localizedTypes;
        foreach (Type type in array)
        {
            ResetTypeDescriptors(type);
        }
    }

    /// <summary>
    /// Resets the caches for the object's runtime type and base types, and also for the descriptor
    /// collection built for this instance.
    /// </summary>
    private static void ResetObjectDescriptors(object instance)
    {
        if (instance != null)
        {
            ResetTypeDescriptors(instance.GetType());
            ResetPropertyDescriptors(System.ComponentModel.TypeDescriptor.GetProperties(instance));
        }
    }

    /// <summary>
    /// Walks the type and each base type up to, but not including, object, resetting attribute
    /// categories and property descriptors at every level.
    /// </summary>
    private static void ResetTypeDescriptors(Type startType)
    {
        Type type = startType;
        while (type != null && type != typeof(object))
        {
            ResetLocalizedCategories(type);
            ResetPropertyDescriptors(System.ComponentModel.TypeDescriptor.GetProperties(type));
            type = type.BaseType;
        }
    }

    /// <summary>
    /// Touches only LocalizedCategoryAttribute instances on public instance properties, including
    /// inherited attributes. It does nothing when the reflected field was not found.
    /// </summary>
    private static void ResetLocalizedCategories(Type type)
    {
        if (categoryLocalizedField == null)
        {
            return;
        }
        System.Reflection.PropertyInfo[] properties = type.GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
        foreach (System.Reflection.PropertyInfo propertyInfo in properties)
        {
            object[] customAttributes = propertyInfo.GetCustomAttributes(typeof(LocalizedCategoryAttribute), inherit: true);
            foreach (System.Attribute attribute in customAttributes)
            {
                categoryLocalizedField.SetValue(attribute, false);
            }
        }
    }

    /// <summary>
    /// Sets the reflected flag false on every CategoryAttribute of each descriptor, and nulls the
    /// descriptor's two cached fields. It does nothing for a null collection.
    /// </summary>
    private static void ResetPropertyDescriptors(System.ComponentModel.PropertyDescriptorCollection properties)
    {
        if (properties == null)
        {
            return;
        }
        foreach (System.ComponentModel.PropertyDescriptor item in properties)
        {
            foreach (System.Attribute attribute in item.Attributes)
            {
                if (attribute is System.ComponentModel.CategoryAttribute && categoryLocalizedField != null)
                {
                    categoryLocalizedField.SetValue(attribute, false);
                }
            }
            if (memberCategoryField != null)
            {
                memberCategoryField.SetValue(item, null);
            }
            if (memberDescriptionField != null)
            {
                memberDescriptionField.SetValue(item, null);
            }
        }
    }
}
