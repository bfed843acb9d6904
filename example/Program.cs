// The start: runs each job on one stage and prints what came of it.
using System;
using System.Collections.Generic;

Stage.Build();
foreach (var job in new Func<IEnumerable<string>>[] { Stage.AirStrike, Stage.CrossTurrets, Stage.Knives, Stage.Missiles, Stage.Whips, Stage.Summon, Stage.Idol, Stage.Teleport })
{
    Console.WriteLine("== " + job.Method.Name);
    foreach (var line in job())
    {
        Console.WriteLine("  " + line);
    }
}
