/*
 * Lets the user edit device, weapon, shooter and interface settings, keeps them in an XML file
 * under the user's Documents folder, and pushes them to every connected device. Each public
 * property reads its value straight from a serialized UI control and falls back to a fixed default
 * when that control is unassigned. On start-up the screen loads CurrentSettings.xml, or else
 * DefaultSettings.xml, or else writes DefaultSettings.xml from the controls' initial state. Apply
 * writes CurrentSettings.xml and then configures the devices. Cancel compares the controls against
 * the saved file and may ask whether to save first; Reset reloads the defaults file into the
 * controls.
 */
using Assets.Source.GameObjects;
using Assets.Source.Managers.DeviceManager;
using DORDANOR.Art.UI;
using DORDANOR.Audio.AudioPlayer;
using DORDANOR.UI;
using DORDANOR.Utilities.Singletons;
using I2.Loc;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;

namespace DORDANOR.FN.UI
{
    /// <summary>
    /// Settings screen component whose controls are the only in-memory copy of the settings; there
    /// are no separate backing fields for the values, so reading a property always reflects what is
    /// on screen right now.
    /// </summary>
    public class ApplicationSettingsScreenUI : UIComponent
    {

        #region PUBLIC VARIABLES

        /// <summary>
        /// Plain flag that this class only ever raises: it is set when no settings file exists at
        /// start-up, or when a loaded file has no language attribute.
        /// </summary>
        public bool ShowLanguageSelector
        {
            get
            {
                return showLanguageSelector;
            }
            set
            {
                showLanguageSelector = value;
            }
        }

        // Device variables
        public bool StartDeviceAutomatically
        {
            // Every getter in this group falls back to a hard-coded default when its control is
            // not wired in the inspector. Those defaults are also what gets saved, because
            // WriteSettingsToFile reads these properties.
            get
            {
                return startDeviceAutomaticallyToggle != null ? startDeviceAutomaticallyToggle.isOn : true;
            }
        }

        public bool AutoPause
        {
            get
            {
                return autoPauseToggle != null ? autoPauseToggle.isOn : false;
            }
        }

        /// <summary>
        /// Returns the raw input text, unparsed. DidSettingsChange compares it as a string, so "10"
        /// and "10.0" count as different values.
        /// </summary>
        public string AutoPauseValue
        {
            get
            {
                if (autoPauseValueInput != null)
                {
                    return autoPauseValueInput.text;
                }
                return "10";
            }
        }

        public bool ClearDeviceAfterDownload
        {
            get
            {
                return clearDeviceAfterDownloadToggle != null ? clearDeviceAfterDownloadToggle.isOn : true;
            }
        }

        public bool DisplayHitMiss
        {
            get
            {
                return displayHitMissToggle != null ? displayHitMissToggle.isOn : true;
            }
        }

        public bool PlaySound
        {
            get
            {
                return playSoundToggle != null ? playSoundToggle.isOn : true;
            }
        }

        public bool HitIndicationBeam
        {
            get
            {
                return hitIndicationBeamToggle != null ? hitIndicationBeamToggle.isOn : true;
            }
        }

        public bool AutoSleepAwake
        {
            get
            {
                return autoSleepAwakeToggle != null ? autoSleepAwakeToggle.isOn : true;
            }
        }

        /// <summary>
        /// Raw text that ApplySettingsToDevice later parses with int.Parse into
        /// DeviceSession.SleepTimeout.
        /// </summary>
        public string SleepTimeout
        {
            get
            {
                if (sleepTimeoutInput != null)
                {
                    return sleepTimeoutInput.text;
                }
                return "5";
            }
        }

        /// <summary>
        /// Raw text that ApplySettingsToDevice parses with int.Parse into
        /// DeviceSession.WakeupAngle.
        /// </summary>
        public string SleepAngle
        {
            get
            {
                if (sleepAngleInput != null)
                {
                    return sleepAngleInput.text;
                }
                return "25";
            }
        }

        // Weapon Variables
        public float TriggerSensitivity
        {
            // Slider value, which ApplySettingsToDevice inverts onto a 1..255 device scale. With
            // no slider wired, 0.5 is used, which maps to 127.
            get
            {
                if (triggerSensitivitySlider != null)
                {
                    return triggerSensitivitySlider.value;
                }
                return 0.5f;
            }
        }

        public bool LimitRounds
        {
            get
            {
                return limitRoundsToggle != null ? limitRoundsToggle.isOn : false;
            }
        }

        /// <summary>
        /// Raw text that reaches the device as NumberOfBullets only while LimitRounds is on.
        /// </summary>
        public string RoundAmount
        {
            get
            {
                if (roundAmountInput != null)
                {
                    return roundAmountInput.text;
                }
                return "25";
            }
        }

        public string ShotRejectionAngle
        {
            get
            {
                if (shotRejectionAngleInput != null)
                {
                    return shotRejectionAngleInput.text;
                }
                return "20";
            }
        }

        /// <summary>
        /// Raw text that ApplySettingsToDevice parses with double.Parse, unlike the integer fields
        /// around it.
        /// </summary>
        public string CockingDelay
        {
            get
            {
                if(cockingDelayInput != null)
                {
                    return cockingDelayInput.text;
                }
                return "0.5";
            }
        }
        /// <summary>
        /// Maps the UUID of the first selected dropdown item onto the enum. If nothing is selected,
        /// or the UUID is not one of the three names, the result is Unknown. The value is saved as
        /// the enum name and restored by SelectItemByUUID, so the round trip works because each
        /// case label matches its enum member's name.
        /// </summary>
        public Shooter.SkillLevels SkillLevel
        {
            get
            {
                if(skillLevelDropdown == null || skillLevelDropdown.SelectedItems == null || skillLevelDropdown.SelectedItems.Count == 0)
                {
                    return Shooter.SkillLevels.Unknown;
                }
                else
                {
                    string skillLevelString = skillLevelDropdown.SelectedItems[0].UUID;
                    switch(skillLevelString)
                    {
                        case "Unqualified":
                            return Shooter.SkillLevels.Unqualified;
                        case "Marksman":
                            return Shooter.SkillLevels.Marksman;
                        case "Expert":
                            return Shooter.SkillLevels.Expert;
                        default:
                            break;
                    }
                }
                return Shooter.SkillLevels.Unknown;
            }
        }

        /// <summary>
        /// Same UUID-to-enum mapping as SkillLevel. A selection of "Prone" yields
        /// BodyPositions.Prone, which is saved as "Prone" and then reselected by that UUID on load.
        /// </summary>
        public Shooter.BodyPositions BodyPosition
        {
            get
            {
                if(bodyPositionDropdown == null || bodyPositionDropdown.SelectedItems == null || bodyPositionDropdown.SelectedItems.Count == 0)
                {
                    return Shooter.BodyPositions.Unknown;
                }
                else
                {
                    switch (bodyPositionDropdown.SelectedItems[0].UUID)
                    {
                        case "Standing":
                            return Shooter.BodyPositions.Standing;
                        case "Kneeling":
                            return Shooter.BodyPositions.Kneeling;
                        case "Sitting":
                            return Shooter.BodyPositions.Sitting;
                        case "Prone":
                            return Shooter.BodyPositions.Prone;

                        default:
                            break;
                    }
                }

                return Shooter.BodyPositions.Unknown;
            }
        }

        // UI & Localization Settings
        public string Language
        {
            // The getter returns the selected item's UUID, or "English" when nothing is selected.
            // The setter selects by UUID and does nothing if the dropdown is not wired.
            get
            {
                if (languageDropdown == null || languageDropdown.SelectedItems == null || languageDropdown.SelectedItems.Count == 0)
                {
                    return "English";
                }
                else
                {
                    return languageDropdown.SelectedItems[0].UUID;
                }
            }
            set
            {
                if(languageDropdown != null)
                {
                    languageDropdown.SelectItemByUUID(value);
                }
            }
        }

        public bool DecimalScores
        {
            get
            {
                return decimalScoresToggle != null ? decimalScoresToggle.isOn : false;
            }
        }

        /// <summary>
        /// The UUID of the selected unit is stored as is, with "mm" used when nothing is selected.
        /// </summary>
        public string ShotSummaryUnitOfMeasure
        {
            get
            {
                if(shotSummaryUnitOfMeasureDropdown == null || shotSummaryUnitOfMeasureDropdown.SelectedItems == null || shotSummaryUnitOfMeasureDropdown.SelectedItems.Count == 0)
                {
                    return "mm";
                }
                else
                {
                    return shotSummaryUnitOfMeasureDropdown.SelectedItems[0].UUID;
                }
            }
        }

        /// <summary>
        /// Same value that the slider's onValueChanged listener sends to AudioPlayer live; this
        /// getter is used only for saving and for change detection.
        /// </summary>
        public float Volume
        {
            get
            {
                if(volumeSlider != null)
                {
                    return volumeSlider.value;
                }
                return 0.5f;
            }
        }

        // Paths
        string SettingsPath
        {
            // Ends with a separator, so CurrentSettings and DefaultSettings only need to append a
            // file name.
            get
            {
                return System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments) + @"\FN\Expert\Settings\";
            }
        }

        /// <summary>
        /// Written by ApplyChanges and preferred over DefaultSettings whenever both files exist.
        /// </summary>
        public string CurrentSettings
        {
            get
            {
                return SettingsPath + "CurrentSettings.xml";
            }
        }

        /// <summary>
        /// Written only on a first run, when neither file exists. It is read at start-up as a
        /// fallback, by CancelConfirmed, and by ResetToDefaults.
        /// </summary>
        public string DefaultSettings
        {
            get
            {
                return SettingsPath + "DefaultSettings.xml";
            }
        }
        #endregion

        #region PRIVATE VARIABLES & REFERENCES

        /// <summary>
        /// Serialized control references are assigned in the inspector. Any of them may be left
        /// null, and every access in this class checks for that.
        /// </summary>
        [SerializeField, Header("FOOTER")]
        UnityEngine.UI.Button cancelButton = null;
        [SerializeField]
        UnityEngine.UI.Button resetToDefaultsButton = null;
        [SerializeField]
        UnityEngine.UI.Button applyChangesButton = null;

        // Device Settings
        [SerializeField, Header("DEVICE SETTINGS")]
        UnityEngine.UI.Toggle startDeviceAutomaticallyToggle = null;
        [SerializeField]
        UnityEngine.UI.Toggle autoPauseToggle = null;
        [SerializeField]
        UnityEngine.UI.InputField autoPauseValueInput = null;
        [SerializeField]
        UnityEngine.UI.Toggle clearDeviceAfterDownloadToggle = null;
        [SerializeField]
        UnityEngine.UI.Toggle displayHitMissToggle = null;
        [SerializeField]
        UnityEngine.UI.Toggle playSoundToggle = null;
        [SerializeField]
        UnityEngine.UI.Toggle hitIndicationBeamToggle = null;
        [SerializeField]
        UnityEngine.UI.Toggle autoSleepAwakeToggle = null;
        [SerializeField]
        UnityEngine.UI.InputField sleepTimeoutInput = null;
        [SerializeField]
        UnityEngine.UI.InputField sleepAngleInput = null;

        // Weapon Settings
        [SerializeField, Header("WEAPON SETTINGS")]
        UnityEngine.UI.Slider triggerSensitivitySlider = null;
        [SerializeField]
        UnityEngine.UI.Toggle limitRoundsToggle = null;
        [SerializeField]
        UnityEngine.UI.InputField roundAmountInput = null;
        [SerializeField]
        UnityEngine.UI.InputField shotRejectionAngleInput = null;
        [SerializeField]
        UnityEngine.UI.InputField cockingDelayInput = null;

        // Shooter Settings
        [SerializeField, Header("SHOOTER SETTINGS")]
        UIDropdown skillLevelDropdown = null;
        [SerializeField]
        UIDropdown bodyPositionDropdown = null;

        // UI & Localization Settings
        [SerializeField, Header("USER INTERFACE SETTINGS")]
        UIDropdown languageDropdown = null;
        [SerializeField]
        UnityEngine.UI.Toggle decimalScoresToggle = null;
        [SerializeField]
        UIDropdown shotSummaryUnitOfMeasureDropdown = null;
        [SerializeField]
        UnityEngine.UI.Slider volumeSlider = null;

        /// <summary>
        /// Backing field for ShowLanguageSelector.
        /// </summary>
        bool showLanguageSelector = false;
        /// <summary>
        /// Non-null while the save-changes prompt is open. Cancel uses it to refuse a second
        /// prompt, and the popup's onClose resets it.
        /// </summary>
        UIPopupAlert cancelPopup = null;
        /// <summary>
        /// Non-null while the reset prompt is open, with the same guard-and-clear pattern as
        /// cancelPopup.
        /// </summary>
        UIPopupAlert resetPopup = null;

        #endregion

        #region MONOBEHAVIOUR METHODS

        /// <summary>
        /// Unsubscribes from the static LocalizationManager event that OnInitialized subscribed to,
        /// so a destroyed screen is no longer called back.
        /// </summary>
        void OnDestroy()
        {
            LocalizationManager.OnLocalizeEvent -= UpdateLocalization;
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Listeners are attached before any file is read. When ReadSettingsFromFile later sets the
        /// volume slider's value, the slider raises onValueChanged if the value differs, so the
        /// loaded volume reaches AudioPlayer right away.
        /// </summary>
        protected override void OnInitialized()
        {
            LocalizationManager.OnLocalizeEvent += UpdateLocalization;

            // Add button callbacks
            if (cancelButton != null)
            {
                cancelButton.onClick.AddListener(Cancel);
            }
            if (resetToDefaultsButton != null)
            {
                resetToDefaultsButton.onClick.AddListener(ResetToDefaults);
            }
            if (applyChangesButton != null)
            {
                applyChangesButton.onClick.AddListener(ApplyChanges);
            }

            // Add event listeners to have volume and language updated on the fly
            if (volumeSlider != null)
            {
                // Volume changes apply immediately while dragging, before Apply is pressed.
                // CancelConfirmed therefore has to reload the file to undo them.
                volumeSlider.onValueChanged.AddListener(delegate (float value)
                {
                    ScriptableObjectSingleton<AudioPlayer>.Instance.SetVolume(value);
                });
            }
            if (languageDropdown != null)
            {
                // Switches the application language as soon as a new item is selected, using the
                // first selected item's UUID as the language name.
                languageDropdown.OnSelectedItemsChanged.AddListener(delegate (List<UIDropdownItem> selectedItems)
                {
                    LocalizationManager.CurrentLanguage = selectedItems[0].UUID;
                });
            }

            // Read settings from file
            if (!Directory.Exists(SettingsPath))
            {
                Directory.CreateDirectory(SettingsPath);
            }
            // The load order is CurrentSettings, then DefaultSettings. If neither exists, the
            // current control states become the defaults file, and the language selector is
            // flagged for display.
            if (File.Exists(CurrentSettings))
            {
                ReadSettingsFromFile(CurrentSettings);
            }
            else if (File.Exists(DefaultSettings))
            {
                ReadSettingsFromFile(DefaultSettings);
            }
            else
            {
                showLanguageSelector = true;
                WriteSettingsToFile(DefaultSettings);
            }
            Close(false);
        }



        #endregion

        #region Private Methods

        /// <summary>
        /// Builds a Document root with four child elements (ExpertDeviceVariables, WeaponVariables,
        /// ShooterVariables, UIVariables), each holding its settings as attributes, and overwrites
        /// the file at filePath. Booleans are written with bool.ToString as "True" or "False",
        /// which Convert.ToBoolean in ReadSettingsFromFile accepts. The attribute names here must
        /// stay identical to those read in ReadSettingsFromFile and DidSettingsChange.
        /// </summary>
        public void WriteSettingsToFile(string filePath)
        {
            // Create document
            XmlDocument xmlDoc = new XmlDocument();

            // Add XML declaration
            XmlNode node = xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
            xmlDoc.AppendChild(node);

            // Add Root element
            XmlNode root = xmlDoc.CreateElement("Document");
            xmlDoc.AppendChild(root);

            // Attribute values come from the public properties, so an unwired control saves that
            // property's default; an unwired autoPauseValueInput, for example, saves "10".
            XmlNode deviceNode = xmlDoc.CreateElement("ExpertDeviceVariables");
            XmlAttribute startDeviceAutomaticallyAttribute = xmlDoc.CreateAttribute("startDeviceAutomatically");
            startDeviceAutomaticallyAttribute.Value = StartDeviceAutomatically.ToString();
            deviceNode.Attributes.Append(startDeviceAutomaticallyAttribute);

            XmlAttribute autoPauseDeviceAttribute = xmlDoc.CreateAttribute("autoPauseDevice");
            autoPauseDeviceAttribute.Value = AutoPause.ToString();
            deviceNode.Attributes.Append(autoPauseDeviceAttribute);

            XmlAttribute autoPauseDeviceValueAttribute = xmlDoc.CreateAttribute("autoPauseDeviceValue");
            autoPauseDeviceValueAttribute.Value = AutoPauseValue;
            deviceNode.Attributes.Append(autoPauseDeviceValueAttribute);

            XmlAttribute clearDeviceAfterDownloadAttribute = xmlDoc.CreateAttribute("clearDeviceAfterDownload");
            clearDeviceAfterDownloadAttribute.Value = ClearDeviceAfterDownload.ToString();
            deviceNode.Attributes.Append(clearDeviceAfterDownloadAttribute);

            XmlAttribute displayHitMissAttribute = xmlDoc.CreateAttribute("displayHitMiss");
            displayHitMissAttribute.Value = DisplayHitMiss.ToString();
            deviceNode.Attributes.Append(displayHitMissAttribute);

            XmlAttribute playSoundAttribute = xmlDoc.CreateAttribute("playSound");
            playSoundAttribute.Value = PlaySound.ToString();
            deviceNode.Attributes.Append(playSoundAttribute);

            XmlAttribute hitIndicationBeamAttribute = xmlDoc.CreateAttribute("hitIndicationBeam");
            hitIndicationBeamAttribute.Value = HitIndicationBeam.ToString();
            deviceNode.Attributes.Append(hitIndicationBeamAttribute);

            XmlAttribute autoSleepAwakeAttribute = xmlDoc.CreateAttribute("autoSleepAwake");
            autoSleepAwakeAttribute.Value = AutoSleepAwake.ToString();
            deviceNode.Attributes.Append(autoSleepAwakeAttribute);

            XmlAttribute sleepTimeoutAttribute = xmlDoc.CreateAttribute("sleepTimeout");
            sleepTimeoutAttribute.Value = SleepTimeout;
            deviceNode.Attributes.Append(sleepTimeoutAttribute);

            XmlAttribute sleepAngleAttribute = xmlDoc.CreateAttribute("sleepAngle");
            sleepAngleAttribute.Value = SleepAngle;
            deviceNode.Attributes.Append(sleepAngleAttribute);

            root.AppendChild(deviceNode);


            XmlNode weaponNode = xmlDoc.CreateElement("WeaponVariables");

            XmlAttribute triggerSensitivityAttribute = xmlDoc.CreateAttribute("triggerSensitivity");
            // A float written with ToString; a slider at 0.75 is saved as "0.75" and read back
            // with float.Parse.
            triggerSensitivityAttribute.Value = TriggerSensitivity.ToString();
            weaponNode.Attributes.Append(triggerSensitivityAttribute);

            XmlAttribute limitRoundsAttribute = xmlDoc.CreateAttribute("limitRounds");
            limitRoundsAttribute.Value = LimitRounds.ToString();
            weaponNode.Attributes.Append(limitRoundsAttribute);

            XmlAttribute roundAmountAttribute = xmlDoc.CreateAttribute("roundAmount");
            roundAmountAttribute.Value = RoundAmount;
            weaponNode.Attributes.Append(roundAmountAttribute);

            XmlAttribute shotRejectionAngleAttribute = xmlDoc.CreateAttribute("shotRejectionAngle");
            shotRejectionAngleAttribute.Value = ShotRejectionAngle;
            weaponNode.Attributes.Append(shotRejectionAngleAttribute);

            XmlAttribute cockingDelayAttribute = xmlDoc.CreateAttribute("cockingDelay");
            cockingDelayAttribute.Value = CockingDelay;
            weaponNode.Attributes.Append(cockingDelayAttribute);

            root.AppendChild(weaponNode);


            XmlNode shooterNode = xmlDoc.CreateElement("ShooterVariables");

            XmlAttribute skillLevelAttribute = xmlDoc.CreateAttribute("skillLevel");
            // Saved as the enum member name, for example "Expert", or "Unknown" when nothing is
            // selected.
            skillLevelAttribute.Value = SkillLevel.ToString();
            shooterNode.Attributes.Append(skillLevelAttribute);

            XmlAttribute bodyPositionAttribute = xmlDoc.CreateAttribute("bodyPosition");
            bodyPositionAttribute.Value = BodyPosition.ToString();
            shooterNode.Attributes.Append(bodyPositionAttribute);

            root.AppendChild(shooterNode);

            XmlNode uiNode = xmlDoc.CreateElement("UIVariables");

            XmlAttribute languageAttribute = xmlDoc.CreateAttribute("language");
            // The dropdown UUID, or "English", stored unchanged; ReadSettingsFromFile reselects it
            // by that UUID.
            languageAttribute.Value = Language.ToString();
            uiNode.Attributes.Append(languageAttribute);

            XmlAttribute decimalScoresAttribute = xmlDoc.CreateAttribute("decimalScores");
            decimalScoresAttribute.Value = DecimalScores.ToString();
            uiNode.Attributes.Append(decimalScoresAttribute);

            XmlAttribute shotSummaryUnitOfMeasureAttribute = xmlDoc.CreateAttribute("shotSummaryUnitOfMeasure");
            shotSummaryUnitOfMeasureAttribute.Value = ShotSummaryUnitOfMeasure.ToString();
            uiNode.Attributes.Append(shotSummaryUnitOfMeasureAttribute);

            XmlAttribute volumeValueAttribute = xmlDoc.CreateAttribute("volumeValue");
            volumeValueAttribute.Value = Volume.ToString();
            uiNode.Attributes.Append(volumeValueAttribute);

            root.AppendChild(uiNode);

            // Replaces any existing file at this path completely.
            xmlDoc.Save(filePath);
        }

        /// <summary>
        /// Copies the current settings onto every device registered in DeviceManager.Devices.
        /// Several DeviceInfo flags are set to fixed values regardless of the screen. DeviceSession
        /// takes its booleans as 1 or 0, so DisplayHitMiss true becomes DisplayEnabled 1.
        /// StartDeviceAutomatically, AutoPause and its value, SkillLevel, BodyPosition and the
        /// interface settings are not sent by this method.
        /// </summary>
        public void ApplySettingsToDevice()
        {
            foreach(KeyValuePair<string, Device> kp in MonoBehaviourSingleton<DeviceManager>.Instance.Devices)
            {
                kp.Value.ClearAfterDownload = ClearDeviceAfterDownload;
                kp.Value.DeviceInfo.AngleCheck = true;
                kp.Value.DeviceInfo.ArrowButtonsEnabled = false;
                kp.Value.DeviceInfo.BackgroundReflectionCheck = true;
                kp.Value.DeviceInfo.HitSoundBuzzer = PlaySound;
                kp.Value.DeviceInfo.LockArrows = false;
                kp.Value.DeviceInfo.RegisterAllTriggers = true;
                kp.Value.DeviceInfo.SleepWakeUp = AutoSleepAwake;
                kp.Value.DeviceInfo.TXPowerReduction = false;
                kp.Value.DeviceInfo.TargetReceiverHitIndicationBeam = HitIndicationBeam;
                kp.Value.DeviceInfo.GraphicDisplay = DisplayHitMiss;
                kp.Value.DeviceInfo.RangeEvaluation = true;
                kp.Value.DeviceInfo.SupplyPowerMonitoring = false;
                kp.Value.DeviceInfo.CountRingScore = true;
                kp.Value.DeviceInfo.RegisterAllTriggers = false;
                kp.Value.DeviceSession.DisplayEnabled = DisplayHitMiss ? 1 : 0;
                // CockingDelay, ShotRejectionAngle, SleepTimeout and SleepAngle come straight from
                // input field text, which the inputs' validators keep to numbers that Parse takes.
                kp.Value.DeviceSession.CockingDelay = double.Parse(CockingDelay);
                kp.Value.DeviceSession.HIBEnabled = HitIndicationBeam ? 1 : 0;
                kp.Value.DeviceSession.ShotRejectionAngle = int.Parse(ShotRejectionAngle);
                kp.Value.DeviceSession.SleepEnable = AutoSleepAwake ? 1 : 0;
                kp.Value.DeviceSession.SleepTimeout = int.Parse(SleepTimeout);
                kp.Value.DeviceSession.SoundEnabled = PlaySound ? 1 : 0;
                float triggerSensitivity = TriggerSensitivity;
                // Inverts the slider and scales it to the byte range, then clamps to 1..255. For
                // 0.5: (1 - 0.5) * 255 = 127.5, which truncates to 127. For 1.0 the result is 0,
                // which is clamped up to 1. For 0.0 it is 255. A higher slider value therefore
                // means a lower device number.
                kp.Value.DeviceSession.TriggerSensitivity = Mathf.Clamp((int)((1.0f - triggerSensitivity) * 255.0f), 1, 255);
                kp.Value.DeviceSession.WakeupAngle = int.Parse(SleepAngle);
                // Zero is sent when rounds are not limited. With LimitRounds on and RoundAmount
                // "25", the device gets 25.
                kp.Value.DeviceSession.NumberOfBullets = LimitRounds ? int.Parse(RoundAmount) : 0; 
            }
        }

        /// <summary>
        /// Pushes saved values into the controls section by section. An attribute that is missing,
        /// or whose control is unwired, leaves that control as it was. Convert.ToBoolean accepts
        /// "True" or "False" in any letter case; other text throws, and float.Parse throws on text
        /// it cannot read.
        /// </summary>
        void ReadSettingsFromFile(string filePath)
        {
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, Load does not fetch external DTDs or entities that the file refers
            // to.
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(filePath);
            // Each section uses only the first element with its tag name.
            XmlNodeList textNodes = xmlDoc.GetElementsByTagName("ExpertDeviceVariables");
            XmlAttribute attribute;
            if(textNodes != null)
            {
                attribute = textNodes[0].Attributes["startDeviceAutomatically"];
                if(attribute != null && startDeviceAutomaticallyToggle != null)
                {
                    startDeviceAutomaticallyToggle.isOn = System.Convert.ToBoolean(attribute.Value);
                }

                attribute = textNodes[0].Attributes["autoPauseDevice"];
                if (attribute != null && autoPauseToggle != null)
                {
                    autoPauseToggle.isOn = System.Convert.ToBoolean(attribute.Value);
                }
               
                attribute = textNodes[0].Attributes["autoPauseDeviceValue"];
                if (attribute != null && autoPauseValueInput != null)
                {
                    autoPauseValueInput.text = attribute.Value;
                }

                attribute = textNodes[0].Attributes["clearDeviceAfterDownload"];
                if (attribute != null && clearDeviceAfterDownloadToggle != null)
                {
                    clearDeviceAfterDownloadToggle.isOn = System.Convert.ToBoolean(attribute.Value);
                }

                attribute = textNodes[0].Attributes["displayHitMiss"];
                if (attribute != null && displayHitMissToggle != null)
                {
                    displayHitMissToggle.isOn = System.Convert.ToBoolean(attribute.Value);
                }

                attribute = textNodes[0].Attributes["playSound"];
                if (attribute != null && playSoundToggle != null)
                {
                    playSoundToggle.isOn = System.Convert.ToBoolean(attribute.Value);
                }

                attribute = textNodes[0].Attributes["hitIndicationBeam"];
                if (attribute != null && hitIndicationBeamToggle != null)
                {
                    hitIndicationBeamToggle.isOn = System.Convert.ToBoolean(attribute.Value);
                }

                attribute = textNodes[0].Attributes["autoSleepAwake"];
                if (attribute != null && autoSleepAwakeToggle != null)
                {
                    autoSleepAwakeToggle.isOn = System.Convert.ToBoolean(attribute.Value);
                }

                attribute = textNodes[0].Attributes["sleepTimeout"];
                if (attribute != null && sleepTimeoutInput != null)
                {
                    sleepTimeoutInput.text = attribute.Value;
                }

                attribute = textNodes[0].Attributes["sleepAngle"];
                if (attribute != null && sleepAngleInput != null)
                {
                    sleepAngleInput.text = attribute.Value;
                }
            }

            textNodes = xmlDoc.GetElementsByTagName("WeaponVariables");
            if (textNodes != null)
            {

                attribute = textNodes[0].Attributes["triggerSensitivity"];
                if (attribute != null && triggerSensitivitySlider != null)
                {
                    // Setting the slider's value clamps it to the slider's configured range.
                    triggerSensitivitySlider.value = float.Parse(attribute.Value);
                }

                attribute = textNodes[0].Attributes["limitRounds"];
                if (attribute != null && limitRoundsToggle != null)
                {
                    limitRoundsToggle.isOn = System.Convert.ToBoolean(attribute.Value);
                }

                attribute = textNodes[0].Attributes["roundAmount"];
                if (attribute != null && roundAmountInput != null)
                {
                    roundAmountInput.text = attribute.Value;
                }

                attribute = textNodes[0].Attributes["shotRejectionAngle"];
                if (attribute != null && shotRejectionAngleInput != null)
                {
                    shotRejectionAngleInput.text = attribute.Value;
                }

                attribute = textNodes[0].Attributes["cockingDelay"];
                if (attribute != null && cockingDelayInput != null)
                {
                    cockingDelayInput.text = attribute.Value;
                }
            }

            textNodes = xmlDoc.GetElementsByTagName("ShooterVariables");
            if (textNodes != null)
            {
                attribute = textNodes[0].Attributes["skillLevel"];
                if (attribute != null && skillLevelDropdown != null)
                {
                    // The dropdown reselects the saved enum name, so a saved "Unknown" only
                    // selects something if the dropdown has an item with that UUID.
                    skillLevelDropdown.SelectItemByUUID(attribute.Value);
                }

                attribute = textNodes[0].Attributes["bodyPosition"];
                if (attribute != null && bodyPositionDropdown != null)
                {
                    bodyPositionDropdown.SelectItemByUUID(attribute.Value);
                }
            }

            textNodes = xmlDoc.GetElementsByTagName("UIVariables");
            if(textNodes != null)
            {
                attribute = textNodes[0].Attributes["language"];
                // A missing language is the one missing attribute that has an effect beyond
                // leaving the control alone: it flags that the language selector should be shown.
                if (attribute == null)
                {
                    showLanguageSelector = true;
                }
                else
                {
                    if (languageDropdown != null)
                    {
                        // If the dropdown's OnSelectedItemsChanged fires for this selection, the
                        // listener from OnInitialized also switches
                        // LocalizationManager.CurrentLanguage.
                        languageDropdown.SelectItemByUUID(attribute.Value);
                    }
                }

                attribute = textNodes[0].Attributes["decimalScores"];
                if (attribute != null && decimalScoresToggle != null)
                {
                    decimalScoresToggle.isOn = System.Convert.ToBoolean(attribute.Value);
                }

                attribute = textNodes[0].Attributes["shotSummaryUnitOfMeasure"];
                if (attribute != null && shotSummaryUnitOfMeasureDropdown != null)
                {
                    shotSummaryUnitOfMeasureDropdown.SelectItemByUUID(attribute.Value);
                }

                attribute = textNodes[0].Attributes["volumeValue"];
                if (attribute != null && volumeSlider != null)
                {
                    // Raises the volume slider's onValueChanged when the value differs, which
                    // applies the volume live.
                    volumeSlider.value = float.Parse(attribute.Value);
                }
            }
        }

        /// <summary>
        /// Compares every current control value against the saved file, preferring CurrentSettings
        /// and otherwise using DefaultSettings. It returns true if any value differs or any
        /// expected attribute is missing. Results are OR-ed together, so once a difference is found
        /// it stays true.
        /// </summary>
        bool DidSettingsChange()
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.XmlResolver = null;
            if (File.Exists(CurrentSettings))
            {
                xmlDoc.Load(CurrentSettings);
            }
            else
            {
                xmlDoc.Load(DefaultSettings);
            }
       
            bool settingsChanged = false;
            XmlNodeList textNodes = xmlDoc.GetElementsByTagName("ExpertDeviceVariables");
            XmlAttribute attribute;
            if (textNodes != null)
            {
                attribute = textNodes[0].Attributes["startDeviceAutomatically"];
                if (attribute != null)
                {
                   // Booleans are compared after conversion, so a saved "true" and a toggle that
                   // is on count as equal.
                   settingsChanged |= (StartDeviceAutomatically != System.Convert.ToBoolean(attribute.Value));
                }
                else
                {
                    settingsChanged = true;
                }

                attribute = textNodes[0].Attributes["autoPauseDevice"];
                if (attribute != null)
                {
                    settingsChanged |= (AutoPause != System.Convert.ToBoolean(attribute.Value));
                }
                else
                {
                    settingsChanged = true;
                }

                attribute = textNodes[0].Attributes["autoPauseDeviceValue"];
                if (attribute != null)
                {
                    // A plain string comparison of raw input text, so formatting differences such
                    // as "5" versus "05" count as a change.
                    settingsChanged |= (AutoPauseValue != attribute.Value);
                }
                else
                {
                    settingsChanged = true;
                }

                attribute = textNodes[0].Attributes["clearDeviceAfterDownload"];
                if (attribute != null)
                {
                    settingsChanged |= (ClearDeviceAfterDownload != System.Convert.ToBoolean(attribute.Value));
                }
                else
                {
                    settingsChanged = true;
                }

                attribute = textNodes[0].Attributes["displayHitMiss"];
                if (attribute != null)
                {
                    settingsChanged |= (DisplayHitMiss != System.Convert.ToBoolean(attribute.Value));
                }
                else
                {
                    settingsChanged = true;
                }

                attribute = textNodes[0].Attributes["playSound"];
                if (attribute != null)
                {
                    settingsChanged |= (PlaySound != System.Convert.ToBoolean(attribute.Value));
                }
                else
                {
                    settingsChanged = true;
                }

                attribute = textNodes[0].Attributes["hitIndicationBeam"];
                if (attribute != null)
                {
                    settingsChanged |= (HitIndicationBeam != System.Convert.ToBoolean(attribute.Value));
                }
                else
                {
                    settingsChanged = true;
                }

                attribute = textNodes[0].Attributes["autoSleepAwake"];
                if (attribute != null)
                {
                    settingsChanged |= (AutoSleepAwake != System.Convert.ToBoolean(attribute.Value));
                }
                else
                {
                    settingsChanged = true;
                }

                attribute = textNodes[0].Attributes["sleepTimeout"];
                if (attribute != null)
                {
                    settingsChanged |= (SleepTimeout != attribute.Value);
                }
                else
                {
                    settingsChanged = true;
                }

                attribute = textNodes[0].Attributes["sleepAngle"];
                if (attribute != null)
                {
                    settingsChanged |= (SleepAngle != attribute.Value);
                }
                else
                {
                    settingsChanged = true;
                }
            }

            textNodes = xmlDoc.GetElementsByTagName("WeaponVariables");
            if (textNodes != null)
            {
                attribute = textNodes[0].Attributes["triggerSensitivity"];
                if (attribute != null)
                {
                    // An exact float comparison of the live slider value against the parsed saved
                    // text.
                    settingsChanged |= (TriggerSensitivity != float.Parse(attribute.Value));
                }
                else
                {
                    settingsChanged = true;
                }

                attribute = textNodes[0].Attributes["limitRounds"];
                if (attribute != null)
                {
                    settingsChanged |= (LimitRounds != System.Convert.ToBoolean(attribute.Value));
                }
                else
                {
                    settingsChanged = true;
                }

                attribute = textNodes[0].Attributes["roundAmount"];
                if (attribute != null)
                {
                    // The round amount only matters while LimitRounds is on. With rounds
                    // unlimited, text of "30" against a saved "25" adds no change here.
                    settingsChanged |= LimitRounds && (RoundAmount != attribute.Value);
                }
                else
                {
                    settingsChanged = true;
                }

                attribute = textNodes[0].Attributes["shotRejectionAngle"];
                if (attribute != null)
                {
                    settingsChanged |= (ShotRejectionAngle != attribute.Value);
                }
                else
                {
                    settingsChanged = true;
                }

                attribute = textNodes[0].Attributes["cockingDelay"];
                if (attribute != null)
                {
                    settingsChanged |= (CockingDelay != attribute.Value);
                }
                else
                {
                    settingsChanged = true;
                }
            }

            textNodes = xmlDoc.GetElementsByTagName("ShooterVariables");
            if (textNodes != null)
            {
                attribute = textNodes[0].Attributes["skillLevel"];
                if (attribute != null)
                {
                    // The enum name is compared as text, so an empty selection gives "Unknown" and
                    // only matches a saved "Unknown".
                    settingsChanged |= (SkillLevel.ToString() != attribute.Value);
                }
                else
                {
                    settingsChanged = true;
                }

                attribute = textNodes[0].Attributes["bodyPosition"];
                if (attribute != null)
                {
                    settingsChanged |= (BodyPosition.ToString() != attribute.Value);
                }
                else
                {
                    settingsChanged = true;
                }
            }

            textNodes = xmlDoc.GetElementsByTagName("UIVariables");
            if (textNodes != null)
            {
                attribute = textNodes[0].Attributes["language"];
                if (attribute != null)
                {
                    // The language getter falls back to "English", so an empty dropdown matches a
                    // saved "English".
                    settingsChanged |= (Language != attribute.Value);
                }
                else
                {
                    settingsChanged = true;
                }

                attribute = textNodes[0].Attributes["decimalScores"];
                if (attribute != null)
                {
                    settingsChanged |= (DecimalScores != System.Convert.ToBoolean(attribute.Value));
                }
                else
                {
                    settingsChanged = true;
                }

                attribute = textNodes[0].Attributes["shotSummaryUnitOfMeasure"];
                if (attribute != null)
                {
                    settingsChanged |= (ShotSummaryUnitOfMeasure != attribute.Value);
                }
                else
                {
                    settingsChanged = true;
                }

                attribute = textNodes[0].Attributes["volumeValue"];
                if (attribute != null)
                {
                    settingsChanged |= (Volume != float.Parse(attribute.Value));
                }
                else
                {
                    settingsChanged = true;
                }
            }

            return settingsChanged;
        }

        /// <summary>
        /// Leaving without changes simply reloads the file and returns to the previous screen. With
        /// changes, it asks whether to save: No discards them through CancelConfirmed, and Yes
        /// saves through ApplyChanges. Only one prompt can be open at a time.
        /// </summary>
        void Cancel()
        {
            if(DidSettingsChange())
            {
                if (cancelPopup != null)
                {
                    return;
                }

                // The "as" cast yields null when the returned popup is not a UIPopupAlert; in that
                // case no prompt is shown and nothing else happens.
                cancelPopup = MonoBehaviourSingleton<UIPopupManager>.Instance.Request("Alert") as UIPopupAlert;
                if (cancelPopup == null)
                {
                    return;
                }

                // These labels are set once here, and UpdateLocalization rewrites them if the
                // language changes while the prompt is open.
                cancelPopup.message = ScriptLocalization.ScriptAccess.DO_YOU_WANT_TO_SAVE_CHANGES;
                cancelPopup.window.headerLabel = ScriptLocalization.ScriptAccess.SAVE_CHANGES;
                cancelPopup.window.leftButtonLabel = ScriptLocalization.ScriptAccess.NO;
                cancelPopup.window.rightButtonLabel = ScriptLocalization.ScriptAccess.YES;
                cancelPopup.window.onLeftButtonClick.AddListener(delegate ()
                {
                    CancelConfirmed();
                });
                cancelPopup.window.onRightButtonClick.AddListener(delegate ()
                {
                    ApplyChanges();
                });
                // Clearing the field on close lets the next Cancel press open a fresh prompt.
                cancelPopup.window.onClose.AddListener(delegate ()
                {
                    cancelPopup = null;
                });

                MonoBehaviourSingleton<UIPopupManager>.Instance.Open(cancelPopup);
            }
            else
            {
                CancelConfirmed();
            }
        }

        /// <summary>
        /// Reloads the saved file to undo on-screen edits, including the live volume change. If
        /// neither file exists, the controls keep their edited state. Navigation back happens in
        /// either case.
        /// </summary>
        void CancelConfirmed()
        {
            if (File.Exists(CurrentSettings))
            {
                ReadSettingsFromFile(CurrentSettings);
            }
            else if (File.Exists(DefaultSettings))
            {
                ReadSettingsFromFile(DefaultSettings);
            }
            MonoBehaviourSingleton<UIManager>.Instance.OpenPreviousScreen();
        }

        /// <summary>
        /// Asks for confirmation and, on Yes, loads DefaultSettings into the controls only. Nothing
        /// is written to CurrentSettings or sent to devices until ApplyChanges runs. Only the right
        /// (Yes) button gets a listener.
        /// </summary>
        void ResetToDefaults()
        {
            if (resetPopup != null)
            {
                return;
            }
            resetPopup = MonoBehaviourSingleton<UIPopupManager>.Instance.Request("Alert") as UIPopupAlert;
            if (resetPopup == null)
            {
                return;
            }

            resetPopup.message = ScriptLocalization.ScriptAccess.SURE_WANT_TO_RESET_TO_DEFAULT_SETTINGS;
            resetPopup.window.headerLabel = ScriptLocalization.ScriptAccess.DEFAULT_SETTINGS;
            resetPopup.window.leftButtonLabel = ScriptLocalization.ScriptAccess.NO;
            resetPopup.window.rightButtonLabel = ScriptLocalization.ScriptAccess.YES;
            resetPopup.window.onRightButtonClick.AddListener(delegate ()
            {
                ReadSettingsFromFile(DefaultSettings);
            });
            resetPopup.window.onClose.AddListener(delegate ()
            {
                resetPopup = null;
            });

            MonoBehaviourSingleton<UIPopupManager>.Instance.Open(resetPopup);
        }

        /// <summary>
        /// Saves first and then configures devices, so the file holds the new values even though
        /// the device step parses text and may throw. The screen only navigates back after both
        /// steps finish.
        /// </summary>
        void ApplyChanges()
        {
            WriteSettingsToFile(CurrentSettings);
            ApplySettingsToDevice();
            MonoBehaviourSingleton<UIManager>.Instance.OpenPreviousScreen();
        }

        #endregion
        #region Private & Protected Methods

        /// <summary>
        /// Handles language changes made anywhere in the application. It keeps the dropdown
        /// selection in step with LocalizationManager and re-reads the localized strings for any
        /// prompt that is open, because those labels were fixed when the prompt was created.
        /// </summary>
        void UpdateLocalization()
        {
            if(languageDropdown != null)
            {
                languageDropdown.SelectItemByUUID(LocalizationManager.CurrentLanguage);
            }

            // Update popup
            if (cancelPopup != null)
            {
                cancelPopup.message = ScriptLocalization.ScriptAccess.DO_YOU_WANT_TO_SAVE_CHANGES;
                cancelPopup.window.headerLabel = ScriptLocalization.ScriptAccess.SAVE_CHANGES;
                cancelPopup.window.leftButtonLabel = ScriptLocalization.ScriptAccess.NO;
                cancelPopup.window.rightButtonLabel = ScriptLocalization.ScriptAccess.YES;
            }
            // Update popup
            if (resetPopup != null)
            {
                resetPopup.message = ScriptLocalization.ScriptAccess.SURE_WANT_TO_RESET_TO_DEFAULT_SETTINGS;
                resetPopup.window.headerLabel = ScriptLocalization.ScriptAccess.DEFAULT_SETTINGS;
                resetPopup.window.leftButtonLabel = ScriptLocalization.ScriptAccess.NO;
                resetPopup.window.rightButtonLabel = ScriptLocalization.ScriptAccess.YES;
            }
        }

        #endregion
    }
}
