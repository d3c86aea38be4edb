// The launcher's native interface as the bridge (FARRPluginRCW) sees it. Each enum has the member
// order of the kit's enum of the same meaning in FARRPluginBase, as the bridge casts between them.

public enum E_SearchStateT
{
    Stopped,
    Searching
};

public enum E_ResultAvailableStateT
{
    None,
    ItemResults,
    DisplayText,
    DisplayHtml,
    Grid,
    WinTakeover
};

public enum E_ResultPostProcessingT
{
    ImmediateDisplay,
    AddScore,
    MatchAgainstSearch,
    AddScore_wPats,
    MatchAgainstSearch_wPats
};

public enum E_EntryTypeT
{
    Unknown,
    File,
    Folder,
    Alis,
    Url,
    Plugin,
    Clip
};

public enum E_WantFeaturesT
{
    SearchInputRegex,
    SearchInputExplicit,
    SearchInputAll,
    TryHandleTrigger,
    AddInfoFiles,
    ScoreAllFiles,
    ScoreGoodFiles,
    DominateResults
};

/// <summary>
/// A window handle; the bridge only passes its address on.
/// </summary>
public struct HWND__
{
    int unused;
}

static class Module1
{
    /// <summary>
    /// C's strncpy: copies at most Count bytes, stops at the source's terminator and fills the rest
    /// of the Count bytes with zeros.
    /// </summary>
    unsafe public static sbyte* strncpy(sbyte* Destination, sbyte* Source, uint Count)
    {
        uint i = 0;
        for (; i < Count && Source[i] != 0; i++)
        {
            Destination[i] = Source[i];
        }
        for (; i < Count; i++)
        {
            Destination[i] = 0;
        }
        return Destination;
    }
}
