/*
 * Issues 6 to 8: the game's three learning givers, patched by the mod, on the example colony.
 */
using HelicopterParenting.Example;
using RimWorld;
using Verse;
using Verse.AI;
using Xunit;

namespace HelicopterParenting.Tests;

public class ActivityTests
{
    /// <summary>
    /// Each test calls Game.Start first, which removes earlier patches, clears Log.Messages and
    /// points the config folder at a new empty folder, so no settings file saved by another test is
    /// loaded.
    /// </summary>
    private static HelicopterParenting_Settings Settings => HelicopterParenting_Mod.Settings;

    [Fact]
    public void FloorDrawingMovesIntoTheWarmRoomAndLogsIt()
    {
        Game.Start();
        Settings.enableDiagnostics = true;
        ExampleColony colony = new ExampleColony();
        Job job = new LearningGiver_Floordrawing().TryGiveJob(colony.Child);

        // Both target cells are checked because a floor-drawing job stands on one cell and draws
        // onto the next.
        Assert.Equal((21f, 21f), (colony.TemperatureAt(job.targetA.Cell), colony.TemperatureAt(job.targetB.Cell)));
        Assert.Equal(colony.Map.RoomAt(new IntVec3(27, 0, 45)), job.targetA.Cell.GetRoom(colony.Map));
        // Assert.Single requires exactly one log message. The "from" cells are the ones the
        // unpatched giver picks in the next test.
        Assert.Contains($"Moved floor drawing: Timmy - from (25, 0, 22) onto (26, 0, 22) to from {job.targetA.Cell} onto {job.targetB.Cell}", Assert.Single(Log.Messages));
    }

    [Fact]
    public void WithTheFixesOffTheGameJobsStand()
    {
        Game.Start();
        // The chained assignment turns all three fixes off together.
        Settings.enableFloorDrawFix = Settings.enableNatureRunFix = Settings.enableSkyDreamFix = false;
        Settings.avoidPredators = true;
        // The predator, the raid and avoidPredators would all stop these jobs if the fixes were
        // on. Here each job stands as the game gives it.
        ExampleColony colony = new ExampleColony(predator: true, raider: true);

        Job floorDrawing = new LearningGiver_Floordrawing().TryGiveJob(colony.Child);
        Assert.Equal((new IntVec3(25, 0, 22), new IntVec3(26, 0, 22)), (floorDrawing.targetA.Cell, floorDrawing.targetB.Cell));
        Assert.True(new LearningGiver_NatureRunning().CanDo(colony.Child));
        // With the fix off, the target at z 12 lies inside the default 15-cell edge buffer that
        // the next test checks.
        Assert.Equal(new IntVec3(25, 0, 12), new LearningGiver_NatureRunning().TryGiveJob(colony.Child).targetA.Cell);
        Assert.True(new LearningGiver_Skydreaming().CanDo(colony.Child));
        Job skyDreaming = new LearningGiver_Skydreaming().TryGiveJob(colony.Child);
        Assert.Equal(new IntVec3(25, 0, 22), skyDreaming.targetA.Cell);
        Assert.Equal(JobCondition.Succeeded, colony.RunSkyDreaming(skyDreaming, out _));
    }

    [Fact]
    public void NatureRunningLeavesTheEdgeBufferAndPredatorsOrGivesNoJob()
    {
        Game.Start();
        ExampleColony colony = new ExampleColony();
        IntVec3 target = new LearningGiver_NatureRunning().TryGiveJob(colony.Child).targetA.Cell;
        // 15 is the default mapEdgeBuffer, the value the reset test in SettingsTests restores.
        Assert.True(target.z >= 15 && target.x >= 15 && target.GetTerrain(colony.Map).natural);

        Settings.mapEdgeBuffer = 5;
        Settings.avoidPredators = true;
        // With the buffer lowered to 5, cells close to this predator near the low z edge become
        // allowed. The distance check then shows the predator itself is avoided.
        Pawn predator = colony.AddPredator(new IntVec3(25, 0, 8));
        target = new LearningGiver_NatureRunning().TryGiveJob(colony.Child).targetA.Cell;
        Assert.True(predator.Position.DistanceTo(target) > 15f);

        // 50 is the largest buffer the settings keep, since loading clamps 100 to 50. At that
        // buffer no cell is left, so no job is given.
        Settings.mapEdgeBuffer = 50;
        Assert.Null(new LearningGiver_NatureRunning().TryGiveJob(colony.Child));
    }

    [Fact]
    public void ARaidBlocksOutdoorActivitiesOnlyWhileRejectDuringThreatsIsOn()
    {
        Game.Start();
        ExampleColony colony = new ExampleColony(raider: true);
        Assert.False(new LearningGiver_NatureRunning().CanDo(colony.Child));
        Assert.False(new LearningGiver_Skydreaming().CanDo(colony.Child));

        // rejectDuringThreats defaults to true, which the round-trip test in SettingsTests shows.
        Settings.rejectDuringThreats = false;
        Assert.True(new LearningGiver_Skydreaming().CanDo(colony.Child));
    }

    [Theory]
    [InlineData(25, 22)]
    [InlineData(65, 3)]
    public void AnUnsafeSkyDreamCellMovesAwayFromTheColony(int x, int z)
    {
        Game.Start();
        ExampleColony colony = new ExampleColony();
        colony.Child.Position = new IntVec3(x, 0, z);
        IntVec3 cell = new LearningGiver_Skydreaming().TryGiveJob(colony.Child).targetA.Cell;

        Assert.NotEqual(colony.Child.Position, cell);
        Assert.True(cell.x is >= 15 and < 85 && cell.z is >= 15 and < 85 && colony.TemperatureAt(cell) == 20f && !cell.Roofed(colony.Map));
        // (25, 0, 45) is the cell whose room the floor-drawing test treats as the warm room.
        Assert.True(new IntVec3(25, 0, 45).DistanceTo(cell) >= 35f);
    }

    [Theory]
    [InlineData(true, JobCondition.InterruptForced)]
    [InlineData(false, JobCondition.Succeeded)]
    public void APredatorComingNearEndsSkyDreamingOnlyWithAvoidPredators(bool avoidPredators, JobCondition expected)
    {
        Game.Start();
        Settings.avoidPredators = avoidPredators;
        ExampleColony colony = new ExampleColony();
        Job job = new LearningGiver_Skydreaming().TryGiveJob(colony.Child);
        // The predator is placed in the target's own column at the far edge. It only comes near
        // while RunSkyDreaming runs the job.
        colony.AddPredator(new IntVec3(job.targetA.Cell.x, 0, 99));

        Assert.Equal(expected, colony.RunSkyDreaming(job, out _));
    }
}
