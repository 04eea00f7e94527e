/*
 * The game's part, on the stand-in game: a small colony map at 10°C with warm ground east of
 * x = 60, a warm walled room with the colony's beds and a mother in it, a child on the cold
 * ground, and optionally a wild predator and a raider. It also runs a sky-dreaming job tick by
 * tick, as the game does, with the predator walking towards the child.
 */
using System;
using RimWorld;
using Verse;
using Verse.AI;

namespace HelicopterParenting.Example;

public sealed class ExampleColony
{
    public readonly Map Map = new Map(100, 100, 10f);
    public readonly Pawn Child;
    public Pawn Predator;

    public ExampleColony(bool predator = false, bool raider = false)
    {
        foreach (IntVec3 cell in new CellRect(60, 0, 99, 99).Cells)
        {
            Map.temperature[Map.Index(cell)] = 20f;
        }

        CellRect room = new CellRect(20, 40, 30, 50);
        foreach (IntVec3 cell in room.Cells)
        {
            bool wall = cell.x == room.minX || cell.x == room.maxX || cell.z == room.minZ || cell.z == room.maxZ;
            if (cell == new IntVec3(25, 0, 40))
            {
                Map.Spawn(new Building_Door { Faction = Faction.OfPlayer }, cell);
            }
            else if (wall)
            {
                Map.Spawn(new Building { Faction = Faction.OfPlayer, impassable = true }, cell);
            }
            else
            {
                Map.roofed[Map.Index(cell)] = true;
                Map.temperature[Map.Index(cell)] = 21f;
            }
        }

        Map.Spawn(new Building_Bed { Faction = Faction.OfPlayer }, new IntVec3(22, 0, 48));
        Map.Spawn(new Building_Bed { Faction = Faction.OfPlayer }, new IntVec3(24, 0, 48));
        Map.Spawn(new Pawn { LabelShortCap = "Mother", Faction = Faction.OfPlayer, RaceProps = { Humanlike = true } }, new IntVec3(27, 0, 45));
        Child = Map.Spawn(new Pawn { LabelShortCap = "Timmy", Faction = Faction.OfPlayer, RaceProps = { Humanlike = true } }, new IntVec3(25, 0, 22));
        if (predator)
        {
            AddPredator(new IntVec3(30, 0, 5));
        }

        if (raider)
        {
            Map.Spawn(new Pawn { LabelShortCap = "Raider", Faction = new Faction { hostileToPlayer = true }, RaceProps = { Humanlike = true } }, new IntVec3(90, 0, 90));
        }
    }

    /// <summary>A wild predator: it has no faction.</summary>
    public Pawn AddPredator(IntVec3 cell) => Predator = Map.Spawn(new Pawn { LabelShortCap = "Cougar", RaceProps = { predator = true } }, cell);

    public float TemperatureAt(IntVec3 cell) => Map.temperature[Map.Index(cell)];

    /// <summary>Ticks the job until it ends; each tick the predator, if any, first steps towards the child.</summary>
    public JobCondition RunSkyDreaming(Job job, out int ticks)
    {
        JobDriver_Skydreaming driver = new JobDriver_Skydreaming { pawn = Child, job = job };
        for (ticks = 0; driver.condition == JobCondition.Ongoing; ticks++)
        {
            if (Predator != null)
            {
                Predator.Position += new IntVec3(Math.Sign(Child.Position.x - Predator.Position.x), 0, Math.Sign(Child.Position.z - Predator.Position.z));
            }

            driver.DriverTick();
        }

        return driver.condition;
    }
}
