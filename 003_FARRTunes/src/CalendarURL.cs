/// <summary>
/// One configured calendar, as OptionsData.CalendarURIs stores it.
/// </summary>
public class CalendarURL
{
    public string Url;
}
