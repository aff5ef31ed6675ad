using System.Collections.Generic;
using Assets.Source.GameObjects;
using UnityEngine;

/// <summary>Builds the targets and shots the model tests score, grade, save and read.</summary>
static class ModelData
{
    /// <summary>Fixed gaps in inches: ring 10 is 1 in wide, each ring 0.5 in more in radius, down to ring 5; a 0.2 in bullet.</summary>
    public static Target RingTarget()
    {
        return new Target { Type = Target.TargetTypes.RING_TARGET, TargetName = "Ring", RingsGapsUnit = "Fixed", RingGapUnitType = "inch",
            CaliberUnit = "mm", Caliber = 5.08f, HighestRing = 10, MinimumRing = 5, DiameterHighestRing = 1f, HitRingGap = 0.5f };
    }

    /// <summary>640 mm square, rows 0-31 of the grid white: a hit above the centre is on the silhouette.</summary>
    public static Target SilhouetteTarget()
    {
        Target target = new Target { Type = Target.TargetTypes.SILHOUETTE_TARGET, TargetName = "Soldier", RingGapUnitType = "mm",
            TargetWidth = 640, TargetHeight = 640, SilhouetteTarget = new int[64, 64] };
        for (int row = 0; row < 32; row++)
            for (int column = 0; column < 64; column++)
                target.SilhouetteTarget[row, column] = 1;
        return target;
    }

    /// <summary>count samples at 66 a second, the last one the shot sample; xAt gives each sample's x in mm.</summary>
    public static Shot Shot(int number, int count, System.Func<int, float> xAt)
    {
        Shot shot = new Shot { id = number.ToString(), number = number, targetId = "0", shooterId = "0", timeStamp = (uint)(660 * (number + 1)) };
        for (int i = 0; i < count; i++)
            shot.points.Add(new CurvePoint(new Vector2(xAt(i), 0f)) { sampleType = i == count - 1 ? 3 : -1, timeStamp = i / 66f });
        shot.sampleCount = count;
        return shot;
    }
}
