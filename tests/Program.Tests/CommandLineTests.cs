/*
 * Runs the tool's command-line entry point and checks its exit codes, the log files it writes and
 * the files it leaves behind. Most tests call ResourceTool.Run in process; one starts the built
 * assembly under mono to read its standard error. Each test instance creates its own temporary
 * folder in the constructor and deletes it in Dispose, so scripts, outputs and logs are not shared
 * between tests. Option names and expected messages come from the program's own string table
 * through S, so comparisons follow whatever text that table returns.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>
/// The command-line mode through ResourceTool.Run, with the option and command names as the
/// hidden-string stand-in gives them.
/// </summary>
public class CommandLineTests : IDisposable
{
    /// <summary>
    /// The GUID in "N" format is 32 hex digits with no dashes, which gives a fresh folder name for
    /// each instance that xUnit creates per test.
    /// </summary>
    private readonly string folder = Path.Combine(Path.GetTempPath(), "cmdline-" + Guid.NewGuid().ToString("N"));

    public CommandLineTests()
    {
        Directory.CreateDirectory(folder);
    }

    public void Dispose()
    {
        // The true argument makes the delete recursive, so every output and log a test wrote
        // inside the folder goes with it.
        Directory.Delete(folder, true);
    }

    private static string S(int id)
    {
        // Finds the type named StringTable in the assembly that holds ResourceId, then calls its
        // static Get with the id by reflection.
        return (string)typeof(ResourceId).Assembly.GetType("StringTable").GetMethod("Get").Invoke(null, new object[] { id });
    }

    /// <summary>
    /// An option as a user types it: a dash, the option's name, = and the value.
    /// </summary>
    private static string Option(int name, string value)
    {
        // For example, an option named x with the value C:\t\a.rc becomes the single argument
        // -x=C:\t\a.rc. The value is not quoted because Run gets the array as it is and no shell
        // splits it.
        return "-" + S(name) + "=" + value;
    }

    private string PathOf(string name) => Path.Combine(folder, name);

    /// <summary>
    /// ReadAllLines drops the ending of the last line, so a trailing newline adds no empty entry
    /// and Last() returns the final message.
    /// </summary>
    private string[] Log(string name) => File.ReadAllLines(PathOf(name));

    private string WriteScript()
    {
        // Three bytes of data. The script refers to this file by the relative name data.bin, so it
        // has to sit next to app.rc.
        File.WriteAllBytes(PathOf("data.bin"), new byte[] { 1, 2, 3 });
        // The script is put together from keyword strings fetched through ScriptTests.K and
        // literal operands, with \n line ends. One of its lines names the MYDATA resource and the
        // file data.bin.
        File.WriteAllText(PathOf("app.rc"), ScriptTests.K(2071029756) + " 9, 1\n1 " + ScriptTests.K(2071049322) + "\n" + ScriptTests.K(2071041477)
            + "\n \"A\", 100, VIRTKEY | CONTROL\n" + ScriptTests.K(2071041532) + "\n\"MYDATA\" " + ScriptTests.K(2071047833) + " \"data.bin\"\n");
        return PathOf("app.rc");
    }

    [Fact]
    public void HelpIsWrittenWhereTheLogOptionSaysAndExitsZero()
    {
        // Passes two arguments: a switch written as a dash and a name with no = value, and the log
        // option pointing at help.txt. Run must return 0.
        Assert.Equal(0, ResourceTool.Run(new[] { "-" + S(2071025483), Option(2071025473, PathOf("help.txt")) }));

        // The log lines are joined with Environment.NewLine, so the help text has to match line by
        // line whatever line endings the file used.
        Assert.Equal(S(2071026821), string.Join(Environment.NewLine, Log("help.txt")));
        // A bare path with no leading dash is not taken as an option, and Run returns -1 for it.
        Assert.Equal(-1, ResourceTool.Run(new[] { PathOf("help.txt") }));
    }

    [Fact]
    public void CompiledScriptOpensWithTheSameResources()
    {
        string script = WriteScript();

        // Compiles the script into out.res with the command name taken from the table and logs to
        // log.txt. Success is exit code 0.
        Assert.Equal(0, ResourceTool.Run(new[] { Option(2071025420, script), Option(2071025463, PathOf("out.res")), Option(2071025449, S(2071023689)), Option(2071025473, PathOf("log.txt")) }));

        // The expected list comes from parsing the same script text directly, with folder as the
        // base for relative file names. Each resource is turned into type/name/language/base64
        // data so that the two sequences compare item by item and in order.
        var expected = ResourceTextWriter.ListResources(File.ReadAllText(script), folder).Select(r => r.GetResourceType() + "/" + r.GetResourceName() + "/" + r.GetLanguageId() + "/" + Convert.ToBase64String(r.GetData()));
        // Reopens the written .res and lists its live entries in the same format. This checks that
        // compiling kept every resource, its order and its exact bytes.
        var opened = ResourceDocument.OpenDocument(PathOf("out.res"), LoadFlags.None).GetLiveEntries().Select(e => e.GetTypeId() + "/" + e.GetResourceName() + "/" + e.GetLanguage() + "/" + Convert.ToBase64String(e.GetData()));
        Assert.Equal(expected, opened);
        // The last log line is a fixed message from the table followed by the output path.
        Assert.Equal(S(2071023898) + PathOf("out.res"), Log("log.txt").Last());
    }

    /// <summary>
    /// Started as the README says, so its error reaches standard error: the script is read to its
    /// end and rejected with the message for a script without commands.
    /// </summary>
    [Fact]
    public void ScriptFileIsReadAndOneWithoutCommandsFails()
    {
        // The file holds one line that starts with // and then an empty line, and nothing else.
        File.WriteAllText(PathOf("commands.txt"), "// " + S(2071023861) + "\n\n");

        // Runs the built assembly under mono with standard error redirected. Redirection needs
        // UseShellExecute to be false. The assembly path is wrapped in quotes so that spaces in it
        // do not split the argument.
        ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + typeof(ResourceTool).Assembly.Location + "\" " + Option(2071025626, PathOf("commands.txt"))) { UseShellExecute = false, RedirectStandardError = true };
        using (Process process = Process.Start(start))
        {
            // Standard error is read to its end before WaitForExit. Waiting first could block if
            // the child filled the pipe.
            Assert.Equal(S(2071023844), process.StandardError.ReadToEnd().Trim());
            process.WaitForExit();
            Assert.Equal(1, process.ExitCode);
        }
    }

    [Fact]
    public void UnknownCommandAndMissingSourceExitOneWithTheirMessage()
    {
        // Builds app.res from the script first, so the failing runs below have a real source file.
        Assert.Equal(0, ResourceTool.Run(new[] { Option(2071025420, WriteScript()), Option(2071025463, PathOf("app.res")), Option(2071025449, S(2071023689)), Option(2071025473, PathOf("compile.txt")) }));

        // Uses a valid source but the unknown command bogus. The run exits with 1 and out.res is
        // never created.
        Assert.Equal(1, ResourceTool.Run(new[] { Option(2071025420, PathOf("app.res")), Option(2071025463, PathOf("out.res")), Option(2071025449, "bogus"), Option(2071025473, PathOf("unknown.txt")) }));
        // The last log line is the unknown name placed between two message parts from the table.
        Assert.Equal(S(2071024108) + "bogus" + S(2071037540), Log("unknown.txt").Last());
        Assert.False(File.Exists(PathOf("out.res")));

        // The source option is left out here and the command is still bogus. The log then holds
        // exactly one line, the table message, so the missing source is what gets reported.
        Assert.Equal(1, ResourceTool.Run(new[] { Option(2071025463, PathOf("out.res")), Option(2071025449, "bogus"), Option(2071025473, PathOf("nosource.txt")) }));
        Assert.Equal(new[] { S(2071023648) }, Log("nosource.txt"));
        // A source path that does not exist also exits with 1 and writes a single log line. Its
        // text is not compared.
        Assert.Equal(1, ResourceTool.Run(new[] { Option(2071025420, PathOf("missing.res")), Option(2071025463, PathOf("out.res")), Option(2071025449, "bogus"), Option(2071025473, PathOf("missing.txt")) }));
        Assert.Single(Log("missing.txt"));
    }

    [Fact]
    public void LogNamedNoneWritesNothing()
    {
        // A log file in the current directory, named by the table. Its write time is read before
        // and after the run to show the run did not touch it.
        string defaultLog = Path.Combine(Environment.CurrentDirectory, S(2071025615));
        // DateTime.MinValue stands for a missing file, so a log that the run creates also changes
        // the value that is compared.
        DateTime before = File.Exists(defaultLog) ? File.GetLastWriteTimeUtc(defaultLog) : DateTime.MinValue;

        // The log option is given the table's special name instead of a path.
        Assert.Equal(0, ResourceTool.Run(new[] { Option(2071025420, WriteScript()), Option(2071025463, PathOf("out.res")), Option(2071025449, S(2071023689)), Option(2071025473, S(2071025634)) }));

        Assert.True(File.Exists(PathOf("out.res")));
        Assert.Equal(before, File.Exists(defaultLog) ? File.GetLastWriteTimeUtc(defaultLog) : DateTime.MinValue);
        // Only the script, its data and the output are left in the folder, sorted by name, so no
        // log file was written there.
        Assert.Equal(new[] { "app.rc", "data.bin", "out.res" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n).ToArray());
    }
}
