using System.Linq;
using Kd;
using UnityEngine;
using Xunit;

// One class: the tests take turns on the one engine, each on a new stage.
public class JobTests
{
    public JobTests() => Stage.Build();

    [Fact]
    public void AirStrikeWarnsThenSweepsTheRoom()
    {
        var lines = Stage.AirStrike().ToArray();
        Assert.Equal("dir 1, mute False: region x scale 3, yaw 180, alpha 0.2, 0.2 after a pause, then 0.5, spawn SE 0, aircraft at (-17.00, 3.46, 0.00); "
            + "damage areas at x -12.8 -10.6 -8.4 -6.2 -4.0 -1.8 0.4 2.6 4.8 7.0 9.2 11.4 13.6; hit SE 13, spawn SE 1, alpha 0, active False", lines[0]);
        Assert.Matches("^dir -1, mute True: region x scale 3, yaw 0, .* 12.8 .* -13.6; hit SE 13, spawn SE 1, alpha 0, active False$", lines[1]);
    }

    [Fact]
    public void CrossTurretIdlesShootsAndIdlesOnTheOtherPattern()
    {
        var lines = Stage.CrossTurrets().ToArray();
        Assert.Equal(new[] { "Cross: skin Lv1, 4 charges, IdleLv1", "StrongCross: skin Lv2, 4 charges, IdleLv2" }, lines.Take(2));
        var volleys = lines.Where(l => l.StartsWith("Cross volley")).ToArray();
        Assert.Equal(3, volleys.Length);
        Assert.Equal(volleys[0], volleys[1]);
        Assert.NotEqual(volleys[1], volleys[2]);
        Assert.Matches("at yaw (0 90 -180 -90|45 135 -135 -45), speed 8.0", volleys[0]);
    }

    [Fact]
    public void CrossTurretKilledStopsShootingAndBreaksApart()
    {
        var lines = Stage.CrossTurrets().ToArray();
        Assert.DoesNotContain("after the kill, StrongCross volley", lines);
        Assert.StartsWith("StrongCross True Dead, charges 0, light False, obstacle False, parts shown True", lines[^1]);
        Assert.EndsWith("shot SE " + lines.Count(l => l.Contains("volley")), lines[^1]);
    }

    [Fact]
    public void KnivesMissAWalkingPlayerUnlessPredicted()
    {
        var lines = Stage.Knives().ToArray();
        Assert.Contains("heading (0.05, 0.00, -1.00), player at (0.30, 1.00, 0.00), holder plays Shot;", lines[0]);
        Assert.EndsWith("hit the player False False False", lines[0]);
        Assert.EndsWith("hit the player True True True", lines[1]);
    }

    [Fact]
    public void PredictionMeetsAMovingTargetOrKeepsOneItCannotReach()
    {
        var met = Utils.GetLinePredictionPos(Vector3.zero, Vector3.forward, new Vector3(3, 0, 0), 5);
        Assert.Equal(new Vector3(0.75f, 0, 1), met);
        Assert.Equal(Vector3.forward, Utils.GetLinePredictionPos(Vector3.zero, Vector3.forward, new Vector3(0, 0, 9), 5));
    }

    [Fact]
    public void VerticalMissilesRiseThenLandNearThePlayer()
    {
        var lines = Stage.Missiles().ToArray();
        Assert.Equal(3, lines[0].Split("(0.00, 1.50, 6.00) heading (0.00, 1.00, -0.00), player at (0.00, 1.00, 0.00), holder plays Shot;").Length - 1);
        Assert.Equal("markers at (0.00, 1.00, 6.00) (0.00, 1.00, 6.00) (0.00, 1.00, 6.00)", lines[1]);
        Assert.Equal("markers moved within 2 of the player True True True", lines[2]);
        Assert.Equal("landed: missiles 0, markers 0", lines[3]);
    }

    [Fact]
    public void WhipFanReachesBothEdgesFasterEachBullet()
    {
        Assert.Equal(new[]
        {
            "dir 1, degrees off the aim and speed: 25.00 at 8.0 8.33 at 9.0 -8.33 at 10.0 -25.00 at 11.0",
            "dir -1, degrees off the aim and speed: -25.00 at 8.0 -8.33 at 9.0 8.33 at 10.0 25.00 at 11.0",
        }, Stage.Whips());
    }

    [Fact]
    public void SummonBulletGrowsHoversBurstsAndStartsOverFromThePool()
    {
        var lines = Stage.Summon().ToArray();
        Assert.Equal("(-6.00, 1.00, 6.00), scale 0.1, collider False, ray False, rotators -90 90 -90, emission blue 0.75, bullet SE 0, explosion SE 0, active True", lines[1]);
        Assert.Contains("scale 1, collider True, ray True", lines[2]);
        Assert.EndsWith("rotators -720 720 -720, emission blue 3.00, bullet SE 3, explosion SE 1, active False", lines[4]);
        Assert.Equal("spawned, reused True", lines[5]);
        Assert.Equal(lines[1].Replace("bullet SE 0, explosion SE 0", "bullet SE 3, explosion SE 1"), lines[6]);
    }

    [Fact]
    public void IdolSongRevivesADeadReviver()
    {
        var lines = Stage.Idol().ToArray();
        Assert.Equal("sang: line lifetime 2, speed 3.16, dead True False, auras False False, line True True, SE 1 0", lines[0]);
        Assert.Equal("revived: dead False False, auras True False, line False True, SE 1 1", lines[1]);
        Assert.Equal("killed again: dead True False, auras False False, line False True, SE 1 1", lines[2]);
    }

    [Fact]
    public void IdolDeathKillsAndPaysForTheRevivers()
    {
        Assert.Equal("idol killed mid-revival: dead True True, auras False False, line False False, SE 2 1, exp 1, money 1", Stage.Idol().Last());
    }

    [Fact]
    public void TeleportBeamWidensNarrowsAndReturnsToItsPool()
    {
        var lines = Stage.Teleport().ToArray();
        Assert.Equal("reused False: (0.52, 1.00, 0.52) after 0.26 s and a pause, hidden to (0.48, 1.00, 0.48), active False", lines[0]);
        Assert.Equal(lines[0].Replace("False:", "True:"), lines[1]);
    }
}
