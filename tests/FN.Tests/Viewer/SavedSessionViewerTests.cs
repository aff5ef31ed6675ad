/*
 * Opens saved three-shot sessions in the viewer and drives each of its parts, from the session
 * dropdown, target, shot selection and replay to grading, comments, details, statistics and table
 * units. Expected values are derived from hits at x = 10, -20 and 40 mm, y = 5 mm; target
 * positions are millimetres divided by 25.4.
 */
using System.Linq;
using Assets.Source.GameObjects;
using DORDANOR.Art.UI;
using DORDANOR.FN.UI;
using DORDANOR.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The viewer's jobs on saved sessions of three shots (hits at x = 10, -20, 40 mm, y = 5 mm).</summary>
public class SavedSessionViewerTests : ViewerTest
{
	/// <summary>
	/// Finds the timeline row whose shotText reads the 0-based shot number plus one, since rows are
	/// labelled from 1; First throws if no row matches.
	/// </summary>
	private static SessionTimelineEntryUI Entry(int shotNumber)
	{
		return Part<SessionTimelineUI>().GetComponentsInChildren<SessionTimelineEntryUI>().First(entry => Widget<Text>(entry, "shotText").text == (shotNumber + 1).ToString());
	}

	/// <summary>Clicks the shot's row of the timeline.</summary>
	private static void Click(int shotNumber)
	{
		Entry(shotNumber).GetComponent<Button>().onClick.Invoke();
		EngineLoop.RunFrames(1);
	}

	[Fact]
	public void TheSessionDropdownListsTheSessionsAndShowsTheChosenOne()
	{
		Session[] sessions = OpenSaved("Range", "Dusk");
		UIDropdown dropdown = Widget<UIDropdown>(Viewer, "sessionDropdown");

		// Each item reads shooter name, a dash, then session name, in the order the sessions were
		// opened.
		Assert.Equal(new[] { "Ann - Range", "Ann - Dusk" }, dropdown.Items.Select(item => item.Text));
		Assert.Equal("2", Widget<Text>(Viewer, "sessionCountText").text);
		// Selecting item 1 makes the second opened session current and fills the details panel
		// with its name.
		dropdown.SelectItem(1);
		Assert.Same(sessions[1], Viewer.CurrentSession);
		Assert.Equal("Dusk", Widget<Text>(Part<SessionDataUI>(), "sessionNameText").text);
	}

	[Fact]
	public void TheTargetShowsEveryShotAndTheirGroupCentre()
	{
		OpenSaved();
		TargetUI target = Part<TargetUI>();

		PreviousHitUI[] hits = target.GetComponentsInChildren<PreviousHitUI>();
		// Each hit sits at its millimetres divided by 25.4; for example, 10 mm gives about 0.3937.
		Assert.Equal(new[] { 10f, -20f, 40f }.Select(x => x / 25.4f), hits.Select(hit => hit.transform.localPosition.x));
		RectTransform centre = Widget<RectTransform>(target, "groupCOG");
		Assert.True(centre.gameObject.activeSelf);
		// The group centre is the mean of the hits: x = (10 - 20 + 40) / 3 = 10 mm, y = 5 mm,
		// compared to 4 decimals.
		Assert.Equal(10f / 25.4f, centre.localPosition.x, 4);
		Assert.Equal(5f / 25.4f, centre.localPosition.y, 4);
	}

	[Fact]
	public void ShotsAreSelectedByClickNextPreviousAndSeveralAtOnce()
	{
		Shot[] shots = OpenSaved()[0].Shooters[0].Shots.ToArray();
		SessionTimelineUI timeline = Part<SessionTimelineUI>();

		Click(1);
		Assert.Same(shots[1], Viewer.ActiveShot);
		Widget<Button>(timeline, "nextShotButtons").onClick.Invoke();
		Assert.Same(shots[2], Viewer.ActiveShot);
		Widget<Button>(timeline, "previousShotButtons").onClick.Invoke();
		Assert.Same(shots[1], Viewer.ActiveShot);

		Widget<Toggle>(timeline, "multiSelectToggles").isOn = true;
		Click(0);
		// In multi-select the clicked shot is added after the already active one, keeping
		// selection order.
		Assert.Equal(new[] { shots[1], shots[0] }, Viewer.SelectedShots);
		// The centre moves to the selected pair's mean, (-20 + 10) / 2 = -5 mm.
		Assert.Equal(-5f / 25.4f, Widget<RectTransform>(Part<TargetUI>(), "groupCOG").localPosition.x, 4);
	}

	[Fact]
	public void ASelectedShotReplaysToItsEnd()
	{
		OpenSaved();
		ShotViewerUI shotViewer = Part<ShotViewerUI>();
		Slider slider = Widget<Slider>(shotViewer, "timelineSlider");
		Toggle playback = Widget<Toggle>(shotViewer, "playbackToggle");

		Click(0);
		Assert.True(playback.isOn);
		EngineLoop.RunFrames(5);
		// After five frames the slider is partway, neither at its start nor its end.
		Assert.InRange(slider.value, 0.01f, 0.99f);
		RunUntil(() => !playback.isOn, 5f);
		// Playback turns itself off when the slider reaches 1.
		Assert.Equal(1f, slider.value);
	}

	[Fact]
	public void TheViewDropdownSwitchesBetweenTargetRtAndXYtViews()
	{
		OpenSaved();
		ShotViewerUI shotViewer = Part<ShotViewerUI>();
		UIDropdown views = Widget<UIDropdown>(shotViewer, "viewDropdown");
		Click(0);

		views.SelectItem(1);
		// Item 1 shows only the Rt view; each view is a separate object toggled active.
		Assert.Equal(new[] { false, true, false }, new Component[] { Part<ShotTargetViewUI>(), Part<ShotRtViewUI>(), Part<ShotXYtViewUI>() }.Select(view => view.gameObject.activeSelf));
		Assert.Equal(100, Widget<ShotTraceUI>(Part<ShotRtViewUI>(), "rShotTrace").GetPointCount());
		views.SelectItem(0);
		Assert.True(Part<ShotTargetViewUI>().gameObject.activeSelf);
		Assert.False(Part<ShotRtViewUI>().gameObject.activeSelf);
	}

	[Fact]
	public void TheXYtViewPlotsBothAxesWithTheirAimBands()
	{
		OpenSaved();
		Widget<UIDropdown>(Part<ShotViewerUI>(), "viewDropdown").SelectItem(2);
		ShotXYtViewUI plot = Part<ShotXYtViewUI>();

		Click(0);

		Assert.Equal(100, Widget<ShotTraceUI>(plot, "xShotTrace").GetPointCount());
		Assert.Equal(100, Widget<ShotTraceUI>(plot, "yShotTrace").GetPointCount());
		RectTransform xBand = Widget<RectTransform>(plot, "xAimPanel"), yBand = Widget<RectTransform>(plot, "yAimPanel");
		Assert.True(xBand.gameObject.activeSelf && yBand.gameObject.activeSelf);
		// Every sample sits at y = 5 mm, and the y aim band is expected to have zero height.
		Assert.Equal(0f, yBand.sizeDelta.y, 4);
	}

	[Fact]
	public void TheTimelineNumbersTheShotsAndBadgesTheirComments()
	{
		Session session = OpenSaved()[0];
		Shot shot = session.Shooters[0].Shots[0];
		Assert.Equal(new[] { "1", "2", "3" }, Part<SessionTimelineUI>().GetComponentsInChildren<SessionTimelineEntryUI>().Select(entry => Widget<Text>(entry, "shotText").text));

		session.AddShotComment(shot, new Comment("Coach", "0", "Steady", Comment.Colors[1]));
		// A shot's first comment shows the badge with count 1 and that comment's colour.
		Assert.True(Widget<Transform>(Entry(0), "commentBadge").gameObject.activeSelf);
		Assert.Equal("1", Widget<Text>(Entry(0), "commentCountText").text);
		Assert.Equal(Comment.Colors[1], Widget<Image>(Entry(0), "commentColorImage").color);
		session.AddShotComment(shot, new Comment("Coach", "0", "Breathe", Comment.Colors[2]));
		Assert.Equal("2", Widget<Text>(Entry(0), "commentCountText").text);
		// With two comments of different colours the badge falls back to Comment.DefaultColor.
		Assert.Equal(Comment.DefaultColor, Widget<Image>(Entry(0), "commentColorImage").color);
		Assert.False(Widget<Transform>(Entry(1), "commentBadge").gameObject.activeSelf);
	}

	[Fact]
	public void QuickGradingGradesTheSelectedShotForTheShootersSkillForTwoSeconds()
	{
		Session session = OpenSaved()[0];
		// The skill dropdown writes the chosen level to the session's shooter, which quick grading
		// then uses.
		Widget<UIDropdown>(Viewer, "skillDropdown").SelectItemByUUID("Expert");
		Assert.Equal(Shooter.SkillLevels.Expert, session.Shooters[0].SkillLevel);
		QuickGradingUI grading = Part<QuickGradingUI>();

		Click(0);

		Assert.True(grading.IsOpen);
		// The expected grades come from GradingManager for the same shot and level; each is mapped
		// to the badge colour its container should show.
		GradingManager.GradeInfo expected = GradingManager.GradeShot(session.Shooters[0].Shots[0], Shooter.SkillLevels.Expert);
		Assert.Equal(new[] { expected.HoldGrade, expected.AimGrade, expected.TriggerGrade }.Select(GradeColor),
			new[] { "holdGradeContainer", "aimGradeContainer", "triggerGradeContainer" }.Select(container => Widget<Image>(Widget<RectTransform>(grading, container), "colorImage").color));
		// The grading panel closes on its own; the name gives two seconds and the wait allows
		// three.
		RunUntil(() => !grading.IsOpen, 3f);
	}

	/// <summary>The badge colours a GradeEntryUI has by default.</summary>
	private static Color GradeColor(GradeEntryUI.Grade grade)
	{
		// Indexes by the enum's integer value, so the grades' order must match green, yellow, red,
		// gray.
		return new[] { Color.green, Color.yellow, Color.red, Color.gray }[(int)grade];
	}

	[Fact]
	public void ACommentIsAddedToTheActiveShotAndDeleted()
	{
		Shot shot = OpenSaved()[0].Shooters[0].Shots[0];
		Click(0);
		// The active-shot tab and its comments toggle are turned on so the comments panel is shown
		// before its button is used.
		Widget<Toggle>(Viewer, "activeShotToggle").isOn = true;
		Widget<Toggle>(Part<ActiveShotDataPanelUI>(), "commentsToggle").isOn = true;
		ShotCommentsUI comments = Widget<ShotCommentsUI>(Viewer, "shotComments");

		Widget<Button>(comments, "newCommentButton").onClick.Invoke();
		PopupNewShotFeedback popup = OpenPopup<PopupNewShotFeedback>();
		Widget<InputField>(popup, "authorInput").text = "Coach";
		// Quick feedback item 1 supplies the Good hold text asserted below.
		Widget<UIDropdown>(popup, "quickFeedbackDropdown").SelectItem(1);
		Widget<InputField>(popup, "additionalFeedbackInput").text = "Breathe out";
		Widget<CommentColorCodeDropdown>(popup, "colorCodeDropdown").Dropdown.SelectItem(2);
		popup.window.rightButton.onClick.Invoke();

		Comment comment = Assert.Single(shot.Comments);
		// The message joins the quick feedback and the additional text with a blank line between
		// them.
		Assert.Equal(new[] { "Coach", "Good hold\n\nBreathe out" }, new[] { comment.Author, comment.Message });
		Assert.Equal(Comment.Colors[2], comment.Color);
		CommentEntryUI entry = comments.GetComponentInChildren<CommentEntryUI>();
		Assert.Equal(comment.Message, Widget<Text>(entry, "messageText").text);
		Widget<Button>(entry, "deleteButton").onClick.Invoke();
		Assert.Empty(shot.Comments);
	}

	[Fact]
	public void TheSessionDetailsAreEditedThroughTheirPopup()
	{
		Session session = OpenSaved()[0];
		SessionDataUI details = Part<SessionDataUI>();

		Widget<Button>(details, "editButton").onClick.Invoke();
		PopupSessionDetails popup = OpenPopup<PopupSessionDetails>();
		Widget<InputField>(popup, "sessionNameInput").text = "Morning";
		Assert.Equal("CANCEL", popup.window.leftButtonLabel);
		popup.window.leftButton.onClick.Invoke();
		RunUntil(() => UIPopupManager.Instance.activePopups.Count == 0);
		// Cancelling discards the typed name: the session keeps Range.
		Assert.Equal("Range", session.Name);

		Widget<Button>(details, "editButton").onClick.Invoke();
		popup = OpenPopup<PopupSessionDetails>();
		Assert.Equal("Range", Widget<InputField>(popup, "sessionNameInput").text);
		Widget<InputField>(popup, "sessionNameInput").text = "Morning";
		Widget<InputField>(popup, "shooterNameInput").text = "Bob";
		Widget<InputField>(popup, "weaponNameInput").text = "M16";
		// The confirm button must be visible and interactable with all three fields filled.
		Assert.True(popup.window.rightButton.gameObject.activeInHierarchy && popup.window.rightButton.interactable);
		popup.window.rightButton.onClick.Invoke();

		Assert.Equal(new[] { "Morning", "Bob", "M16" }, new[] { session.Name, session.Shooters[0].Name, session.Shooters[0].Weapon });
		Assert.Equal(new[] { "Morning", "Bob", "M16" }, new[] { "sessionNameText", "shooterNameText", "weaponText" }.Select(text => Widget<Text>(details, text).text));
		Assert.Equal("Bob - Morning", Widget<UIDropdown>(Viewer, "sessionDropdown").Items[0].Text);
	}

	[Fact]
	public void TheStatisticsCountTheShotsAndTheirScores()
	{
		Shot[] shots = OpenSaved()[0].Shooters[0].Shots.ToArray();
		Widget<Toggle>(Viewer, "allShotsToggle").isOn = true;
		SessionShotOverviewUI overview = Part<SessionShotOverviewUI>();

		Assert.Equal("3", Widget<Text>(overview, "totalShotsText").text);
		// The total is the sum of Shot.GetScore over the three shots.
		Assert.Equal(shots.Sum(shot => Shot.GetScore(shot)).ToString(), Widget<Text>(overview, "totalScoreText").text);
		string[] labels = Widget<Transform>(overview, "shotDistributionScoreContainer").GetComponentsInChildren<Text>().Select(text => text.text).ToArray();
		string[] counts = Widget<Transform>(overview, "shotDistributionCountContainer").GetComponentsInChildren<Text>().Select(text => text.text).ToArray();
		Assert.Equal(new[] { "MISS", "5", "6", "7", "8", "9", "10" }, labels);
		// Each bucket counts shots whose floored score matches its label; the MISS bucket counts
		// floors of 0.
		Assert.Equal(new[] { "0", "5", "6", "7", "8", "9", "10" }.Select(label => shots.Count(shot => Mathf.FloorToInt(shot.score).ToString() == label).ToString()), counts);
	}

	[Fact]
	public void TheShotDataTableShowsHitsInMillimetresOrInches()
	{
		OpenSaved();
		// The first opening expects millimetres with one decimal.
		Assert.Equal(new[] { "10.0mm", "-20.0mm", "40.0mm" }, HitColumn());

		// Training is exited before the unit is changed in Settings, and the sessions are reopened
		// so the table uses the new unit.
		TrainingSessionManager.Instance.ExitTraining();
		Widget<UIDropdown>(Settings, "shotSummaryUnitOfMeasureDropdown").SelectItemByUUID("in");
		OpenSaved();

		// Inches round to one decimal: 10 / 25.4 = 0.39 gives 0.4, -20 / 25.4 = -0.79 gives -0.8,
		// and 40 / 25.4 = 1.57 gives 1.6.
		Assert.Equal(new[] { "0.4in", "-0.8in", "1.6in" }, HitColumn());
		// The group diameter here is the x spread, 40 - (-20) = 60 mm, which is 2.36 in, shown as
		// 2.4in.
		Assert.Equal("2.4in", Widget<Text>(Part<SessionShotOverviewUI>(), "groupDIAText").text);

		TrainingSessionManager.Instance.ExitTraining();
		Widget<UIDropdown>(Settings, "shotSummaryUnitOfMeasureDropdown").SelectItemByUUID("mm");
		OpenSaved();
		Assert.Equal(new[] { "10.0mm", "-20.0mm", "40.0mm" }, HitColumn());
		Assert.Equal("60.0mm", Widget<Text>(Part<SessionShotOverviewUI>(), "groupDIAText").text);
	}

	/// <summary>The x column of the shot data table, shown from the all-shots tab's details.</summary>
	private static string[] HitColumn()
	{
		// Turning on the all-shots tab and its details toggle shows the table before its rows are
		// read.
		Widget<Toggle>(Viewer, "allShotsToggle").isOn = true;
		Widget<Toggle>(Part<AllShotsDataPanelUI>(), "detailsToggle").isOn = true;
		return Part<ShotDataTableUI>().GetComponentsInChildren<ShotDataUI>().Select(row => Widget<Text>(row, "hitXText").text).ToArray();
	}
}
