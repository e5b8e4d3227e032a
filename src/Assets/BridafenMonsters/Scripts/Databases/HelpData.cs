/// <summary>
/// Help entry row with a title and body text, referenced by MapHelp.
/// </summary>
public class HelpData : DatabaseObject
{
    #region members
    //Server Data Table columns - Should be Alphabetized if possible.
    public string m_Title;
    public string m_Text;
    #endregion
}
