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
