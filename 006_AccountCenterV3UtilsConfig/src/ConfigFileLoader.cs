/*
 * Turns a config file on disk into a typed object and back. ReadJsonContent accepts plain JSON or
 * text that SecurityUtils.DecryptConfig turns into JSON. It reduces any read, length or decryption
 * failure to null. Load passes the text on to Deserialize, which adds a fallback factory and a
 * post-load hook. Save writes indented JSON, encrypted when asked, and UsesEncryptedFormat tells
 * which of the two forms an existing file uses.
 */
using System;
using System.IO;
using Newtonsoft.Json;

namespace AccountCenterV3.Utils.Config
{
    internal static class ConfigFileLoader
    {
        /// <summary>
        /// Replace makes Newtonsoft create each object and list anew and assign it through the
        /// setter, rather than filling whatever the getter returns. For
        /// ProductConfigSection.PrivilegeDisplay that would be a temporary default that is never
        /// stored.
        /// </summary>
        private static readonly JsonSerializerSettings ReplaceObjectSettings = new JsonSerializerSettings
        {
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };

        /// <summary>
        /// A missing, unreadable, too short or undecryptable file returns null without calling
        /// defaultFactory; the factory and afterLoad only apply inside Deserialize.
        /// </summary>
        internal static T Load<T>(string filePath, Func<T> defaultFactory = null, Action<T> afterLoad = null) where T : class
        {
            var content = ReadJsonContent(filePath);
            if (content == null)
                return null;

            return Deserialize(content, defaultFactory, afterLoad);
        }

        /// <summary>
        /// Blank text, or JSON that deserializes to null, falls back to defaultFactory, or to null
        /// when there is none. afterLoad runs only on a non-null result, including one the factory
        /// built. Malformed JSON throws from JsonConvert and is not caught.
        /// </summary>
        internal static T Deserialize<T>(string jsonContent, Func<T> defaultFactory = null, Action<T> afterLoad = null) where T : class
        {
            if (string.IsNullOrWhiteSpace(jsonContent))
                return defaultFactory == null ? null : defaultFactory();

            var config = JsonConvert.DeserializeObject<T>(jsonContent, ReplaceObjectSettings);
            if (config == null)
                config = defaultFactory == null ? null : defaultFactory();

            if (config != null)
                afterLoad?.Invoke(config);

            return config;
        }

        internal static string ReadJsonContent(string filePath)
        {
            string fileContent;
            try
            {
                fileContent = File.ReadAllText(filePath);
            }
            catch
            {
                // A missing or unreadable file yields null, the same as a failed decryption.
                return null;
            }

            // Under 10 characters counts as absent, so a file holding only {} reads as null.
            if (IsConfigContentInvalid(fileContent))
                return null;

            if (LooksLikeJson(fileContent))
                return IsConfigContentInvalid(fileContent) ? null : fileContent;

            string decryptedContent;
            try
            {
                // Anything that does not start with { or [ after leading whitespace is taken as
                // encrypted; a throw from decryption is treated like an unreadable file.
                decryptedContent = SecurityUtils.DecryptConfig(fileContent);
            }
            catch
            {
                return null;
            }

            return IsConfigContentInvalid(decryptedContent) ? null : decryptedContent;
        }

        internal static void Save<T>(string filePath, T value, bool encrypt) where T : class
        {
            if (string.IsNullOrWhiteSpace(filePath))
                throw new ArgumentException("File path cannot be null or empty.", nameof(filePath));

            var directoryPath = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrWhiteSpace(directoryPath) && !Directory.Exists(directoryPath))
                Directory.CreateDirectory(directoryPath);

            var json = JsonConvert.SerializeObject(value, Formatting.Indented);
            var content = encrypt ? SecurityUtils.EncryptConfig(json) : json;
            File.WriteAllText(filePath, content);
        }

        /// <summary>
        /// A missing or blank file returns defaultWhenMissing. A read error here is not caught,
        /// unlike in ReadJsonContent.
        /// </summary>
        internal static bool UsesEncryptedFormat(string filePath, bool defaultWhenMissing)
        {
            if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
                return defaultWhenMissing;

            var content = File.ReadAllText(filePath);
            if (string.IsNullOrWhiteSpace(content))
                return defaultWhenMissing;

            return !LooksLikeJson(content);
        }

        private static bool LooksLikeJson(string content)
        {
            if (string.IsNullOrWhiteSpace(content))
                return false;

            var trimmedContent = content.TrimStart();
            return trimmedContent.StartsWith("{", StringComparison.Ordinal) ||
                   trimmedContent.StartsWith("[", StringComparison.Ordinal);
        }

        private static bool IsConfigContentInvalid(string content)
        {
            return string.IsNullOrWhiteSpace(content) || content.Length < 10;
        }
    }
}
