using System;
using System.IO;
using UnityEngine;

namespace AlneLin.Prototype
{
    public static partial class CampaignSaveStore
    {
        /// <summary>The save in the given file, or null when it is missing or cannot be read or parsed.</summary>
        private static CampaignSave Read(string path)
        {
            // JsonUtility reports malformed JSON as an ArgumentException, so a corrupt file also
            // yields null and the caller tries the backup.
            try
            {
                return File.Exists(path) ? JsonUtility.FromJson<CampaignSave>(File.ReadAllText(path)) : null;
            }
            catch (Exception failure) when (failure is IOException or UnauthorizedAccessException or ArgumentException)
            {
                return null;
            }
        }
    }
}
