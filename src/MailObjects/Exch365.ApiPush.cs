namespace cynetec.MailObjects
{
    /// <summary>
    /// Has no members, so it holds no state yet.
    /// </summary>
    public partial class Exch365
    {
    }
}
