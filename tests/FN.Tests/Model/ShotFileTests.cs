/*
 * Round-trips sessions through ShotFile. Each test gets its own temporary folder, made new in the
 * constructor and deleted with everything in it by Dispose. The first test writes a session with
 * two targets, two shots, a zeroing shot and a comment as a JSON shot file, then reads it back and
 * compares the fields. The second test reads a legacy XML shot file while the current culture uses
 * a decimal comma. The third checks that a truncated JSON file gives null instead of a session.
 */
using System;
using System.Globalization;
using System.IO;
using Assets.Source.Data;
using Assets.Source.GameObjects;
using UnityEngine;
using Xunit;

public class ShotFileTests : IDisposable
{
    /// <summary>
    /// A new GUID in the folder name keeps each test instance's files apart from every other run.
    /// </summary>
    private readonly string folder = Path.Combine(Path.GetTempPath(), "FN.Model." + Guid.NewGuid());

    public ShotFileTests() { Directory.CreateDirectory(folder); }

    public void Dispose() { Directory.Delete(folder, true); }

    [Fact]
    public void SavesASessionAndReadsItBackUnchanged()
    {
        // The quote and backslash in the name check that JSON escaping survives the round trip.
        Session session = new Session { Name = "Morning \"Range\\2\"", Path = Path.Combine(folder, "Morning.Ann.shotfile.json") };
        Shooter shooter = new Shooter { Name = "Ann", Id = "0", SerialNumber = "SN-1", Weapon = "M4",
            SkillLevel = Shooter.SkillLevels.Expert, BodyPosition = Shooter.BodyPositions.Prone };
        shooter.AddTarget(ModelData.RingTarget());
        shooter.AddTarget(ModelData.SilhouetteTarget());
        // A hundred samples whose x grows 0.25 mm per sample, so every point differs and a point
        // lost or reordered would change the shots JSON compared at the end.
        Shot shot = ModelData.Shot(0, 100, i => i * 0.25f);
        shot.score = 9.5f;
        // A failure count on an ordinary, non-hit point checks that per-point fields are written
        // too.
        shot.points[3].failures = 2;
        shot.AddComment(new Comment("Coach", "133000000000000000", "Steady", new Color(0.5f, 0.25f, 1f, 1f)));
        shooter.AddShot(shot, false);
        shooter.AddShot(ModelData.Shot(1, 90, i => -i), false);
        // Added with true, so the comparison below also covers the zeroingShots list and not only
        // shots.
        shooter.AddShot(ModelData.Shot(0, 10, i => 1f), true);
        session.Shooters.Add(shooter);

        ShotFile.WriteShotFile(session);
        Session read = ShotFile.ReadShotFile(session.Path);

        // ReadShooterName takes the shooter's name from the file without the test reading the
        // whole session.
        Assert.Equal("Ann", ShotFile.ReadShooterName(session.Path));
        Assert.Equal(new[] { session.GUID, "Morning \"Range\\2\"" }, new[] { read.GUID, read.Name });
        Shooter back = read.Shooters[0];
        Assert.Equal(new object[] { "Ann", "0", "SN-1", "M4", Shooter.SkillLevels.Expert, Shooter.BodyPositions.Prone },
            new object[] { back.Name, back.Id, back.SerialNumber, back.Weapon, back.SkillLevel, back.BodyPosition });
        // ModelData fills rows 0-31 of the silhouette grid with 1, so cell [0,5] reading 1 and
        // cell [40,5] reading 0 shows the grid came back in the same orientation.
        Assert.Equal(new object[] { Target.TargetTypes.RING_TARGET, 10, 0.5f, Target.TargetTypes.SILHOUETTE_TARGET, 1, 0 },
            new object[] { back.Targets[0].Type, back.Targets[0].HighestRing, back.Targets[0].HitRingGap,
                back.Targets[1].Type, back.Targets[1].SilhouetteTarget[0, 5], back.Targets[1].SilhouetteTarget[40, 5] });
        Assert.Equal("Neutral", back.Shots[0].gradeExpertHold);
        Assert.Equal("Steady", back.Shots[0].Comments[0].Message);
        // Comparing the serialised shots and zeroingShots of the written and the read shooter
        // checks every shot and point field at once.
        SimpleJSON.JSONNode written = shooter.toJSON().mJSONNode, readBack = back.toJSON().mJSONNode;
        Assert.Equal(written["shots"].ToString() + written["zeroingShots"].ToString(), readBack["shots"].ToString() + readBack["zeroingShots"].ToString());
    }

    [Fact]
    public void ReadsALegacyXmlShotFile()
    {
        string path = Path.Combine(folder, "Range.shotfile.xml");
        File.WriteAllText(path, @"<ShotFile CreatedBy=""Expert"">
  <TargetInfo><Target Type=""Ring"" TargetName=""Ring"" TargetNumber=""1"">
    <RingGaps Unit=""inch"">Fixed</RingGaps><Caliber Unit=""mm"">5.08</Caliber><HighestRing>10</HighestRing><MinimumRing>5</MinimumRing>
    <DiameterHighestRing>1</DiameterHighestRing><HitRingGap>0.5</HitRingGap></Target></TargetInfo>
  <SessionInfo><Name>Range day</Name><Date>2019-05-04</Date><Shooter Name=""Bob"" SerialNumber=""S7"" TargetName=""Ring""/></SessionInfo>
  <Shooter ShooterIndex=""0"" Name=""Bob"" SerialNumber=""S7"">
    <Shot ShotIndex=""0"" FunctionMode=""Classic""><ShotInfo><Score X=""1"">9.5</Score><Sector>3</Sector><RingTarget>1</RingTarget>
      <StartupCounter>2</StartupCounter><TimeH>1</TimeH><TimeL>2</TimeL><Rotation>4</Rotation><AimingTime>3</AimingTime></ShotInfo>
      <Curve><Pt X=""1.5"" Y=""-2"" Failures=""1""/><Pt X=""0.5"" Y=""0.25"" sampleType=""3"" timeStamp=""0.5""/></Curve></Shot>
  </Shooter>
</ShotFile>");

        // XML numbers keep their point whatever the reader's locale.
        CultureInfo culture = CultureInfo.CurrentCulture;
        // A German culture writes 5.08 as 5,08, so a reader that parsed with the current culture
        // would misread the XML's decimal points.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        Session session = ShotFile.ReadShotFile(path);
        CultureInfo.CurrentCulture = culture;

        Assert.Equal(new[] { "Range day", "2019-05-04" }, new[] { session.Name, session.Date });
        Shooter shooter = Assert.Single(session.Shooters);
        Assert.Equal("Bob", shooter.Name);
        // 10.99 is the same score ModelData's ring target gives at the centre, so the XML's ring
        // gaps, caliber and ring values were mapped onto the same target fields.
        Assert.Equal(10.99f, shooter.Targets[0].CalculateScore(Vector2.zero), 3);
        Shot shot = Assert.Single(shooter.Shots);
        // The timestamp 258 comes from TimeH 1 and TimeL 2 as 1 × 256 + 2.
        Assert.Equal(new[] { 9.5, 1, 258, 3, 1.5 }, new[] { shot.score, shot.hit, shot.timeStamp, shot.aimingTime, shot.points[0].X });
        // GetHitPoint is the second point, the one marked sampleType 3.
        Assert.Equal(new[] { 1, 3 }, new[] { shot.points[0].failures, shot.GetHitPoint().sampleType });
    }

    [Fact]
    public void AFileThatCannotBeReadGivesNoSession()
    {
        string path = Path.Combine(folder, "Broken.Ann.shotfile.json");
        // The JSON stops in the middle of an object, so it cannot be parsed.
        File.WriteAllText(path, "{\"name\":\"Broken\",\"shooters\":[{\"name\":");

        Assert.Null(ShotFile.ReadShotFile(path));
    }
}
