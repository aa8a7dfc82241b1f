namespace HtmlCom
{
    /// <summary>
    /// The type of Html's unused field hw; the first commit has no member of it and nothing
    /// that calls one.
    /// </summary>
    internal class HtmlWrapper
    {
    }
}
