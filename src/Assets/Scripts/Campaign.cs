/*
 * Holds a global difficulty flag and the campaign save model, which JsonUtility serializes. The
 * store reads and writes it as a JSON file under the persistent data path.
 */
using System;
using System.IO;
using UnityEngine;

namespace AlneLin.Prototype
{
    public static class CampaignDifficulty
    {
        public static bool Hard { get; set; }
    }

    [Serializable]
    public sealed class CampaignSave
    {
        public int version = 5;
        public bool hardMode, producedBlock, regolithDelivered, automaticDispatch = true, tutorialDismissed;
        public FinaleState finale;
        public float finalePower;
        public int stage, blocks, samples, oxygen, secondarySamples, secondaryOxygen;
        public int collisions, iceSampleBaseline, peakSampleBaseline, peakOxygenBaseline;
        public BuildingSave[] buildings;
    }

    [Serializable]
    public sealed class BuildingSave
    {
        public BuildingKind kind;
        public ProductionCircuit circuit;
        public int target = -1;
        public Vector2Int cell;
        public LaunchAngle angle, blockAngle;
        public bool standby;
        public float heading, power, blockPower, blockHeading;
        public bool exportBound, blockBound;
        public ProductionSave production;
    }

    public static partial class CampaignSaveStore
    {
        public static bool ContinueRequested { get; set; }
        private static string SavePath => Path.Combine(Application.persistentDataPath, "lunar-campaign.json");

        public static CampaignSave Read()
        {
            // If the main file yields null, the .bak copy is tried instead.
            return Read(SavePath) ?? Read(SavePath + ".bak");
        }

        public static void Write(CampaignSave save)
        {
            // The JSON is written to a temporary file first. File.Replace then swaps it in and
            // keeps the previous save as .bak, so an interrupted write leaves the old save whole.
            // The first save uses Move because Replace needs an existing destination.
            string temporary = SavePath + ".tmp";
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(temporary, JsonUtility.ToJson(save, true));
            if (File.Exists(SavePath)) File.Replace(temporary, SavePath, SavePath + ".bak");
            else File.Move(temporary, SavePath);
        }
    }
}
