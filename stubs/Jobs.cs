/*
 * Stand-in for the game's jobs (Verse.AI), not the game: a job with its targets, and a driver
 * that the host ticks until the job ends or is ended early.
 */
namespace Verse.AI;

public class JobDef
{
    public string defName;
}

public class Job
{
    public JobDef def;
    public LocalTargetInfo targetA;
    public LocalTargetInfo targetB;

    public Job(JobDef def, LocalTargetInfo targetA, LocalTargetInfo? targetB = null)
    {
        this.def = def;
        this.targetA = targetA;
        this.targetB = targetB ?? LocalTargetInfo.Invalid;
    }
}

public enum JobCondition
{
    Ongoing,
    Succeeded,
    InterruptForced,
}

public abstract class JobDriver
{
    public Pawn pawn;
    public Job job;
    public JobCondition condition = JobCondition.Ongoing;

    public abstract void DriverTick();

    public void EndJobWith(JobCondition endCondition) => condition = endCondition;
}
