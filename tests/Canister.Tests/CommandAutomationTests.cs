using System.Reflection;
using CommandAutomation;
using FenleNex.Win.Canister.Utilities.CanisterSettings;
using log4net;
using log4net.Repository.Hierarchy;
using Xunit;

namespace Canister.Tests;

public class CommandAutomationTests
{
    static CommandAutomationTests()
    {
        // The program sets up its loggers first; log4net writes nothing until its repository is configured.
        ((Hierarchy)LogManager.GetRepository()).Configured = true;
    }

    /// <summary>
    /// The log gathers lines from every test in the run, so the tests only look for a line
    /// somewhere in it, never for the whole text.
    /// </summary>
    private static string CallbackLogText() =>
        File.ReadAllText(Path.Combine(SettingProvider.Instance.CanisterApplicationDataFolder, "CanisterCallback.log"));

    // The queue is private; without WPF the UI commands in it cannot run, so the test looks at it.
    private static List<Command> Queue(CommandAutomationProvider provider) =>
        (List<Command>)typeof(CommandAutomationProvider)
            .GetField("_commands", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(provider);

    [Fact]
    public void ActionsJsonGivesTheCommandsInOrderWithTheirFieldsAndSkipsUnknownAndEmptyOnes()
    {
        // The raw literal keeps both backslashes, so JSON decodes "C:\\a b" to C:\a b. Of the
        // eight entries, "format" is unknown, {} has no command and "" is empty, so five commands
        // should remain. The mixed case of AddArchive, addretrieve and GETTAPES shows that names
        // match without regard to case.
        var commands = CommandAutomationProvider.GetCommandsFromJson("""
            [ {"command": "AddArchive", "sources": ["C:\\a b", "D:\\c"], "destinationtape": "TAPE01", "destinationfolder": "in"},
              {"command": "format"}, {}, {"command": ""},
              {"command": "addretrieve", "sources": ["\\x"], "sourcetape": "TAPE02", "destinationpath": "E:\\r"},
              {"command": "activate", "key": "KEY-1234"},
              {"command": "GETTAPES", "path": "C:\\out"},
              {"command": "quit"} ]
            """);

        // Assert.Collection also checks the count, so an extra or a missing command fails here, as
        // does one out of order.
        Assert.Collection(commands,
            c =>
            {
                var archive = Assert.IsType<AddArchive>(c);
                Assert.Equal(new[] { @"C:\a b", @"D:\c" }, archive.sources);
                Assert.Equal(("TAPE01", "in"), (archive.destinationtape, archive.destinationfolder));
            },
            c =>
            {
                var retrieve = Assert.IsType<AddRetrieve>(c);
                Assert.Equal(new[] { @"\x" }, retrieve.sources);
                Assert.Equal(("TAPE02", @"E:\r"), (retrieve.sourcetape, retrieve.destinationpath));
            },
            c => Assert.Equal("KEY-1234", Assert.IsType<ActivateLicense>(c).key),
            c => Assert.Equal(@"C:\out", Assert.IsType<GetTapes>(c).path),
            c => Assert.IsType<Quit>(c));
    }

    [Fact]
    public void ActionsLinkPutsItsCommandsAheadOfThoseAlreadyQueued()
    {
        var provider = new CommandAutomationProvider();
        // The open link queues a ShowWindow first, so the next link has something to go ahead of.
        provider.AddCommands("canister://open");
        // EscapeDataString turns + and % into escapes, so the path must come back unchanged rather
        // than with a space or a broken escape.
        provider.AddCommands("canister://actions/?json=" + Uri.EscapeDataString("""[{"command": "quit"}, {"command": "gettapes", "path": "C:\\out+1%"}]"""));

        // The two actions keep their own order (quit, then gettapes), and both come before the
        // ShowWindow queued earlier.
        Assert.Collection(Queue(provider),
            c => Assert.IsType<Quit>(c),
            c => Assert.Equal(@"C:\out+1%", Assert.IsType<GetTapes>(c).path),
            c => Assert.IsType<ShowWindow>(c));
    }

    [Fact]
    public void ActivationLinkAndOfflineFileLeaveAPendingActivationAndUnknownInputIsLogged()
    {
        var provider = new CommandAutomationProvider();
        // An unknown link host is logged by name and queues nothing.
        provider.AddCommands("canister://format/?drive=E");
        Assert.Contains("Unable to process unknown command: 'format'", CallbackLogText());
        // A plain path that is not an offline activation file is logged twice, once as the request
        // and once as unsupported, and still leaves no pending activation.
        provider.AddCommands(@"C:\licence.txt");
        Assert.Contains(@"Request: C:\licence.txt", CallbackLogText());
        Assert.Contains(@"Arguments 'C:\licence.txt' not supported.", CallbackLogText());
        Assert.False(provider.HasPendingActivationCommand);

        // Only the activation link sets the pending flag, and the queue then holds that one
        // command.
        provider.AddCommands("canister://activate?key=ABCD-1234");
        Assert.True(provider.HasPendingActivationCommand);
        Assert.Equal("ABCD-1234", Assert.IsType<ActivateLicense>(Assert.Single(Queue(provider))).key);

        // A new provider, so the single queued command can only come from the .CANAR path.
        var offline = new CommandAutomationProvider();
        offline.AddCommands(@"C:\Users\me\Canister.CANAR");
        Assert.True(offline.HasPendingActivationCommand);
        Assert.Equal(@"C:\Users\me\Canister.CANAR", Assert.IsType<ActivateOffline>(Assert.Single(Queue(offline))).filePath);
    }

    [Fact]
    public void QuotedSourcesKeepAmpersandAndHashAndAreSplitOnTheBar()
    {
        var provider = new CommandAutomationProvider();
        // One source is quoted with literal quotes and the other with %22. Inside quotes, & and #
        // stay part of the value instead of splitting the query or starting a fragment; |
        // separates the sources, and the quotes are removed from the values.
        provider.AddCommands(@"canister://addarchive?sources=""C:\Tom & Jerry""|%22D:\Take #2%22&destinationtape=TAPE01&destinationfolder=""a&b""");

        var archive = Assert.IsType<AddArchive>(Assert.Single(Queue(provider)));
        Assert.Equal(new[] { @"C:\Tom & Jerry", @"D:\Take #2" }, archive.sources);
        Assert.Equal(("TAPE01", "a&b"), (archive.destinationtape, archive.destinationfolder));
    }
}
