using Microsoft.Exchange.WebServices.Data;

namespace cynetec.MailObjects
{
    /// <summary>
    /// Has no members; it adds no mail behaviour of its own.
    /// </summary>
    public partial class Exch365
    {
    }
}
