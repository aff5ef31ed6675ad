using Assets.Source.GameObjects;
using UnityEngine;
using Xunit;

public class TargetScoreTests
{
    [Fact]
    public void ScoresHitsOnRingAndSilhouetteTargets()
    {
        Assert.Equal(10.99f, ModelData.RingTarget().CalculateScore(Vector2.zero), 3);
        Target silhouette = ModelData.SilhouetteTarget();
        Assert.Equal(1f, silhouette.CalculateScore(new Vector2(0, 100)));
        Assert.Equal(0f, silhouette.CalculateScore(new Vector2(0, -100)));
        // Variable gaps are listed from ring 9 outwards: 0.8 in from the centre, with a 0.1 in bullet, is 0.6 into ring 9.
        Target variable = ModelData.RingTarget();
        variable.RingsGapsUnit = "Variable";
        variable.DiameterVariableHminus1 = 2f; variable.DiameterVariableHminus2 = 3f; variable.DiameterVariableHminus9 = 10f;
        Assert.Equal(9.6f, variable.CalculateScore(new Vector2(20.32f, 0)), 3);
        // Ring gaps in millimetres keep the millimetre bullet: touching ring 9 scores 9.
        Target metric = ModelData.RingTarget();
        metric.RingGapUnitType = "mm"; metric.DiameterHighestRing = 25.4f; metric.HitRingGap = 12.7f;
        Assert.Equal(9f, metric.CalculateScore(new Vector2(27.94f, 0)), 3);
    }

    /// <summary>A bullet touching ring 9 (radius 1 in plus 0.1 in of bullet) scores 9.0, past it ring 8; a miss stays below 1.</summary>
    [Theory]
    [InlineData(27.94f, 9f, 9.001f)]
    [InlineData(30f, 8f, 9f)]
    [InlineData(160f, 0.001f, 1f)]
    public void RingScoreAtBorderAndForAMiss(float xMm, float atLeast, float below)
    {
        float score = ModelData.RingTarget().CalculateScore(new Vector2(xMm, 0));
        Assert.InRange(score, atLeast - 0.001f, below);
    }
}
