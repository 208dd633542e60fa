namespace CALLANIX.Managers
{
    using System.Net;

    /// <summary>
    /// Answers one REST request; pathparams are the route pattern's captures. The result is sent
    /// as JSON.
    /// </summary>
    internal delegate object RouteHandler(HttpListenerContext context, string[] pathparams);
}
