using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Source.GameObjects;
using DORDANOR.Art.UI;
using DORDANOR.FN.UI;
using DORDANOR.UI;
using I2.Loc;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Printing from the player's start: a saved session of three shots opened from the previous
/// sessions screen, a comment added to its second shot, printed from the viewer's print button into
/// &lt;Documents&gt;/FN/Expert/PDF: one page for the overview, one for the shot table, one for the
/// comments and one for every two shot details; grown to 200 commented shots, the shot table and the
/// comments each over the pages their rows need.
/// </summary>
public class PrintSessionTests : ViewerTest
{
	public PrintSessionTests()
	{
		foreach (string pdf in Directory.GetFiles(PrintManager.Instance.PrintDirectory))
			File.Delete(pdf);
		OpenSaved("Drill");
		Viewer.CurrentSession.AddShotComment(Viewer.CurrentShooter.Shots[1], new Comment("Coach", "133000000000000000", "Steady", Color.red));
	}

	private PopupPrintSession OpenPrintPopup()
	{
		Widget<Button>(Viewer, "printSessionButtons").onClick.Invoke();
		return OpenPopup<PopupPrintSession>();
	}

	/// <summary>Makes the choices in the popup as the user does: the name typed, the toggles, the shot details item (0 none, 1 all, 2 selected).</summary>
	private static void Choose(PopupPrintSession popup, string name, bool overview, bool details, bool comments, int shotDetails)
	{
		Widget<InputField>(popup, "fileNameInputField").text = name;
		Widget<Toggle>(popup, "sessionOverviewToggle").isOn = overview;
		Widget<Toggle>(popup, "sessionDetailsToggle").isOn = details;
		Widget<Toggle>(popup, "sessionCommentsToggle").isOn = comments;
		Widget<UIDropdown>(popup, "shotDetailsDropdown").SelectItem(shotDetails, true);
	}

	private static PrintSessionUI Printer => PrintManager.Instance.GetComponentInChildren<PrintSessionUI>(true);

	/// <summary>The file-saved alert, once SavePDF has opened it.</summary>
	private static UIPopupAlert SavedAlert()
	{
		return UIPopupManager.Instance.activePopups.OfType<UIPopupAlert>()
			.FirstOrDefault(alert => alert.message.StartsWith(ScriptLocalization.ScriptAccess.FILE_SAVED_TO));
	}

	/// <summary>Prints with the choices and runs until the PDF is written, calling between frames what is given; answers the file-saved alert's text.</summary>
	private string Print(string name, bool overview, bool details, bool comments, int shotDetails, Action betweenFrames = null)
	{
		PopupPrintSession popup = OpenPrintPopup();
		Choose(popup, name, overview, details, comments, shotDetails);
		popup.window.rightButton.onClick.Invoke();
		RunUntil(() => { betweenFrames?.Invoke(); return SavedAlert() != null && !Printer.IsOpen; }, 60f);
		UIPopupAlert saved = SavedAlert();
		string message = saved.message;
		saved.window.rightButton.onClick.Invoke();
		RunUntil(() => !UIPopupManager.Instance.activePopups.Any());
		return message;
	}

	/// <summary>Prints the shot table or the comments and answers, for each capture, the shot numbers of the table's rows then shown.</summary>
	private List<int[]> PrintedRows<T>(string name, bool details, bool comments) where T : Component
	{
		var shown = new SortedDictionary<int, int[]>();
		Print(name, false, details, comments, 0, () =>
		{
			int[] rows = Printer.GetComponentsInChildren<T>().Select(row => int.Parse(Widget<Text>(row, "shotNumberText").text)).ToArray();
			if (rows.Length > 0)
				shown[Printer.PageTextures.Count] = rows;
		});
		return shown.Values.ToList();
	}

	private static string Pdf(string name)
	{
		return PrintManager.Instance.PrintDirectory + name + ".pdf";
	}

	private static int Pages(string name)
	{
		return PdfReader.Open(Pdf(name), PdfDocumentOpenMode.Import).PageCount;
	}

	[Fact]
	public void EachChoiceOfThePopupPrintsItsPagesIntoThePdfFolder()
	{
		string message = Print("Overview", true, false, false, 0);
		Print("Details", false, true, false, 0);
		Print("Comments", false, false, true, 0);
		Print("AllShots", false, false, false, 1);
		Widget<Toggle>(Viewer, "multiSelectToggles").isOn = true;
		Viewer.GetComponentsInChildren<SessionTimelineEntryUI>().First().GetComponent<Button>().onClick.Invoke();
		Print("SelectedShots", false, false, false, 2);
		Print("Everything", true, true, true, 1);

		Assert.Equal(ScriptLocalization.ScriptAccess.FILE_SAVED_TO + " : " + Pdf("Overview"), message);
		PdfPage page = PdfReader.Open(Pdf("Everything"), PdfDocumentOpenMode.Import).Pages[0];
		Assert.Equal(new[] { 612.0, 792.0 }, new[] { page.TrimBox.Width, page.TrimBox.Height });
		Assert.Equal(new[] { 1, 1, 1, 2, 1, 5 },
			new[] { "Overview", "Details", "Comments", "AllShots", "SelectedShots", "Everything" }.Select(Pages));

		// Filed as the live loop files shots, each with a comment: rows 42 high start on a body 3300 high 79 at a time.
		for (int number = 3; number < 200; number++)
		{
			Shot shot = ModelData.Shot(number, 2, i => 0f);
			Viewer.CurrentShooter.AddShot(shot, false);
			Viewer.CurrentSession.AddShot(shot);
		}
		foreach (Shot shot in Viewer.CurrentShooter.Shots.Where(shot => shot.Comments.Count == 0))
			Viewer.CurrentSession.AddShotComment(shot, new Comment("Coach", "133000000000000000", "Steady", Color.red));
		int[][] pages = { Enumerable.Range(1, 79).ToArray(), Enumerable.Range(80, 79).ToArray(), Enumerable.Range(159, 42).ToArray() };
		Assert.Equal(pages, PrintedRows<ShotDataUI>("LongDetails", true, false));
		Assert.Equal(pages, PrintedRows<ShotCommentsUI>("LongComments", false, true));
		Assert.Equal(new[] { 3, 3 }, new[] { "LongDetails", "LongComments" }.Select(Pages));
	}

	[Fact]
	public void TheViewerNamesThePdfAfterShooterAndSessionAndAnExistingOneIsReplacedOnlyWhenConfirmed()
	{
		PopupPrintSession popup = OpenPrintPopup();
		Assert.Equal("Ann - Drill", popup.Filename);
		popup.window.leftButton.onClick.Invoke();
		Print("Ann - Drill", true, false, false, 0);

		popup = OpenPrintPopup();
		Choose(popup, "Ann - Drill", true, true, false, 0);
		popup.window.rightButton.onClick.Invoke();
		UIPopupAlert replace = OpenPopup<UIPopupAlert>();
		Assert.Equal(ScriptLocalization.ScriptAccess.FILE_WITH_NAME_ALREADY_EXISTS, replace.message);
		Assert.Equal(1, Pages("Ann - Drill"));

		replace.window.rightButton.onClick.Invoke();
		RunUntil(() => SavedAlert() != null && !Printer.IsOpen, 60f);
		Assert.Equal(2, Pages("Ann - Drill"));
	}

	[Fact]
	public void NothingChosenDisablesPrintingAndWritesNoFile()
	{
		PopupPrintSession popup = OpenPrintPopup();
		Choose(popup, "Nothing", false, false, false, 0);

		Assert.False(popup.window.rightButton.interactable);
		popup.window.rightButton.onClick.Invoke();
		EngineLoop.RunFrames(5);
		Assert.False(Printer.IsOpen);
		Assert.Empty(Directory.GetFiles(PrintManager.Instance.PrintDirectory));
		Assert.Empty(UIPopupManager.Instance.activePopups.OfType<UIPopupAlert>());
	}
}
