/*
 * Sends analytics events for operation outcomes through AccountCenterManager. Each event carries a
 * label dictionary: Label1 holds Success or Fail, and Label2 holds the error label on failure. The
 * timed variant also carries the elapsed time in Label3. The Build methods are public, so callers
 * can produce the same dictionaries without firing anything.
 */
using System.Collections.Generic;
using AccountCenterV3.Services;

namespace AccountCenterV3.Views.Helpers
{
    public static class GaEventHelper
    {
        public static void FireResultEvent(string category, string action, bool success, string errorLabel = null)
        {
            // When there is no manager instance, the null-conditional call skips the event
            // silently.
            var manager = AccountCenterManager.Instance;
            manager?.SafeFireGaEvent(category, action, BuildResultLabels(success, errorLabel));
        }

        public static void FireTimedResultEvent(string category, string action, bool success, string elapsedSeconds, string errorLabel = null)
        {
            var manager = AccountCenterManager.Instance;
            manager?.SafeFireGaEvent(category, action, BuildTimedResultLabels(success, elapsedSeconds, errorLabel));
        }

        /// <summary>
        /// On success Label2 is the literal string "Null". On failure it is the normalized error
        /// label.
        /// </summary>
        public static Dictionary<string, string> BuildResultLabels(bool success, string errorLabel = null)
        {
            return new Dictionary<string, string>
            {
                { "Label1", success ? "Success" : "Fail" },
                { "Label2", success ? "Null" : NormalizeErrorLabel(errorLabel) }
            };
        }

        /// <summary>
        /// elapsedSeconds is passed through unchanged, including null or empty values.
        /// </summary>
        public static Dictionary<string, string> BuildTimedResultLabels(bool success, string elapsedSeconds, string errorLabel = null)
        {
            return new Dictionary<string, string>
            {
                { "Label1", success ? "Success" : "Fail" },
                { "Label2", success ? "Null" : NormalizeErrorLabel(errorLabel) },
                { "Label3", elapsedSeconds }
            };
        }

        /// <summary>
        /// This produces only Label1, with no error detail.
        /// </summary>
        public static Dictionary<string, string> BuildSuccessFailLabels(bool success)
        {
            return new Dictionary<string, string>
            {
                { "Label1", success ? "Success" : "Fail" }
            };
        }

        /// <summary>
        /// A null, empty or whitespace label becomes "Error_Net", so every failure carries some
        /// error label.
        /// </summary>
        private static string NormalizeErrorLabel(string errorLabel)
        {
            return string.IsNullOrWhiteSpace(errorLabel) ? "Error_Net" : errorLabel;
        }
    }
}
