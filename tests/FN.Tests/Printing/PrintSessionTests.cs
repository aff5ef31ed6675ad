using System;
using System.IO;
using System.Linq;
using Assets.Source.Data;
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
/// Printing from the player's start: a saved session of five shots, one with a comment, opened
/// from the previous sessions screen and printed from the viewer's print button into
/// &lt;Documents&gt;/FN/Expert/PDF, one page for the overview, one for the shot table, one for the
/// comments and one for every two shot details.
/// </summary>
public class PrintSessionTests : StartedPlayerTest
{
	private readonly SessionViewerUI viewer;

	public PrintSessionTests()
	{
		foreach (string pdf in Directory.GetFiles(PrintManager.Instance.PrintDirectory))
			File.Delete(pdf);
		string saved = SaveSession();
		StartWithSensor();
		Widget<Button>(MainMenu, "previousSessionButton").onClick.Invoke();
		PreviousSessionScreenUI previous = UI.GetComponentInChildren<PreviousSessionScreenUI>(true);
		PreviousSessionEntry Listed() => Widget<RectTransform>(previous, "localSessionsContainer")
			.GetComponentsInChildren<PreviousSessionEntry>().FirstOrDefault(entry => entry.FileName == "Drill");
		RunUntil(() => previous.IsOpen && Listed() != null);
		Listed().button.onClick.Invoke();
		Widget<Button>(previous, "openSelectedButton").onClick.Invoke();
		viewer = UI.GetComponentInChildren<TrainingSessionScreenUI>(true).GetComponentsInChildren<SessionViewerUI>(true).First();
		RunUntil(() => viewer.CurrentSession != null);
		// The session is in the viewer now; its file is not needed any more.
		File.Delete(saved);
	}

	/// <summary>Writes the session with the program's shot file writer where the previous sessions screen looks.</summary>
	private static string SaveSession()
	{
		string folder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "\\FN\\Expert\\Sessions\\";
		Directory.CreateDirectory(folder);
		Session session = new Session { Name = "Drill", Path = folder + "Drill.Ann.shotfile.json" };
		Shooter shooter = new Shooter { Name = "Ann", Id = "0", SerialNumber = "SN-1" };
		shooter.AddTarget(ModelData.RingTarget());
		for (int number = 0; number < 5; number++)
			shooter.AddShot(ModelData.Shot(number, 100, i => number - i * 0.01f), false);
		shooter.Shots[1].AddComment(new Comment("Coach", "133000000000000000", "Steady", Color.red));
		session.Shooters.Add(shooter);
		ShotFile.WriteShotFile(session);
		return session.Path;
	}

	private PopupPrintSession OpenPrintPopup()
	{
		Widget<Button>(viewer, "printSessionButtons").onClick.Invoke();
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

	/// <summary>Prints with the choices and runs until the PDF is written; answers the file-saved alert's text.</summary>
	private string Print(string name, bool overview, bool details, bool comments, int shotDetails)
	{
		PopupPrintSession popup = OpenPrintPopup();
		Choose(popup, name, overview, details, comments, shotDetails);
		popup.window.rightButton.onClick.Invoke();
		RunUntil(() => SavedAlert() != null && !Printer.IsOpen, 60f);
		UIPopupAlert saved = SavedAlert();
		string message = saved.message;
		saved.window.rightButton.onClick.Invoke();
		RunUntil(() => !UIPopupManager.Instance.activePopups.Any());
		return message;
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
		Widget<Toggle>(viewer, "multiSelectToggles").isOn = true;
		foreach (SessionTimelineEntryUI entry in viewer.GetComponentsInChildren<SessionTimelineEntryUI>().Take(3))
			entry.GetComponent<Button>().onClick.Invoke();
		Print("SelectedShots", false, false, false, 2);
		Print("Everything", true, true, true, 1);

		Assert.Equal(ScriptLocalization.ScriptAccess.FILE_SAVED_TO + " : " + Pdf("Overview"), message);
		PdfPage page = PdfReader.Open(Pdf("Everything"), PdfDocumentOpenMode.Import).Pages[0];
		Assert.Equal(new[] { 612.0, 792.0 }, new[] { page.TrimBox.Width, page.TrimBox.Height });
		Assert.Equal(new[] { 1, 1, 1, 3, 2, 6 },
			new[] { "Overview", "Details", "Comments", "AllShots", "SelectedShots", "Everything" }.Select(Pages));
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
