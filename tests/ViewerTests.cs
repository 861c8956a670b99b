/*
 * Runs the built example as a child process on the content file and the viewer's layout, followed
 * by a list of requests. Each test compares the process's console output with expected text, after
 * checking the exit code is zero.
 */
using System.Diagnostics;
using Xunit;

// Each test runs the example on example/content.txt and the form's layout.
public class ViewerTests
{
    /// <summary>
    /// The output of the first load: the count literal, then each ItemList row as name, path,
    /// language and version.
    /// </summary>
    private const string Listing = "NumberOfItems 3 items\nItemList\n  Home /sitecore/content/Home en 2\n  Home /sitecore/content/Home de 1\n  News /sitecore/content/News en 1\n";

    private static string Run(params string[] events)
    {
        // Climbs four folders up from the test output folder to the folder holding example and
        // src.
        string root = AppContext.BaseDirectory + "../../../../";
        Process process = Process.Start(new ProcessStartInfo("dotnet", [AppContext.BaseDirectory + "example.dll", root + "example/content.txt", root + "src/PublishQueueViewer/PublishQueueViewer.xml", .. events]) { RedirectStandardOutput = true });
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        Assert.Equal(0, process.ExitCode);
        return output;
    }

    [Fact]
    public void OpeningListsWhatAPublishToWebWouldPush()
    {
        Assert.Equal(Listing, Run());
    }

    [Fact]
    public void ShowListsForThePickedDatesAndKeepsTheDefaultForAMalformedOne()
    {
        // A start date of 20261206T000000 leaves only News, and the malformed date brings back the
        // full listing.
        Assert.Equal(Listing + "NumberOfItems 1 item\nItemList\n  News /sitecore/content/News en 1\n" + Listing,
            Run("StartDatePicker=20261206T000000", "local:show", "StartDatePicker=bad", "local:show"));
    }

    [Fact]
    public void SelectingARowMovesTheTree()
    {
        // Row 2 is News, English version 1, so the tree moves to that version's URI.
        Assert.Matches(@"\nSetFolder sitecore://master/\{[0-9a-f-]{36}\}\?lang=en&ver=1\n$", Run("ItemList=2"));
    }

    [Fact]
    public void OpenAlertsWithoutASelectionAndRunsTheContentEditorWithOne()
    {
        // The first OnOpen has no selection and alerts. Row 1 is Home in German, version 1, so the
        // second OnOpen passes the same ID as id and fo, with la=de and vs=1.
        Assert.Matches(@"\nAlert Please select an item first\nSetFolder .*\nRunApplication Content editor id=(\{[0-9a-f-]{36}\})&fo=\1&la=de&vs=1\n$", Run("OnOpen", "ItemList=1", "OnOpen"));
    }

    [Fact]
    public void CloseClosesTheWindow()
    {
        Assert.EndsWith("\nClose\n", Run("local:close"));
    }
}
