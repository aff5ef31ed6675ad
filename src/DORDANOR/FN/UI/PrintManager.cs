/*
 * Singleton that turns laid-out print pages into a PDF in a folder under the user's Documents.
 * PrintSession hands a request to a PrintSessionUI, which builds each page and calls CapturePage
 * to render it through an off-screen camera into a texture. That UI then passes the collected
 * textures to SavePDF, which writes one letter-size page per texture, shows a popup with the saved
 * path and can open the file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

using Assets.Source.GameObjects;
using DORDANOR.Art.UI;
using DORDANOR.Utilities.Singletons;
using I2.Loc;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using UnityEngine;
using UnityEngine.Events;

namespace DORDANOR.FN.UI
{
    public class PrintManager : MonoBehaviourSingleton<PrintManager>
    {
        protected PrintManager() { }

        public string PrintDirectory
        {
            get
            {
                // Built with backslashes, giving a Windows-style path; Awake creates the folder if
                // it is missing.
                return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "\\FN\\Expert\\PDF\\";
            }
        }

        [SerializeField] private Camera printCamera;
        [SerializeField] private bool openOnSave;
        [SerializeField] private PrintSessionUI printSession;
        private RenderTexture printRenderTexture;

        private UIPopupAlert fileSavedPopup;

        protected override void Awake()
        {
            base.Awake();

            // pre-setup print camera
            if (printCamera != null)
            {
                // Disabled so the camera only draws when CapturePage calls Render.
                printCamera.enabled = false;
                // 2550 by 3300 pixels is 8.5 by 11 inches at 300 pixels per inch, matching the
                // page size set in SavePDF.
                printRenderTexture = new RenderTexture(2550, 3300, 24);
                printRenderTexture.autoGenerateMips = false;
                printCamera.targetTexture = printRenderTexture;
            }

            // create print pdf directory
            if (!Directory.Exists(PrintDirectory))
            {
                Directory.CreateDirectory(PrintDirectory);
            }
        }

        public void PrintSession(SessionViewerUI sessionViewer, string filename, bool printSessionOverview, bool printSessionDetails, bool printSessionComments, List<Shot> printShotDetails)
        {
            // Nothing is printed without a page layout or a viewer, or when none of the four
            // options asks for content; a null or empty shot list counts as not asking.
            if (printSession == null
                || sessionViewer == null
                || (!printSessionOverview && !printSessionDetails && !printSessionComments && (printShotDetails == null || printShotDetails.Count == 0)))
            {
                return;
            }
            printSession.Print(sessionViewer, filename, printSessionOverview, printSessionDetails, printSessionComments, printShotDetails);
        }

        public Texture2D CapturePage()
        {
            if (printCamera == null || printRenderTexture == null)
            {
                return null;
            }

            printCamera.Render();
            // The active render texture is saved and restored so ReadPixels reads from the print
            // texture without changing what the rest of the frame renders to.
            RenderTexture previousRenderTexture = RenderTexture.active;
            // Each call allocates a new texture, which the caller keeps in its page list.
            Texture2D texture = new Texture2D(printRenderTexture.width, printRenderTexture.height, TextureFormat.RGB24, false, false);
            RenderTexture.active = printRenderTexture;
            texture.ReadPixels(new Rect(0, 0, printRenderTexture.width, printRenderTexture.height), 0, 0);
            texture.Apply();
            RenderTexture.active = previousRenderTexture;

            return texture;
        }

        public void SavePDF(string filename, List<Texture2D> pageTextures)
        {
            if (pageTextures == null || pageTextures.Count == 0)
            {
                return;
            }
            if (string.IsNullOrEmpty(filename))
            {
                filename = string.Format("{0:yyyy-MM-dd_HH-mm-ss-}", DateTime.Now);
            }

            char[] invalidFilenameChars = Path.GetInvalidFileNameChars();
            // Every character that is not allowed in a file name becomes a dot, so "a/b" is saved
            // as "a.b.pdf".
            foreach (var ch in invalidFilenameChars)
            {
                filename = filename.Replace(ch, '.');
            }
            string path = PrintDirectory + filename + ".pdf";

            // The popup is requested before the document is built and saved.
            OpenFileSavedPopup(path);

            PdfDocument document = new PdfDocument();
            for (int i = 0; i < pageTextures.Count; ++i)
            {
                PdfPage page = document.AddPage();
                page.Width = XUnit.FromInch(8.5);
                page.Height = XUnit.FromInch(11);
                page.TrimMargins.Top = 5;
                page.TrimMargins.Bottom = 5;
                page.TrimMargins.Left = 5;
                page.TrimMargins.Right = 5;

                XGraphics graphics = XGraphics.FromPdfPage(page);
                
                // Each texture is encoded as JPEG and stretched over the whole page, 612 by 792
                // points.
                MemoryStream stream = new MemoryStream(ImageConversion.EncodeToJPG(pageTextures[i]));
                graphics.DrawImage(XImage.FromStream(stream), 0, 0, page.Width.Point, page.Height.Point);
            }

            document.Save(path);
            document.Close();

            if (openOnSave)
            {
                Process.Start(path);
            }
        }

        private void OpenFileSavedPopup(string filePath)
        {
            // An alert from an earlier save that is still open is closed first, so only one is
            // shown.
            if (fileSavedPopup != null)
            {
                UIPopupManager.Instance.Close(fileSavedPopup, UIPopupWindow.Animation.Undefined);
            }

            fileSavedPopup = UIPopupManager.Instance.Request("Alert", true) as UIPopupAlert;
            if (fileSavedPopup == null)
            {
                return;
            }
            fileSavedPopup.window.headerLabel = ScriptLocalization.ScriptAccess.SAVE_FILE;
            fileSavedPopup.message = ScriptLocalization.ScriptAccess.FILE_SAVED_TO + " : " + filePath;
            fileSavedPopup.window.rightButtonLabel = ScriptLocalization.ScriptAccess.OK;
            fileSavedPopup.window.leftButtonLabel = string.Empty;
            // Cleared on close so a later save does not try to close a popup that is already gone.
            fileSavedPopup.window.onClose.AddListener(delegate
            {
                fileSavedPopup = null;
            });
            UIPopupManager.Instance.Open(fileSavedPopup, false, UIPopupWindow.Animation.Undefined);
        }
    }
}
