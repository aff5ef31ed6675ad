/*
 * Fills text fields with the current session's name, shooter, target, distance, weapon, caliber,
 * date and training mode, refreshing them when the session is initialized or its metadata changes.
 * Shooter and target are always taken as the first entry of each list. The edit button opens a
 * session details popup whose confirm button writes the shooter name, session name and weapon back
 * and calls MetaDataUpdated on the viewer's current session. The training mode label comes from
 * localized strings and is redrawn on LocalizationManager.OnLocalizeEvent, which is registered in
 * OnInitialized and removed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Assets.Source.GameObjects;
using DORDANOR.Art.UI;
using DORDANOR.Utilities.Singletons;
using I2.Loc;

namespace DORDANOR.FN.UI
{
    public class SessionDataUI : SessionViewerComponent
    {
        [Space(15), SerializeField] private Button editButton = null;

        [Space(15), SerializeField] private Text sessionNameText = null;
        [SerializeField] private Text shooterNameText = null;
        [SerializeField] private Text trainingModeText = null;
        [SerializeField] private Text targetNameText = null;
        [SerializeField] private Text simulatedDistanceText = null;
        [SerializeField] private Text weaponText = null;
        [SerializeField] private Text caliberText = null;
        [SerializeField] private Text dateText = null;

        /// <summary>
        /// Kept so that metadata changes, the popup and localization updates can reread the same
        /// objects.
        /// </summary>
        private Session session = null;
        private Shooter shooter = null;
        private Target target = null;

        /// <summary>
        /// Open popup, if any; while it is non-null a second open is refused, and it is cleared on
        /// close or reset.
        /// </summary>
        private PopupSessionDetails sessionDataPopup = null;

        #region Unity Methods

        /// <summary>
        /// Unregisters from the static localization event so it no longer calls this component
        /// after destruction.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Unregister Event
            LocalizationManager.OnLocalizeEvent -= UpdateLocalization;
        }

        #endregion

        #region SessionViewerComponent

        protected override void OnInitialized()
        {
            // Add Button Listeners
            if (editButton != null)
            {
                editButton.onClick.AddListener(OpenSessionDataPopup);
            }

            // Register Event
            LocalizationManager.OnLocalizeEvent += UpdateLocalization;
        }

        /// <summary>
        /// Drops the cached data and closes an open details popup.
        /// </summary>
        protected override void OnReset()
        {
            session = null;
            shooter = null;
            target = null;

            // Close Session Data Popup Reference
            if (sessionDataPopup != null)
            {
                MonoBehaviourSingleton<UIPopupManager>.Instance.Close(sessionDataPopup, UIPopupWindow.Animation.Undefined);
                sessionDataPopup = null;
            }
        }

        protected override void OnAddListeners()
        {
            sessionViewer.OnSessionViewerReset += Reset;
            sessionViewer.OnSessionInitialized += OnSessionInitialized;
            sessionViewer.OnSessionMetadataChanged += OnSessionMetadataChanged;
        }

        protected override void OnRemoveListeners()
        {
            sessionViewer.OnSessionViewerReset -= Reset;
            sessionViewer.OnSessionInitialized -= OnSessionInitialized;
            sessionViewer.OnSessionMetadataChanged -= OnSessionMetadataChanged;
        }

        protected override void OnSessionInitialized(Session session)
        {
            base.OnSessionInitialized(session);

            SetSession(session);
        }

        /// <summary>
        /// Re-applies the stored session so the fields show the edited metadata.
        /// </summary>
        protected override void OnSessionMetadataChanged()
        {
            base.OnSessionMetadataChanged();

            SetSession(session);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// A null session blanks the name and date fields, but shooter and target keep their
        /// earlier values, because they are only reassigned when their source is non-null.
        /// </summary>
        public void SetSession(Session session)
        {
            this.session = session;

            // Set Shooter
            if (session != null)
            {
                shooter = session.Shooters[0];
            }

            // Set Target
            if (shooter != null)
            {
                target = shooter.Targets[0];
            }

            // Session Name
            if (sessionNameText != null)
            {
                sessionNameText.text = (session == null) ? string.Empty : session.Name;
            }

            // Shooter Name 
            if (shooterNameText != null)
            {
                shooterNameText.text = (shooter == null) ? string.Empty : shooter.Name;
            }

            // Target 
            if (targetNameText != null)
            {
                targetNameText.text = (target == null) ? string.Empty : target.TargetName;
            }

            // Simulated Distance 
            if (simulatedDistanceText != null)
            {
                // Value and unit are joined with no space, e.g. 100 and "m" give "100m".
                simulatedDistanceText.text = (target == null) ? string.Empty : target.NominalDistance.ToString() + target.NominalShootingDistanceUnit;
            }

            // Weapon 
            if (weaponText != null)
            {
                weaponText.text = (shooter == null) ? string.Empty : shooter.Weapon;
            }

            // Caliber 
            if (caliberText != null)
            {
                caliberText.text = (target == null) ? string.Empty : target.Caliber.ToString() + target.CaliberUnit;
            }

            // Date
            if (dateText != null)
            {
                dateText.text = (session == null) ? string.Empty : session.Date;
            }

            // Session mode
            if (editButton != null)
            {
                // Editing is disabled while the training session manager runs in networked mode.
                editButton.interactable = !(MonoBehaviourSingleton<TrainingSessionManager>.Instance.SessionMode == TrainingSessionManager.TrainingSessionMode.Networked);
            }

            UpdateLocalization();
        }

        /// <summary>
        /// Requests the "SessionDetails" popup, fills it with the current names and weapon, and
        /// wires its confirm and close buttons before opening it.
        /// </summary>
        private void OpenSessionDataPopup()
        {
            if (sessionViewer == null || sessionDataPopup != null)
            {
                return;
            }

            // Open Session Details Popup
            sessionDataPopup = MonoBehaviourSingleton<UIPopupManager>.Instance.Request("SessionDetails", true) as PopupSessionDetails;
            if (sessionDataPopup == null)
            {
                return;
            }

            sessionDataPopup.shooterName = shooter.Name;
            sessionDataPopup.sessionName = session.Name;
            sessionDataPopup.weaponName = shooter.Weapon;

            // On confirm, copies the popup's edited values back onto the cached shooter and
            // session, then notifies the current session that its metadata changed.
            sessionDataPopup.window.onRightButtonClick.AddListener(()=> 
            {
                // Update Metadata
                shooter.Name = sessionDataPopup.shooterName;
                session.Name = sessionDataPopup.sessionName;
                shooter.Weapon = sessionDataPopup.weaponName;
                sessionViewer.CurrentSession.MetaDataUpdated();
            });

            // Clearing the reference on close allows the popup to be opened again.
            sessionDataPopup.window.onClose.AddListener(() => 
            {
                sessionDataPopup = null;
            });

            MonoBehaviourSingleton<UIPopupManager>.Instance.Open(sessionDataPopup, false);
        }

        /// <summary>
        /// Only the training mode label is localized; it is called from SetSession and again
        /// whenever the language changes.
        /// </summary>
        private void UpdateLocalization()
        {
            // Training Mode
            if (trainingModeText != null)
            {
                trainingModeText.text = (session == null) ? string.Empty : (session.IsInFieldMode ? ScriptLocalization.ScriptAccess.FIELD : ScriptLocalization.ScriptAccess.MARKSMANSHIP);
            }
        }

        #endregion
    }
}
