// The main scene, which the repository does not hold: its root objects and the components on them.
using System.Linq;
using Assets.Source.Managers.DeviceManager;
using DORDANOR.Art.UI;
using DORDANOR.FN.UI;
using DORDANOR.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace FNPlayer
{
    public static class MainScene
    {
        /// <summary>
        /// Creates the scene's roots with SceneBuilder.CreateRoot. CoroutineManager is not among
        /// them: its singleton creates it when first asked for.
        /// </summary>
        public static void Load()
        {
            SceneBuilder.CreateRoot("EventSystem", typeof(EventSystem));
            SceneBuilder.CreateRoot("Popups", typeof(UIPopupManager));
            SceneBuilder.CreateRoot("Notifications", typeof(UINotificationManager));
            SceneBuilder.CreateRoot("Tooltips", typeof(UITooltipManager));
            SceneBuilder.CreateRoot("Devices", typeof(DeviceManager));
            SceneBuilder.CreateRoot("TrainingSessions", typeof(TrainingSessionManager));
            // The network manager is an instance of a prefab whose fields name the client and
            // server prefabs it instantiates.
            Object.Instantiate(Resources.Load("Networking/NetworkManager"));
            // The print manager's print canvas, which its camera renders page by page, is the
            // prefab PrintManager/printSession.
            SceneBuilder.CreateRoot("Print", typeof(PrintManager));

            // The screens are the UIManager's children on the root canvas; the device status and
            // quit buttons sit on the main menu.
            GameObject ui = SceneBuilder.CreateRoot("UI", typeof(Canvas), typeof(UIManager));
            Transform mainMenu = ui.GetComponentInChildren<MainMenuScreenUI>(true).transform;
            SceneBuilder.CreateRoot("DeviceStatusButton", typeof(Button), typeof(DeviceStatusButtonUI)).transform.SetParent(mainMenu, false);
            SceneBuilder.CreateRoot("DeviceStatusButton", typeof(Button), typeof(DeviceStatusButtonUI)).transform.SetParent(ui.GetComponentInChildren<TrainingSessionScreenUI>(true).transform, false);
            SceneBuilder.CreateRoot("QuitButton", typeof(Button), typeof(QuitApplicationButtonUI)).transform.SetParent(mainMenu, false);
            SetUpSettingsScreen(ui.GetComponentInChildren<ApplicationSettingsScreenUI>(true).transform);
        }

        /// <summary>
        /// What the scene's settings screen holds: its inputs, toggles and sliders at the values
        /// its getters fall back to, and its dropdowns' items (the languages of the language data).
        /// The body position dropdown, whose items are terms, is the prefab
        /// ApplicationSettingsScreenUI/bodyPositionDropdown with a LocalizeDropdown per item.
        /// </summary>
        private static void SetUpSettingsScreen(Transform screen)
        {
            string[][] inputs =
            {
                new[] { "autoPauseValueInput", "10" }, new[] { "sleepTimeoutInput", "5" }, new[] { "sleepAngleInput", "25" },
                new[] { "roundAmountInput", "25" }, new[] { "shotRejectionAngleInput", "20" }, new[] { "cockingDelayInput", "0.5" }
            };
            foreach (string[] input in inputs)
                Widget<InputField>(screen, input[0]).text = input[1];
            // The numeric inputs take what the screen parses them as: an int, so within an int's
            // range, or a float (the cocking delay); none may be left empty.
            foreach (string input in new[] { "sleepTimeoutInput", "sleepAngleInput", "roundAmountInput", "shotRejectionAngleInput" })
                JsonUtility.FromJsonOverwrite("{\"preventFromEmpty\": true, \"useMinimumValue\": true, \"minimumValue\": " + int.MinValue + ", \"useMaximumValue\": true, \"maximumValue\": " + int.MaxValue + "}",
                    Widget<InputField>(screen, input).gameObject.AddComponent<InputFieldValidatorInteger>());
            Widget<InputField>(screen, "cockingDelayInput").gameObject.AddComponent<InputFieldValidatorDecimal>().preventFromEmpty = true;
            foreach (string toggle in new[] { "startDeviceAutomaticallyToggle", "clearDeviceAfterDownloadToggle", "displayHitMissToggle", "playSoundToggle", "hitIndicationBeamToggle", "autoSleepAwakeToggle" })
                Widget<Toggle>(screen, toggle).isOn = true;
            foreach (string slider in new[] { "triggerSensitivitySlider", "volumeSlider" })
                Widget<Slider>(screen, slider).value = 0.5f;
            AddItems(screen, "skillLevelDropdown", "Unqualified", "Marksman", "Expert");
            AddItems(screen, "languageDropdown", "English", "Spanish", "French");
            AddItems(screen, "shotSummaryUnitOfMeasureDropdown", "mm", "in");
        }

        private static void AddItems(Transform screen, string dropdown, params string[] items)
        {
            foreach (string item in items)
                Widget<UIDropdown>(screen, dropdown).AddItem(item, item, false);
        }

        /// <summary>The screen's widget the scene wiring named after its field.</summary>
        private static T Widget<T>(Transform screen, string field) where T : Component
        {
            return screen.GetComponentsInChildren<T>(true).First(widget => widget.name == field);
        }
    }
}
