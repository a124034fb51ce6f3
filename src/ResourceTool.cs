/*
 * Implements a command-line resource editor. Run checks the arguments, attaches or creates a
 * console, and builds a CommandOptions either from plain options or from a script file named by
 * one option. It then hands those options to Execute, together with an OutputLog that receives
 * every progress line. Execute opens the source document once, applies each ResourceDirective in
 * order through the add, delete, extract or language helpers, and saves only if some directive
 * reports a change. When the only directive is the one routed to CompileResourceScript, a text
 * resource listing is written straight to a resource file. Every failure surfaces as an exception
 * that Run turns into exit code 1.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>Command-line entry point.</summary>
public static class ResourceTool
{
    /// <summary>
    /// Run passes -1 (the parent process) so the tool writes into the console it was started from,
    /// when there is one.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool AttachConsole(int dwProcessId);

    /// <summary>
    /// Fallback used by InitializeConsole when there is no parent console to attach to.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool AllocConsole();

    /// <summary>
    /// Returns -1 when no argument looks like an option, 0 after help or a completed run, and 1
    /// when any exception escapes parsing or execution.
    /// </summary>
    public static int Run(string[] args)
    {
        // This check runs before InitializeConsole, so a call made only of non-option arguments
        // returns -1 without printing anything.
        if (args == null || args.Length == 0 || !HasAnyOption(args)) return -1;
        InitializeConsole();
        OutputLog log = null;

        try
        {
            // Script mode is chosen as soon as any argument resolves to the option whose value is
            // the script path. In that mode ParseScript reads the paths from the script, and
            // command-line path options are ignored.
            CommandOptions options = args.Any(a => GetOptionName(a) == StringTable.epw(2071025626)) ? ParseScript(args) : ParseCommandLine(args);
            if (options.IsHelpRequested)
            {
                // Defaults to the same name that OutputLog.Open maps to console echo, so help is
                // shown on the console unless a log path was given.
                if (string.IsNullOrEmpty(options.LogPath)) options.LogPath = StringTable.epw(2071025428);
                log = OutputLog.Open(options.LogPath);
                log.WriteLine(options.IsHelpOnConsole ? GetScriptHelpText() : GetHelpText());
                return 0;
            }
            // OutputLog.Open with no path creates a log file with a fixed name in the current
            // directory.
            log = OutputLog.Open(options.LogPath);
            Execute(options, log);
            return 0;
        }
        catch (Exception ex)
        {
            string message = ex.Message;
            // If the failure happened before the log was opened, log is still null, so the message
            // goes to standard error instead.
            if (log != null) log.WriteLine(message); else Console.Error.WriteLine(message);
            return 1;
        }
        finally
        {
            // Runs on every path, including the early return after help, so a log file is always
            // closed.
            if (log != null) log.Dispose();
        }
    }

    private static bool HasAnyOption(string[] args) => args.Any(a => GetOptionName(a) != null);

    /// <summary>
    /// Accepts '-' or '/' as the prefix and drops anything from the first '=' or ':' onward. The
    /// remaining text is then resolved as an abbreviation: the first option in the fixed list whose
    /// full name starts with it, ignoring case, is returned in its canonical spelling. Arguments
    /// like "-" or "-=x" leave an empty name and yield null, as does any text that is not a prefix
    /// of an option.
    /// </summary>
    private static string GetOptionName(string arg)
    {
        if (string.IsNullOrEmpty(arg) || (arg[0] != '-' && arg[0] != '/')) return null;
        string name = arg.Substring(1);
        int separator = name.IndexOfAny(new[] { '=', ':' });
        if (separator >= 0) name = name.Substring(0, separator);
        if (name.Length == 0) return null;

        foreach (string option in new[] { StringTable.epw(2071025420), StringTable.epw(2071025463), StringTable.epw(2071025466), StringTable.epw(2071025449), StringTable.epw(2071025502), StringTable.epw(2071025473), StringTable.epw(2071025626), StringTable.epw(2071025483) })
        {
            // The typed text only has to be a prefix of an option, so an abbreviation that fits
            // two options resolves to whichever comes first in the array.
            if (option.StartsWith(name, StringComparison.OrdinalIgnoreCase)) return option;
        }

        return null;
    }

    /// <summary>
    /// Builds exactly one directive from the options. The type option is required, while the name
    /// and value options may be absent, leaving those fields null.
    /// </summary>
    private static CommandOptions ParseCommandLine(string[] args)
    {
        CommandOptions options = new CommandOptions();
        Dictionary<string, string> values = ParseOptions(args);
        options.IsHelpRequested = values.ContainsKey(StringTable.epw(2071025483));
        // Help goes to the script help text when the help option's value equals the script
        // option's name.
        options.IsHelpOnConsole = options.IsHelpRequested && string.Equals(values.ContainsKey(StringTable.epw(2071025483)) ? values[StringTable.epw(2071025483)] : string.Empty, StringTable.epw(2071025626), StringComparison.OrdinalIgnoreCase);
        options.SourcePath = GetOption(values, StringTable.epw(2071025420));
        options.OutputPath = GetOption(values, StringTable.epw(2071025463));
        options.LogPath = GetOption(values, StringTable.epw(2071025473));
        // Returning here, before GetRequiredOption, lets help work without the otherwise required
        // type option.
        if (options.IsHelpRequested) return options;
        options.Entries.Add(new ResourceDirective { ResourceType = GetRequiredOption(values, StringTable.epw(2071025449)), ResourceName = GetOption(values, StringTable.epw(2071025466)), ResourceValue = GetOption(values, StringTable.epw(2071025502)) });
        return options;
    }

    /// <summary>
    /// With help present, ParseScript returns at once, so the script path is not needed. Otherwise
    /// the script lines have their "//" comments removed and are trimmed. Bracketed header lines
    /// switch the current section. In one section, key=value lines set the source, output and log
    /// paths, with two accepted keys each for source and output. In another section, every line
    /// becomes a directive. Lines before any header, lines in other sections and unknown keys are
    /// ignored.
    /// </summary>
    private static CommandOptions ParseScript(string[] args)
    {
        Dictionary<string, string> values = ParseOptions(args);
        if (values.ContainsKey(StringTable.epw(2071025483))) return new CommandOptions { IsHelpRequested = true, IsHelpOnConsole = true };

        string scriptPath = GetRequiredOption(values, StringTable.epw(2071025626)), line;
        CommandOptions options = new CommandOptions();
        string section = string.Empty;

        foreach (string rawLine in File.ReadAllLines(scriptPath))
        {
            line = StripComment(rawLine).Trim();
            if (line.Length == 0) continue;

            // The section name is taken by removing one character from each end of the line, then
            // trimming.
            if (line.StartsWith(StringTable.epw(2071051902), StringComparison.Ordinal) && line.EndsWith(StringTable.epw(2071051878), StringComparison.Ordinal))
            {
                section = line.Substring(1, line.Length - 2).Trim();
                continue;
            }

            if (section.Equals(StringTable.epw(2071025534), StringComparison.OrdinalIgnoreCase))
            {
                int separator = line.IndexOf('=');
                // A settings line without '=' fails the whole script, not just that line.
                if (separator < 0) throw new FormatException(StringTable.epw(2071025518));
                // Only the value is unquoted; the key is compared after trimming.
                string key = line.Substring(0, separator).Trim(), value = Unquote(line.Substring(separator + 1).Trim());
                if (key.Equals(StringTable.epw(2071023806), StringComparison.OrdinalIgnoreCase) || key.Equals(StringTable.epw(2071023777), StringComparison.OrdinalIgnoreCase)) options.SourcePath = value;
                else if (key.Equals(StringTable.epw(2071023787), StringComparison.OrdinalIgnoreCase) || key.Equals(StringTable.epw(2071023838), StringComparison.OrdinalIgnoreCase)) options.OutputPath = value;
                else if (key.Equals(StringTable.epw(2071023811), StringComparison.OrdinalIgnoreCase)) options.LogPath = value;
                continue;
            }

            if (section.Equals(StringTable.epw(2071023861), StringComparison.OrdinalIgnoreCase)) options.Entries.Add(ParseDirective(line));
        }

        // A script that sets paths but lists no directives is rejected.
        if (options.Entries.Count == 0) throw new FormatException(StringTable.epw(2071023844));
        return options;
    }

    /// <summary>
    /// An optional leading marker character is removed first. The command is the text up to the
    /// first space or tab, and the rest is the argument text. The commands routed to
    /// DeleteResources and ChangeLanguage keep the whole argument text as their value. Other
    /// commands split it in two: an unquoted name, then the value, which keeps its quotes. For
    /// example, arguments "my file.ico", 3 give the name my file.ico and the value 3.
    /// </summary>
    private static ResourceDirective ParseDirective(string line)
    {
        if (line.StartsWith(StringTable.epw(2071042817), StringComparison.Ordinal)) line = line.Substring(1).Trim();
        int separator = line.IndexOfAny(new[] { ' ', '\t' });
        string command = separator < 0 ? line : line.Substring(0, separator), arguments = separator < 0 ? string.Empty : line.Substring(separator).Trim();
        List<string> parts = arguments.Length == 0 ? new List<string>() : SplitArguments(arguments);
        ResourceDirective directive = new ResourceDirective { ResourceType = command };

        string commandName = GetCommandName(command);
        // These two commands take only a resource specifier, so commas inside it must not be split
        // off.
        if (commandName == StringTable.epw(2071023622) || commandName == StringTable.epw(2071023627)) directive.ResourceValue = arguments;
        else if (parts.Count > 0)
        {
            directive.ResourceName = Unquote(parts[0]);
            directive.ResourceValue = parts.Count > 1 ? parts[1] : string.Empty;
        }

        return directive;
    }

    /// <summary>
    /// Splits at commas outside double quotes, keeping the quotes in the parts and trimming each
    /// part. Any parts after the first are joined back with a fixed separator, so the result has at
    /// most two entries. For example, a, b, c gives "a" and "b" joined to "c" by that separator.
    /// Text without commas gives one part.
    /// </summary>
    private static List<string> SplitArguments(string text)
    {
        List<string> parts = new List<string>();
        int start = 0;
        bool inQuotes = false;

        for (int index = 0; index < text.Length; index++)
        {
            if (text[index] == '"') inQuotes = !inQuotes;
            else if (text[index] == ',' && !inQuotes)
            {
                parts.Add(text.Substring(start, index - start).Trim());
                start = index + 1;
            }
        }

        parts.Add(text.Substring(start).Trim());
        return parts.Count <= 2 ? parts : new List<string> { parts[0], string.Join(StringTable.epw(2071041446), parts.Skip(1).ToArray()) };
    }

    /// <summary>
    /// A source path is required for every command. The compile command gets a shortcut only when
    /// it is the sole directive. Otherwise the document is opened once, each directive is logged
    /// and dispatched in order, and the boolean results are ORed into changed. Extract never marks
    /// the document changed.
    /// </summary>
    private static void Execute(CommandOptions options, OutputLog log)
    {
        string command, outputPath;

        if (string.IsNullOrEmpty(options.SourcePath)) throw new FormatException(StringTable.epw(2071023648));
        if (options.Entries.Count == 1 && GetCommandName(options.Entries[0].ResourceType) == StringTable.epw(2071023689))
        {
            CompileResourceScript(options.SourcePath, GetOutputPath(options), log);
            return;
        }

        ResourceDocument document = ResourceDocument.OpenDocument(options.SourcePath, default(LoadFlags));
        document.SetTrackingEnabled(false);
        bool changed = false;
        foreach (ResourceDirective directive in options.Entries)
        {
            command = GetCommandName(directive.ResourceType);
            log.WriteLine(command + StringTable.epw(2071040393) + options.SourcePath);

            // Dispatch is by hash of the lowercased command name. Each case then compares the name
            // to the exact expected string, so a different name that happens to share the hash is
            // still reported as unknown.
            switch (Fnv1aHasher.Hash(command))
            {
                case 993596020:
                    if (command != StringTable.epw(2071023743)) throw new FormatException(StringTable.epw(2071024108) + directive.ResourceType + StringTable.epw(2071037540));
                    // The four add-style commands share AddResources and differ only in the
                    // command string, which ApplyResource uses to decide what to do with existing
                    // and missing entries.
                    changed |= AddResources(document, command, directive, log);
                    break;
                case 1447737643:
                    if (command != StringTable.epw(2071023713)) throw new FormatException(StringTable.epw(2071024108) + directive.ResourceType + StringTable.epw(2071037540));
                    changed |= AddResources(document, command, directive, log);
                    break;
                case 1962512545:
                    if (command != StringTable.epw(2071024023)) throw new FormatException(StringTable.epw(2071024108) + directive.ResourceType + StringTable.epw(2071037540));
                    changed |= AddResources(document, command, directive, log);
                    break;
                case 3164822915:
                    if (command != StringTable.epw(2071024002)) throw new FormatException(StringTable.epw(2071024108) + directive.ResourceType + StringTable.epw(2071037540));
                    changed |= AddResources(document, command, directive, log);
                    break;
                case 1740784714:
                    if (command != StringTable.epw(2071023622)) throw new FormatException(StringTable.epw(2071024108) + directive.ResourceType + StringTable.epw(2071037540));
                    changed |= DeleteResources(document, ResourceIdentifierParser.Parse(directive.ResourceValue), log);
                    break;
                case 2487481470:
                    if (command != StringTable.epw(2071024055)) throw new FormatException(StringTable.epw(2071024108) + directive.ResourceType + StringTable.epw(2071037540));
                    // The destination is the directive's own name when it has one, and otherwise
                    // the global output path.
                    ExtractResources(document, ResourceIdentifierParser.Parse(directive.ResourceValue), directive.ResourceName ?? options.OutputPath, log);
                    break;
                case 4206702995:
                    if (command != StringTable.epw(2071023627)) throw new FormatException(StringTable.epw(2071024108) + directive.ResourceType + StringTable.epw(2071037540));
                    // The target language comes from the parentheses in the original command text,
                    // for example 1033 from a command written with "(1033)".
                    changed |= ChangeLanguage(document, ResourceIdentifierParser.Parse(directive.ResourceValue), ParseLanguage(directive.ResourceType), log);
                    break;
                case 1000265118:
                    if (command != StringTable.epw(2071023689)) throw new FormatException(StringTable.epw(2071024108) + directive.ResourceType + StringTable.epw(2071037540));
                    // Reaching this case means the compile command appeared alongside other
                    // directives, which is rejected.
                    throw new FormatException(StringTable.epw(2071024037));
                default:
                    throw new FormatException(StringTable.epw(2071024108) + directive.ResourceType + StringTable.epw(2071037540));
            }
        }

        // With no change, the run ends before GetOutputPath, so extract-only runs need no output
        // path.
        if (!changed) return;
        outputPath = GetOutputPath(options);
        // Full paths are compared ignoring case, so pointing the output at the source file saves
        // in place instead of writing a copy.
        if (string.Equals(Path.GetFullPath(outputPath), Path.GetFullPath(document.GetFilePath()), StringComparison.OrdinalIgnoreCase)) document.Save();
        else document.SaveAs(outputPath);
        log.WriteLine(StringTable.epw(2071023898) + outputPath);
    }

    /// <summary>
    /// Parses the script text, resolving relative references against the script's directory. Each
    /// record becomes a RecordBlock in listing order and is logged as it is added. The output
    /// directory is created if needed before ResourceWriter writes the file.
    /// </summary>
    private static void CompileResourceScript(string scriptPath, string outputPath, OutputLog log)
    {
        string fullPath = Path.GetFullPath(scriptPath);
        List<ResourceTextWriter.ResourceRecord> records = ResourceTextWriter.ListResources(File.ReadAllText(fullPath), Path.GetDirectoryName(fullPath));
        List<RecordBlock> blocks = new List<RecordBlock>();
        foreach (ResourceTextWriter.ResourceRecord record in records)
        {
            blocks.Add(new RecordBlock(record.GetResourceType(), record.GetResourceName(), record.GetLanguageId(), record.GetData()));
            log.WriteLine(StringTable.epw(2071023887) + Describe(record.GetResourceType(), record.GetResourceName(), record.GetLanguageId()));
        }

        string directory = Path.GetDirectoryName(Path.GetFullPath(outputPath));
        if (!string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);
        ResourceWriter.WriteFile(outputPath, blocks);
        log.WriteLine(StringTable.epw(2071023898) + outputPath);
    }

    /// <summary>
    /// The directive's name is the path of the source file and its value is the specifier. If the
    /// source is a supported resource file or a resource script, every entry matching the specifier
    /// is applied. Icon and cursor images listed by a matched group are skipped, so only the groups
    /// and other entries reach ApplyResource. For any other file, the specifier must give both type
    /// and name. A missing language then becomes 0 through GetValueOrDefault.
    /// </summary>
    private static bool AddResources(ResourceDocument document, string command, ResourceDirective directive, OutputLog log)
    {
        if (string.IsNullOrEmpty(directive.ResourceName)) throw new FormatException(StringTable.epw(2071023935));
        ResourceIdentifierParser specifier = ResourceIdentifierParser.Parse(directive.ResourceValue);
        string sourcePath = Path.GetFullPath(directive.ResourceName);
        bool changed = false;

        if (FileSearch.IsSupportedFile(sourcePath) || sourcePath.EndsWith(StringTable.epw(2071003387), StringComparison.OrdinalIgnoreCase))
        {
            List<ResourceEntry5> sourceEntries = OpenSource(sourcePath).GetLiveEntries().Where(l => specifier.Matches(l.GetTypeId(), l.GetResourceName(), l.GetLanguage())).ToList();
            // Member keys come only from groups that matched the specifier. An image whose group
            // did not match is applied on its own.
            HashSet<string> groupMembers = GetGroupMemberKeys(sourceEntries);
            foreach (ResourceEntry5 entry in sourceEntries)
            {
                if (!groupMembers.Contains(GetMemberKey(entry))) changed |= ApplyResource(document, command, entry.GetTypeId(), entry.GetResourceName(), entry.GetLanguage(), entry, null, log);
            }
            return changed;
        }
        if (specifier.GetResourceType() == null || specifier.GetName() == null) throw new FormatException(StringTable.epw(2071023948));

        return ApplyResource(document, command, specifier.GetResourceType(), specifier.GetName(), specifier.GetLanguage().GetValueOrDefault(), null, sourcePath, log);
    }

    /// <summary>
    /// Non-script files are opened directly. A script is compiled to a temporary resource file,
    /// which is opened and then deleted in the finally block, whether OpenDocument returns or
    /// throws.
    /// </summary>
    private static ResourceDocument OpenSource(string path)
    {
        if (!path.EndsWith(StringTable.epw(2071003387), StringComparison.OrdinalIgnoreCase)) return ResourceDocument.OpenDocument(path, default(LoadFlags));

        string fullPath = Path.GetFullPath(path);
        List<RecordBlock> blocks = ResourceTextWriter.ListResources(File.ReadAllText(fullPath), Path.GetDirectoryName(fullPath)).Select(r => new RecordBlock(r.GetResourceType(), r.GetResourceName(), r.GetLanguageId(), r.GetData())).ToList();

        string tempPath = Path.Combine(Path.GetTempPath(), StringTable.epw(2071024268) + Guid.NewGuid().ToString(StringTable.epw(2071048722)) + StringTable.epw(2071048408));
        try { ResourceWriter.WriteFile(tempPath, blocks); return ResourceDocument.OpenDocument(tempPath, default(LoadFlags)); }
        finally { if (File.Exists(tempPath)) File.Delete(tempPath); }
    }

    /// <summary>
    /// Looks up the exact type, name and language in the target document. For a missing entry, one
    /// command only logs and skips, while the others create it from the source entry or the file.
    /// For an existing entry, one command throws, another logs and skips, and the rest replace its
    /// contents. Returns true only when the document was written to.
    /// </summary>
    private static bool ApplyResource(ResourceDocument document, string command, ResourceId type, ResourceId name, ushort language, ResourceEntry5 source, string sourcePath, OutputLog log)
    {
        ResourceEntry5 existing = document.FindEntry(type, name, language);
        string description = Describe(type, name, language);
        if (existing == null)
        {
            if (command == StringTable.epw(2071024002)) { log.WriteLine(StringTable.epw(2071024310) + description); return false; }
            if (source != null) FileSearch.ReplaceResourceFromNode(document, type, name, language, source); else FileSearch.ReplaceResource(document, type, name, language, sourcePath);
            log.WriteLine(StringTable.epw(2071024293) + description);
            return true;
        }

        if (command == StringTable.epw(2071023743)) throw new InvalidOperationException(description + StringTable.epw(2071024298));
        if (command == StringTable.epw(2071023713)) { log.WriteLine(StringTable.epw(2071024310) + description); return false; }
        if (source != null) FileSearch.CopyIconResources(existing, source); else FileSearch.SetIconFromFile(existing, sourcePath);
        log.WriteLine(StringTable.epw(2071024321) + description);
        return true;
    }

    /// <summary>
    /// Throws when nothing matches the specifier. Matched entries that report IsMarked when their
    /// turn comes are skipped without a log line. The result is true whenever something matched,
    /// even if every match was skipped.
    /// </summary>
    private static bool DeleteResources(ResourceDocument document, ResourceIdentifierParser specifier, OutputLog log)
    {
        List<ResourceEntry5> entries = document.GetLiveEntries().Where(l => specifier.Matches(l.GetTypeId(), l.GetResourceName(), l.GetLanguage())).ToList();
        if (entries.Count == 0) throw new InvalidOperationException(StringTable.epw(2071024369));
        foreach (ResourceEntry5 entry in entries)
        {
            if (entry.IsMarked()) continue;
            log.WriteLine(StringTable.epw(2071024149) + Describe(entry.GetTypeId(), entry.GetResourceName(), entry.GetLanguage()));
            FileSearch.DeleteIconResources(entry);
        }
        return true;
    }

    /// <summary>
    /// Works in two passes. The first pass changes nothing. It skips entries already in the target
    /// language and rejects the batch if two matches would land on the same key or if another entry
    /// already holds a target key. The second pass renames each remaining entry. For icon and
    /// cursor groups, it also renames the member images found at the group's old language. For
    /// example, a group at 1033 moved to 1031 takes its images at 1033 with it.
    /// </summary>
    private static bool ChangeLanguage(ResourceDocument document, ResourceIdentifierParser specifier, ushort language, OutputLog log)
    {
        List<ResourceEntry5> entries = document.GetLiveEntries().Where(l => specifier.Matches(l.GetTypeId(), l.GetResourceName(), l.GetLanguage())).ToList();
        if (entries.Count == 0) throw new InvalidOperationException(StringTable.epw(2071024369));

        HashSet<ResourceKey> targets = new HashSet<ResourceKey>();
        foreach (ResourceEntry5 entry in entries)
        {
            if (entry.GetLanguage() == language) continue;
            if (!targets.Add(new ResourceKey(entry.GetTypeId(), entry.GetResourceName(), language))) throw new InvalidOperationException(Describe(entry.GetTypeId(), entry.GetResourceName(), language) + StringTable.epw(2071024298));
            ResourceEntry5 existing = document.FindEntry(entry.GetTypeId(), entry.GetResourceName(), language);
            if (existing != null && !ReferenceEquals(existing, entry)) throw new InvalidOperationException(Describe(entry.GetTypeId(), entry.GetResourceName(), language) + StringTable.epw(2071024298));
        }

        bool changed = false;
        // Iterates a copy of the matched list, which IsPendingChange keeps reading while entries
        // are renamed.
        foreach (ResourceEntry5 entry in entries.ToList())
        {
            if (entry.IsMarked() || entry.GetLanguage() == language) continue;

            ushort oldLanguage = entry.GetLanguage();
            bool isCursor;
            bool isGroup = IsGroupType(entry.GetTypeId(), out isCursor);
            entry.Rename(entry.GetResourceName(), language);
            log.WriteLine(StringTable.epw(2071024132) + Describe(entry.GetTypeId(), entry.GetResourceName(), language));
            changed = true;

            if (!isGroup) continue;

            ResourceId memberType = new ResourceId(isCursor ? Win32Resources.ResourceTypes.RT_CURSOR : Win32Resources.ResourceTypes.RT_ICON);
            foreach (ushort memberId in IconCodec.ReadGroupIconIds(entry.GetData()))
            {
                // A member that is itself a matched entry still waiting for its own turn is left
                // to that turn. A member already handled earlier is no longer found at the old
                // language and is skipped as well.
                bool pending = document.GetLiveEntries().Any(l => IsPendingChange(entries, l, language) && memberType.Equals(l.GetTypeId()) && l.GetResourceName().IsOrdinal() && l.GetResourceName().GetOrdinal() == memberId);
                ResourceEntry5 member = document.FindEntry(memberType, new ResourceId((uint)memberId), oldLanguage);
                if (pending || member == null || member.GetLanguage() == language) continue;

                ResourceId memberName = new ResourceId((uint)memberId);
                // Member targets go into the same set as the entries, so an image that would
                // collide with another renamed resource aborts with the same message.
                if (!targets.Add(new ResourceKey(memberType, memberName, language))) throw new InvalidOperationException(Describe(memberType, memberName, language) + StringTable.epw(2071024298));
                ResourceEntry5 existing = document.FindEntry(memberType, memberName, language);
                if (existing != null && !ReferenceEquals(existing, member)) throw new InvalidOperationException(Describe(memberType, memberName, language) + StringTable.epw(2071024298));
                member.Rename(member.GetResourceName(), language);
            }
        }

        return changed;
    }

    /// <summary>
    /// True while the entry is one of the matched entries and not yet in the target language.
    /// </summary>
    private static bool IsPendingChange(List<ResourceEntry5> entries, ResourceEntry5 entry, ushort language) => entries.Contains(entry) && entry.GetLanguage() != language;

    /// <summary>
    /// Throws when there is no destination or no match. The destination's suffix is checked first:
    /// the script suffix writes all matches as a text script, and the resource-file suffix writes
    /// them as a binary resource file. Otherwise, an existing directory or a path without an
    /// extension, such as out, receives one file per entry. Any other path must match exactly one
    /// entry, which is written to that path after its directory is created.
    /// </summary>
    private static void ExtractResources(ResourceDocument document, ResourceIdentifierParser specifier, string outputPath, OutputLog log)
    {
        if (string.IsNullOrEmpty(outputPath)) throw new FormatException(StringTable.epw(2071024180));
        List<ResourceEntry5> entries = document.GetLiveEntries().Where(l => specifier.Matches(l.GetTypeId(), l.GetResourceName(), l.GetLanguage())).ToList();
        if (entries.Count == 0) throw new InvalidOperationException(StringTable.epw(2071024369));
        string fullPath = Path.GetFullPath(outputPath);
        bool isDirectory = Directory.Exists(fullPath) || string.IsNullOrEmpty(Path.GetExtension(fullPath));

        if (fullPath.EndsWith(StringTable.epw(2071003387), StringComparison.OrdinalIgnoreCase)) { WriteResourceScript(entries, fullPath, log); return; }
        if (fullPath.EndsWith(StringTable.epw(2071048408), StringComparison.OrdinalIgnoreCase)) { ResourceWriter.WriteFile(fullPath, entries.Select(u => new RecordBlock(u.GetTypeId(), u.GetResourceName(), u.GetLanguage(), u.GetData()))); log.WriteLine(StringTable.epw(2071023898) + fullPath); return; }
        if (isDirectory)
        {
            Directory.CreateDirectory(fullPath);
            foreach (ResourceEntry5 entry in entries)
            {
                string filePath = Path.Combine(fullPath, GetExportFileName(entry));
                File.WriteAllBytes(filePath, GetExportData(entry));
                log.WriteLine(StringTable.epw(2071024196) + filePath);
            }
        }
        else
        {
            if (entries.Count != 1) throw new FormatException(StringTable.epw(2071024245));
            string directory = Path.GetDirectoryName(fullPath);
            if (!string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);
            File.WriteAllBytes(fullPath, GetExportData(entries[0]));
            log.WriteLine(StringTable.epw(2071024196) + fullPath);
        }
    }

    private static void WriteResourceScript(List<ResourceEntry5> entries, string path, OutputLog log)
    {
        ResourceExporter.ExportResources(entries, path);
        log.WriteLine(StringTable.epw(2071023898) + path);
    }

    /// <summary>
    /// Entries whose type is not a standard resource type are written as stored. Bitmaps without a
    /// file header get one added, falling back to the stored bytes if IconCodec rejects the data
    /// with ArgumentException. Icon and cursor groups are rebuilt into complete icon or cursor
    /// files, and every other standard type is written as stored.
    /// </summary>
    private static byte[] GetExportData(ResourceEntry5 entry)
    {
        Win32Resources.ResourceTypes type;
        if (!entry.GetTypeId().TryGetResourceType(out type)) return entry.GetData();

        if (type == Win32Resources.ResourceTypes.RT_BITMAP && !IconCodec.IsBitmapFile(entry.GetData()))
        {
            try { return IconCodec.AddBitmapFileHeader(entry.GetData()); }
            catch (ArgumentException) { return entry.GetData(); }
        }

        bool isCursor = type == Win32Resources.ResourceTypes.RT_GROUP_CURSOR;
        return type == Win32Resources.ResourceTypes.RT_GROUP_ICON || isCursor ? BuildIconFile(entry, isCursor) : entry.GetData();
    }

    /// <summary>
    /// Assembles an icon or cursor file: a 6-byte header (reserved 0, type 1 for icons or 2 for
    /// cursors, image count), one 16-byte directory entry per image, then the image data in the
    /// same order. Each image is looked up at the group's language first, then with a null
    /// language. Images found neither way are left out, and the count reflects only those found.
    /// </summary>
    private static byte[] BuildIconFile(ResourceEntry5 group, bool isCursor)
    {
        ResourceId imageType = new ResourceId(isCursor ? Win32Resources.ResourceTypes.RT_CURSOR : Win32Resources.ResourceTypes.RT_ICON);
        List<IconImage2> images = new List<IconImage2>();
        foreach (ushort imageId in IconCodec.ReadGroupIconIds(group.GetData()))
        {
            ResourceEntry5 image = group.GetProject().FindEntry(imageType, new ResourceId((uint)imageId), group.GetLanguage()) ?? group.GetProject().FindEntry(imageType, new ResourceId((uint)imageId), null);
            if (image != null) images.Add(isCursor ? IconCodec.ParseCursorEntry(image.GetData()) : new IconImage2 { Data = image.GetData() });
        }

        using (MemoryStream stream = new MemoryStream())
        using (BinaryWriter writer = new BinaryWriter(stream))
        {
            writer.Write((ushort)0);
            writer.Write((ushort)(isCursor ? 2 : 1));
            writer.Write((ushort)images.Count);
            // The first image starts right after the header and directory. For example, with two
            // images of 1000 and 2000 bytes, the offsets are 6 + 32 = 38 and 1038.
            int offset = 6 + (16 * images.Count);
            foreach (IconImage2 image in images)
            {
                Size size = IconCodec.GetImageSize(image.Data);
                int bitsPerPixel = IconCodec.GetBitsPerPixel(image.Data);
                // The file format stores 256 pixels as 0, so any size of 256 or more is written as
                // 0.
                writer.Write((byte)(size.Width >= 256 ? 0 : size.Width));
                writer.Write((byte)(size.Height >= 256 ? 0 : size.Height));
                writer.Write((byte)0);
                writer.Write((byte)0);
                // For cursors, the two 16-bit fields that the cursor format uses for the hotspot
                // receive the Planes and Flags values from ParseCursorEntry. For icons, they hold
                // 1 plane and the bit depth.
                if (isCursor) { writer.Write(image.Planes); writer.Write(image.Flags); }
                else { writer.Write((ushort)1); writer.Write((ushort)bitsPerPixel); }
                writer.Write(image.Data.Length);
                writer.Write(offset);
                offset += image.Data.Length;
            }
            foreach (IconImage2 image in images) writer.Write(image.Data);
            writer.Flush();
            return stream.ToArray();
        }
    }

    /// <summary>
    /// Builds the name from type, name and language joined by a fixed separator, plus an extension
    /// chosen by type. Ordinals are written in invariant decimal, and characters not allowed in
    /// file names are replaced with '_' in both type and name. For example, type 3, name 1 and
    /// language 1033 give 3, 1 and 1033 joined by the separator.
    /// </summary>
    private static string GetExportFileName(ResourceEntry5 entry)
    {
        string type = entry.GetTypeId().IsOrdinal() ? entry.GetTypeId().GetOrdinal().ToString(CultureInfo.InvariantCulture) : entry.GetTypeId().GetStringName();
        string name = entry.GetResourceName().IsOrdinal() ? entry.GetResourceName().GetOrdinal().ToString(CultureInfo.InvariantCulture) : entry.GetResourceName().GetStringName();
        foreach (char invalid in Path.GetInvalidFileNameChars()) { name = name.Replace(invalid, '_'); type = type.Replace(invalid, '_'); }
        return type + StringTable.epw(2071064489) + name + StringTable.epw(2071064489) + entry.GetLanguage().ToString(CultureInfo.InvariantCulture) + GetExportExtension(entry);
    }

    /// <summary>
    /// Only five standard types get their own extension. All other types, including those that are
    /// not standard, share the default extension.
    /// </summary>
    private static string GetExportExtension(ResourceEntry5 entry)
    {
        Win32Resources.ResourceTypes type;
        if (!entry.GetTypeId().TryGetResourceType(out type)) return StringTable.epw(2071064302);
        switch (type)
        {
            case Win32Resources.ResourceTypes.RT_BITMAP: return StringTable.epw(2071061250);
            case Win32Resources.ResourceTypes.RT_GROUP_ICON: return StringTable.epw(2071061349);
            case Win32Resources.ResourceTypes.RT_GROUP_CURSOR: return StringTable.epw(2071061352);
            case Win32Resources.ResourceTypes.RT_MANIFEST: return StringTable.epw(2071003994);
            case Win32Resources.ResourceTypes.RT_HTML: return StringTable.epw(2071003990);
            default: return StringTable.epw(2071064302);
        }
    }

    /// <summary>
    /// Collects a key for every image id listed by the icon or cursor groups in the list. Each key
    /// is the image type's numeric value, a fixed separator, then the id, the same shape
    /// GetMemberKey produces. A group listing image 5 therefore yields the icon type's number, the
    /// separator and 5.
    /// </summary>
    private static HashSet<string> GetGroupMemberKeys(List<ResourceEntry5> entries)
    {
        HashSet<string> keys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (ResourceEntry5 entry in entries)
        {
            bool isCursor;
            if (!IsGroupType(entry.GetTypeId(), out isCursor)) continue;
            Win32Resources.ResourceTypes memberType = isCursor ? Win32Resources.ResourceTypes.RT_CURSOR : Win32Resources.ResourceTypes.RT_ICON;
            foreach (ushort memberId in IconCodec.ReadGroupIconIds(entry.GetData())) keys.Add(((int)memberType).ToString(CultureInfo.InvariantCulture) + StringTable.epw(2071024560) + memberId.ToString(CultureInfo.InvariantCulture));
        }
        return keys;
    }

    /// <summary>
    /// Returns an empty string for anything other than an ordinal-named icon or cursor image. Every
    /// key in the group set contains digits, so an empty string never matches.
    /// </summary>
    private static string GetMemberKey(ResourceEntry5 entry)
    {
        Win32Resources.ResourceTypes type;
        if (!entry.GetTypeId().TryGetResourceType(out type) || !entry.GetResourceName().IsOrdinal()) return string.Empty;
        if (type != Win32Resources.ResourceTypes.RT_ICON && type != Win32Resources.ResourceTypes.RT_CURSOR) return string.Empty;
        return ((int)type).ToString(CultureInfo.InvariantCulture) + StringTable.epw(2071024560) + entry.GetResourceName().GetOrdinal().ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Accepts a null type and returns false. isCursor is set to true only for cursor groups and
    /// stays false in every other case.
    /// </summary>
    private static bool IsGroupType(ResourceId type, out bool isCursor)
    {
        isCursor = false;
        Win32Resources.ResourceTypes resourceType;
        if (type == null || !type.TryGetResourceType(out resourceType)) return false;
        isCursor = resourceType == Win32Resources.ResourceTypes.RT_GROUP_CURSOR;
        return resourceType == Win32Resources.ResourceTypes.RT_GROUP_ICON || isCursor;
    }

    /// <summary>
    /// Produces type, name and language joined by the same separator SplitArguments uses, with
    /// ordinals in invariant decimal. It is used in log lines and error messages.
    /// </summary>
    private static string Describe(ResourceId type, ResourceId name, ushort language)
    {
        string typeText = type.IsOrdinal() ? type.GetOrdinal().ToString(CultureInfo.InvariantCulture) : type.GetStringName();
        string nameText = name.IsOrdinal() ? name.GetOrdinal().ToString(CultureInfo.InvariantCulture) : name.GetStringName();
        return typeText + StringTable.epw(2071041446) + nameText + StringTable.epw(2071041446) + language.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Takes the text before the first '(', trimmed and lowercased, so "  Foo (1033)" becomes
    /// "foo". Null or empty text throws.
    /// </summary>
    private static string GetCommandName(string command)
    {
        if (string.IsNullOrEmpty(command)) throw new FormatException(StringTable.epw(2071024568));
        int bracket = command.IndexOf('(');
        return (bracket < 0 ? command : command.Substring(0, bracket)).Trim().ToLowerInvariant();
    }

    /// <summary>
    /// Parses the text between the first '(' and the last ')' as an unsigned 16-bit number. Missing
    /// brackets, a ')' before the '(', non-numeric text or a value above 65535 each throw, while
    /// "x(1033)" gives 1033.
    /// </summary>
    private static ushort ParseLanguage(string command)
    {
        int open = command.IndexOf('('), close = command.LastIndexOf(')');
        if (open < 0 || close < open) throw new FormatException(StringTable.epw(2071024605));
        if (!ushort.TryParse(command.Substring(open + 1, close - open - 1).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out ushort language)) throw new FormatException(StringTable.epw(2071024411));
        return language;
    }

    /// <summary>
    /// Called only when something is about to be written, so an output path is required only then.
    /// </summary>
    private static string GetOutputPath(CommandOptions options)
    {
        if (string.IsNullOrEmpty(options.OutputPath)) throw new FormatException(StringTable.epw(2071024418));
        return options.OutputPath;
    }

    /// <summary>
    /// Every argument must resolve to an option, or parsing throws. A value follows '=' or ':' in
    /// the same argument. Otherwise the next argument is taken as the value when it does not itself
    /// resolve to an option, and otherwise the value is empty. Keys are canonical option names
    /// compared without case, so a repeated option keeps its last value.
    /// </summary>
    private static Dictionary<string, string> ParseOptions(string[] args)
    {
        Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        for (int index = 0; index < args.Length; index++)
        {
            string name = GetOptionName(args[index]);
            if (name == null) throw new FormatException(StringTable.epw(2071024500) + args[index] + StringTable.epw(2071037540));
            string text = args[index].Substring(1), value;
            int separator = text.IndexOfAny(new[] { '=', ':' });
            if (separator >= 0) value = text.Substring(separator + 1);
            else if (index + 1 < args.Length && GetOptionName(args[index + 1]) == null) value = args[++index];
            else value = string.Empty;
            values[name] = Unquote(value);
        }
        return values;
    }

    /// <summary>
    /// Null means the option was absent; an empty string means it was given without a value.
    /// </summary>
    private static string GetOption(Dictionary<string, string> values, string name) => values.TryGetValue(name, out string value) ? value : null;

    /// <summary>
    /// Absent and empty values are both rejected.
    /// </summary>
    private static string GetRequiredOption(Dictionary<string, string> values, string name)
    {
        string value = GetOption(values, name);
        if (string.IsNullOrEmpty(value)) throw new FormatException(StringTable.epw(2071042817) + name + StringTable.epw(2071024495));
        return value;
    }

    /// <summary>
    /// Trims and then removes one pair of surrounding double quotes. Inner quotes are kept, and a
    /// lone '"' stays as it is.
    /// </summary>
    private static string Unquote(string text)
    {
        if (text == null) return null;
        text = text.Trim();
        if (text.Length >= 2 && text[0] == '"' && text[text.Length - 1] == '"') return text.Substring(1, text.Length - 2);
        return text;
    }

    /// <summary>
    /// Cuts the line at the first "//" outside double quotes, so a = "x//y" // note keeps a =
    /// "x//y" plus the space before the cut. The loop stops one character early because it reads
    /// pairs.
    /// </summary>
    private static string StripComment(string line)
    {
        bool inQuotes = false;
        for (int index = 0; index < line.Length - 1; index++)
        {
            if (line[index] == '"') inQuotes = !inQuotes;
            else if (!inQuotes && line[index] == '/' && line[index + 1] == '/') return line.Substring(0, index);
        }
        return line;
    }

    /// <summary>
    /// After attaching or creating a console, standard output and standard error are rewrapped in
    /// auto-flushing writers so lines appear at once. An IOException here is ignored so console
    /// trouble does not stop the run.
    /// </summary>
    private static void InitializeConsole()
    {
        try
        {
            if (!AttachConsole(-1)) AllocConsole();
            Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
            Console.SetError(new StreamWriter(Console.OpenStandardError()) { AutoFlush = true });
        }
        catch (IOException) { }
    }

    private static string GetHelpText() => StringTable.epw(2071026821);

    private static string GetScriptHelpText() => StringTable.epw(2071027350);

    /// <summary>
    /// A line sink that writes to a file, to the console or to nothing, depending on the path given
    /// to Open.
    /// </summary>
    private sealed class OutputLog : IDisposable
    {
        private readonly TextWriter writer;
        private readonly bool echoToConsole;

        private OutputLog(TextWriter writer, bool echoToConsole)
        {
            this.writer = writer;
            this.echoToConsole = echoToConsole;
        }

        /// <summary>
        /// An empty path becomes a fixed file name in the current directory. One reserved name
        /// discards all output, and two others echo to the console only. Any other path is created
        /// or overwritten as UTF-8 with a byte order mark and flushed after each write.
        /// </summary>
        public static OutputLog Open(string path)
        {
            if (string.IsNullOrEmpty(path)) path = Path.Combine(Environment.CurrentDirectory, StringTable.epw(2071025615));
            if (path.Equals(StringTable.epw(2071025634), StringComparison.OrdinalIgnoreCase)) return new OutputLog(null, false);
            if (path.Equals(StringTable.epw(2071025428), StringComparison.OrdinalIgnoreCase) || path.Equals(StringTable.epw(2071025438), StringComparison.OrdinalIgnoreCase)) return new OutputLog(null, true);
            return new OutputLog(new StreamWriter(path, false, new UTF8Encoding(true)) { AutoFlush = true }, false);
        }

        /// <summary>
        /// Writes to the file first, then to the console when echo is on, ignoring console
        /// IOException.
        /// </summary>
        public void WriteLine(string text)
        {
            if (writer != null) writer.WriteLine(text);
            if (!echoToConsole) return;
            try { Console.Out.WriteLine(text); }
            catch (IOException) { }
        }

        /// <summary>
        /// Only a file writer is disposed; console output is left open.
        /// </summary>
        public void Dispose()
        {
            if (writer != null) writer.Dispose();
        }
    }

    /// <summary>
    /// Filled by ParseCommandLine or ParseScript. Execute runs the Entries in list order.
    /// </summary>
    private sealed class CommandOptions
    {
        public readonly List<ResourceDirective> Entries = new List<ResourceDirective>();
        public bool IsHelpRequested;
        public bool IsHelpOnConsole;
        public string SourcePath;
        public string OutputPath;
        public string LogPath;
    }

    /// <summary>
    /// The key ChangeLanguage uses to detect two resources landing on the same type, name and
    /// language. Equality uses ResourceId.Equals on both ids, and the hash XORs all three fields so
    /// equal keys hash alike.
    /// </summary>
    private sealed class ResourceKey
    {
        private readonly ResourceId type;
        private readonly ResourceId name;
        private readonly ushort language;

        public ResourceKey(ResourceId type, ResourceId name, ushort language)
        {
            this.type = type;
            this.name = name;
            this.language = language;
        }

        public override bool Equals(object obj)
        {
            ResourceKey other = obj as ResourceKey;
            return other != null && type.Equals(other.type) && name.Equals(other.name) && language == other.language;
        }

        public override int GetHashCode() => type.GetHashCode() ^ name.GetHashCode() ^ language;
    }

    /// <summary>
    /// The fields carry different meanings per command. ResourceType is the command text, including
    /// any "(language)". ResourceName is the source file for add commands or the destination for
    /// extract. ResourceValue is the specifier text passed to ResourceIdentifierParser.
    /// </summary>
    private sealed class ResourceDirective
    {
        public string ResourceType;
        public string ResourceName;
        public string ResourceValue;
    }
}
