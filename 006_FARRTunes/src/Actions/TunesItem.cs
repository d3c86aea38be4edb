namespace FARRTunes.Actions;

internal abstract class TunesItem : ActionItem
{
    protected TunesItem()
    {
    }
    protected TunesItem(string Icon, string Shortcut) : base(Icon, Shortcut)
    {
    }
    /// <summary>
    /// Leaves Group and PathItem exactly as the caller passed them.
    /// </summary>
    protected override void GetDataRaw(ref string Group, ref string PathItem)
    {
        
    }
    /// <summary>
    /// Rows that only show do nothing when triggered.
    /// </summary>
    public override void Execute(ref bool HideOnExecute)
    {
    }
}
