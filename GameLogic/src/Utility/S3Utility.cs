/*
 * Builds and reads per-player entries in a string metadata dictionary, keyed by an identifier and
 * a player index.
 */
using System.Collections.Generic;

namespace GameLogic.Utility
{
    public static class S3Utility
    {
        /// <summary>
        /// 'identifier' will be combined
        /// with 'index' to create a key/value
        /// pair in the metadata dictionary
        /// </summary>
        public static void AddMetadata(Dictionary<string, string> metadata, string identifier, int index, string value)
        {
            // Overwrites any earlier value under the same key. Example: identifier "score" and
            // index 2 give the key "player-player-2-score".
            metadata[CustomKey(identifier, index)] = value;
        }

        public static string GetS3MetadataValue(Dictionary<string, string> metadata, string identifier)
        {
            string results = null;

            // Returns null when the prefixed key is absent. Example: identifier "team" looks up
            // "x-amz-meta-team".
            string key = string.Format("x-amz-meta-{0}", identifier);
            if (metadata.ContainsKey(key))
            {
                results = metadata[key];
            }

            return results;
        }

        public static string GetS3MetadataValue(Dictionary<string, string> metadata, string identifier, int index)
        {
            // The per-player key is prefixed again here, so index 2 and "score" look up
            // "x-amz-meta-player-player-2-score".
            return GetS3MetadataValue(metadata, CustomKey(identifier, index));
        }

        private static string CustomKey(string identifier, int index) {
            return string.Format("{0}-player-{1}-{2}", metadataPrefix, index, identifier);
        }

        static string metadataPrefix = "player";
    }
}
