namespace HtmlCom
{
    /// <summary>
    /// The type of Html's unused field hw; it has no members, since nothing calls one.
    /// </summary>
    internal class HtmlWrapper
    {
    }
}
