using System.Collections.Generic;
using DRAVEVIA.CIU.Configuration;

namespace DRAVEVIA.CIU.Common
{
    /// <summary>
    /// The crane's identity and the switches every link reads, set by the context at start.
    /// </summary>
    public static class GlobalSettings
    {
        public static string EqptClass { get; set; }
        public static int EqptIndex { get; set; }
        public static string EqptId { get; set; }
        public static string EqptName { get; set; }
        public static string EqptAlias { get; set; }
        public static bool EnableInternalLogger { get; set; }
        public static List<LinkupError> LinkupErrors { get; set; }

        /// <summary>
        /// The text of a linkup error code, or an empty text for a code the settings don't list.
        /// </summary>
        public static string GetLinkupError(int code)
        {
            var found = LinkupErrors?.Find(e => e.Code == code);
            return found == null ? string.Empty : found.Message;
        }
    }
}
