/*
 * Defines REST error exceptions that carry a code and an HTTP status, plus a throttling variant
 * that adds a wait time in milliseconds. Also defines a route that pairs a verb and a
 * case-insensitive regex with a handler, whose IsMatch returns the regex capture groups as path
 * parameters.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace CALLANIX.Managers
{
    [Serializable]
    public class RestException : Exception
    {
        public int HttpErrorCode;
        public string Code;
        public RestException(string code, string message, int httpcode = 500) : base(message)
        {
            Code = code;
            HttpErrorCode = httpcode;
        }
    }

    [Serializable]
    public class RestThrottledException : RestException
    {
        public int WaitMilliseconds;
        /// <summary>
        /// Always reports HTTP 429 with code TOO_MANY_REQUESTS.
        /// </summary>
        public RestThrottledException(string message, int waitms) : base("TOO_MANY_REQUESTS", message, 429)
        {
            WaitMilliseconds = waitms;
        }
    }

    internal class Route
    {
        public Regex Pattern;
        public RouteHandler Handler;
        public string Verb;
        public Route(string verb, string path, RouteHandler handler)
        {
            Verb = verb;
            Pattern = new Regex(path, RegexOptions.IgnoreCase);
            Handler = handler;
        }

        public bool IsMatch(string verb, string absolutepath, out string[] pathparams)
        {
            // The verb comparison is ordinal and case-sensitive, while the path regex ignores
            // case.
            if (verb == Verb)
            {
                var match = Pattern.Match(absolutepath);
                if (match.Success)
                {
                    // Group 0 is the whole match, so it is skipped; the pattern ^/users/(\d+)$ on
                    // /users/42 yields ["42"].
                    pathparams = match.Groups.OfType<Group>().Select(group => group.Value).Skip(1).ToArray();
                    return true;
                }
            }
            // On any mismatch the out array is empty rather than null.
            pathparams = new String[0];
            return false;
        }
    }
}
