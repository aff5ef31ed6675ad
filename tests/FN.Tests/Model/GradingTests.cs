using Assets.Source.GameObjects;
using Xunit;

public class GradingTests
{
    /// <summary>A hold swaying 7 mm either side is good for an unqualified shooter, neutral for a marksman, bad for an expert; aim and trigger are steady.</summary>
    [Fact]
    public void GradesASessionsShotsForEachSkillLevel()
    {
        Session session = new Session();
        Shooter shooter = new Shooter();
        shooter.AddShot(ModelData.Shot(0, 100, i => i >= 22 && i < 87 ? (i % 2 == 0 ? 7f : -7f) : 0f), false);
        session.Shooters.Add(shooter);

        session.FillOutShotGrades();

        Shot shot = shooter.Shots[0];
        Assert.Equal(new[] { "Good", "Good", "Good" }, new[] { shot.gradeNoviceHold, shot.gradeNoviceAim, shot.gradeNoviceTrigger });
        Assert.Equal(new[] { "Neutral", "Good", "Good" }, new[] { shot.gradeMarksmanHold, shot.gradeMarksmanAim, shot.gradeMarksmanTrigger });
        Assert.Equal(new[] { "Bad", "Good", "Good" }, new[] { shot.gradeExpertHold, shot.gradeExpertAim, shot.gradeExpertTrigger });
        Assert.Equal(7f, shot.holdScore, 2);
    }

    /// <summary>20 samples hold no hold box (79 samples before the hit) and no aim phase (66), only the trigger pull (13).</summary>
    [Fact]
    public void ShotWithTooFewSamplesIsNotGradedOnHoldAndAim()
    {
        GradingManager.GradeInfo info = GradingManager.GradeShot(ModelData.Shot(0, 20, i => 0f), Shooter.SkillLevels.Expert);

        Assert.Equal(DORDANOR.FN.UI.GradeEntryUI.Grade.NaN, info.HoldGrade);
        Assert.Equal(DORDANOR.FN.UI.GradeEntryUI.Grade.NaN, info.AimGrade);
        Assert.Equal(DORDANOR.FN.UI.GradeEntryUI.Grade.Good, info.TriggerGrade);
    }
}
