/*
 * Checks the rules that routes and saving rest on. BallisticTrajectory solves arcs to a target,
 * launches them at a set angle and power, finds crossing heights and collider hits.
 * CampaignSaveStore falls back to a backup file and fills defaults for fields missing from older
 * saves. The collider test loads the LunarPrototype scene first; the others use only the data
 * folder or pure maths.
 */
using System.IO;
using AlneLin.Prototype;
using UnityEngine;
using Xunit;

namespace LunarHost.Tests
{
    /// <summary>The ballistic and save rules that every route and the Continue button rest on.</summary>
    public sealed class RuleTests : HostTest
    {
        [Fact]
        public void CalculatedArcEndsOnTheTargetAndRejectsWhatTheAngleCannotReach()
        {
            var origin = new Vector3(0, 1, 0);
            var target = new Vector3(12, 2, 5);
            Assert.True(BallisticTrajectory.TryCalculate(origin, target, LaunchAngle.Standard, out var arc));
            // The solved arc must end within 1e-3 of the target, and the Standard angle leaves at
            // 45° to the horizontal direction (12, 0, 5).
            Assert.True((arc.PositionAt(arc.Duration) - target).magnitude < 1e-3f);
            Assert.Equal(45f, Vector3.Angle(arc.InitialVelocity, new Vector3(12, 0, 5)), 1);
            // Low cannot reach a target that steep, and High cannot reach a point straight above
            // the origin.
            Assert.False(BallisticTrajectory.TryCalculate(origin, new Vector3(3, 9, 0), LaunchAngle.Low, out _));
            Assert.False(BallisticTrajectory.TryCalculate(origin, origin + Vector3.up, LaunchAngle.High, out _));
        }

        [Fact]
        public void LaunchedArcFallsToTheFloorAndFindsItsCrossingHeights()
        {
            // The last argument sets the floor at 0. The shot's end at Duration lies on that
            // floor.
            var shot = BallisticTrajectory.Launch(new Vector3(0, 3, 0), Vector3.forward, LaunchAngle.Low, 8f, 0f);
            Assert.Equal(0f, shot.PositionAt(shot.Duration).y, 3);
            Assert.True(shot.TryGetDescendingTime(2f, out float time));
            Assert.Equal(2f, shot.PositionAt(time).y, 3);
            // Position z at the crossing is at least speed × cos 30° × time. This matches a Low
            // launch at 30° with constant horizontal speed.
            Assert.True(shot.PositionAt(time).z > 8f * Mathf.Cos(30f * Mathf.Deg2Rad) * time - 1e-3f);
            // A height of 30 is never crossed on the way down, so the call reports false.
            Assert.False(shot.TryGetDescendingTime(30f, out _));
            Assert.Equal(shot.Duration, shot.Until(shot.Duration).Duration);
        }

        [Fact]
        public void ArcHitsABoxOnItsPathOnly()
        {
            Start("LunarPrototype");
            var wall = new GameObject("wall").AddComponent<BoxCollider>();
            wall.transform.position = new Vector3(0, 3, 10);
            wall.size = new Vector3(4, 10, .5f);
            var shot = BallisticTrajectory.Launch(Vector3.zero, Vector3.forward, LaunchAngle.Low, 12f, -5f);
            Assert.True(shot.TryHit(wall, 80, out float time));
            // The wall is centred at z = 10 and 0.5 thick, so its near face is at 9.75, where the
            // arc first meets it.
            Assert.Equal(9.75f, shot.PositionAt(time).z, 1);
            var aside = BallisticTrajectory.Launch(Vector3.zero, Vector3.right, LaunchAngle.Low, 12f, -5f);
            Assert.False(aside.TryHit(wall, 80, out _));
        }

        [Fact]
        public void SaveStoreFallsBackToTheBackupAndAnswersNullWithoutASave()
        {
            Assert.Null(CampaignSaveStore.Read());
            CampaignSaveStore.Write(new CampaignSave { stage = 1, blocks = 4 });
            CampaignSaveStore.Write(new CampaignSave { stage = 2, blocks = 7 });
            Assert.Equal(7, CampaignSaveStore.Read().blocks);
            string path = Path.Combine(DataFolder, "lunar-campaign.json");
            File.WriteAllText(path, "{ not json");
            // Two writes leave the first save (4 blocks) in the .bak file. Once the main file is
            // corrupted, Read returns the backup. With the backup also gone, it returns null.
            Assert.Equal(4, CampaignSaveStore.Read().blocks);
            File.Delete(path + ".bak");
            Assert.Null(CampaignSaveStore.Read());
        }

        [Fact]
        public void OlderSaveKeepsTheDefaultsOfMissingFields()
        {
            File.WriteAllText(Path.Combine(DataFolder, "lunar-campaign.json"),
                "{\"version\":2,\"stage\":2,\"blocks\":3,\"buildings\":[{\"kind\":1,\"cell\":{\"x\":4,\"y\":2}}]}");
            CampaignSave save = CampaignSaveStore.Read();
            Assert.Equal(2, save.version);
            // Fields missing from a version 2 save keep their defaults: automaticDispatch true and
            // target -1. kind 1 loads as Processor.
            Assert.True(save.automaticDispatch);
            Assert.Equal(BuildingKind.Processor, save.buildings[0].kind);
            Assert.Equal(new Vector2Int(4, 2), save.buildings[0].cell);
            Assert.Equal(-1, save.buildings[0].target);
        }
    }
}
