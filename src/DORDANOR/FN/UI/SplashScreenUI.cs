/*
 * Shows the game window as a borderless, always-on-top splash of a fixed size, then hands it back
 * as a normal maximized window with the main menu open. OnOpened takes the active window handle,
 * strips its frame, shrinks and centers it, and points the UI canvas scaler at the splash size
 * after saving the previous target. A coroutine run on the shared CoroutineManager fills the
 * progress image over splashDisplayDuration. It then restores the window style and the saved
 * scaler target before asking UIManager for the main menu. The handle and saved resolution are the
 * state carried from OnOpened into that coroutine.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using DORDANOR.UI;
using DORDANOR.Utilities.Coroutines;
using DORDANOR.Utilities.Singletons;
using UnityEngine;
using UnityEngine.UI;
using static DORDANOR.FN.UI.UIManager;

namespace DORDANOR.FN.UI
{
    public class SplashScreenUI : UIComponent
    {
        [SerializeField]
        private int width = 540;
        [SerializeField]
        private int height = 400;
        [SerializeField]
        private float splashDisplayDuration = 3f;
        [SerializeField]
        private Image splashProgressImage;

        /// <summary>
        /// Set in OnOpened and reused by the coroutine and OnApplicationQuit, so those calls act on
        /// whatever window was active when the splash opened.
        /// </summary>
        private IntPtr window;
        private Vector2 canvasScalerTargetResolution;

        /// <summary>
        /// Win32 style index and style bits passed to SetWindow below.
        /// </summary>
        private const int GWL_STYLE = -16;
        private const UInt32 WS_POPUP = 0x80000000;
        private const UInt32 WS_VISIBLE = 0x10000000;
        private const UInt32 WS_OVERLAPPED = 0x00000000;
        private const UInt32 WS_CAPTION = 0xC00000;
        private const UInt32 WS_SYSMENU = 0x00080000;
        private const UInt32 WS_MAXIMIZEBOX = 0x00010000;
        private const UInt32 WS_MINIMIZEBOX = 0x00020000;
        private const UInt32 WS_THICKFRAME = 0x00040000;

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr GetActiveWindow();

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool SetWindowPos(IntPtr hwnd, int hWndInsertAfter, int x, int Y, int cx, int cy, int wFlags);

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr SetWindowLongPtr(IntPtr hwnd, int _nIndex, uint dwNewLong);
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr SetWindowLong(IntPtr hwnd, int _nIndex, uint dwNewLong);

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool ShowWindow(IntPtr hwnd, int nCmdShow);

        private void OnApplicationQuit()
        {
            // Scales the logical splash size to physical pixels, taking 96 DPI as 1.0 when Unity
            // reports no DPI. At 144 DPI the ratio is 1.5, so 540x400 becomes 810x600. On a
            // 1920-wide screen the left edge is then 960 - 405 = 555.
            float dpiR = ((Screen.dpi == 0) ? 96f : Screen.dpi) / 96f;
            // An insert-after value of -1 is HWND_TOPMOST, which puts the window back on top at
            // the centered splash size.
            SetWindowPos(window, -1, (int)(Screen.currentResolution.width / 2 - (width * dpiR / 2f)),
                         (int)(Screen.currentResolution.height / 2 - (height * dpiR / 2f)), (int)(width * dpiR), (int)(height * dpiR), 0);
        }

        protected override void OnInitialized()
        {
            Close(false);
        }

        protected override void OnOpened(bool calledFromOnEnable)
        {
            window = GetActiveWindow();
            SetWindow(window, GWL_STYLE, WS_POPUP | WS_VISIBLE);

            Screen.fullScreen = false;
            Screen.SetResolution(width, height, FullScreenMode.Windowed);

            float dpiR = ((Screen.dpi == 0) ? 96f : Screen.dpi) / 96f;
            // Saved here so the coroutine can put it back once the splash ends.
            canvasScalerTargetResolution = MonoBehaviourSingleton<UIManager>.Instance.CanvasScaler.TargetScreenResolution;
            MonoBehaviourSingleton<UIManager>.Instance.CanvasScaler.TargetScreenResolution = new Vector2(width, height);
            SetWindowPos(window, -1, (int)(Screen.currentResolution.width / 2 - (width * dpiR / 2f)),
                         (int)(Screen.currentResolution.height / 2 - (height * dpiR / 2f)), (int)(width * dpiR), (int)(height * dpiR), 0);

            MonoBehaviourSingleton<CoroutineManager>.Instance.StartCoroutine(DisplaySplashScreen());
        }

        /// <summary>
        /// A 4-byte IntPtr means a 32-bit process, where user32 exposes only SetWindowLong. 64-bit
        /// processes use SetWindowLongPtr.
        /// </summary>
        private static IntPtr SetWindow(IntPtr hwnd, int _nIndex, uint dwNewLong)
        {
            if (IntPtr.Size == 4)
            {
                return SetWindowLong(hwnd, _nIndex, dwNewLong);
            }

            return SetWindowLongPtr (hwnd, _nIndex, dwNewLong);
        }

        private IEnumerator DisplaySplashScreen()
        {
            float startTime = Time.time;
            float elapsedTime = 0f;

            // Wait for the specified duration
            while (elapsedTime < splashDisplayDuration)
            {
                elapsedTime = Time.time - startTime;

                if (splashProgressImage != null)
                {
                    // Lerp clamps its factor to 1, so the last frame's overshoot past the duration
                    // still shows a full bar. A duration of zero or less skips the loop entirely.
                    splashProgressImage.fillAmount = Mathf.Lerp(0f, 1f, elapsedTime / splashDisplayDuration);
                }
                yield return null;
            }

            // Restores a standard framed, resizable window with a title bar and system menu in
            // place of the popup style.
            SetWindow(window, GWL_STYLE, WS_OVERLAPPED | WS_CAPTION | WS_SYSMENU | WS_THICKFRAME
                      | WS_MINIMIZEBOX | WS_MAXIMIZEBOX | WS_VISIBLE);
            // -2 is HWND_NOTOPMOST; flags 0x0003 (SWP_NOSIZE | SWP_NOMOVE) keep the size and position.
            SetWindowPos(window, -2, 0, 0, 0, 0, 0x0003);
            ShowWindow(window, 3);  // SW_MAXIMIZE
            // Restored before the main menu opens, so it is laid out for the full-size window.
            MonoBehaviourSingleton<UIManager>.Instance.CanvasScaler.TargetScreenResolution = canvasScalerTargetResolution;
            MonoBehaviourSingleton<UIManager>.Instance.OpenScreen(UIScreen.MainMenu);
        }
    }
}
