/*
 * Popup that edits the shooter, session and weapon names of a session. A change to any field
 * re-runs ValidateInput, and so does opening, so the right button also reflects text that was
 * already there before any edit.
 */
using UnityEngine;
using UnityEngine.UI;

using DORDANOR.Art.UI;

namespace DORDANOR.FN.UI
{
    public class PopupSessionDetails : UIPopupContent
    {
        [SerializeField] [Header("Popup")] private InputField shooterNameInput;
        [SerializeField] private InputField sessionNameInput;
        [SerializeField] private InputField weaponNameInput;

        public string shooterName
        {
            get { return shooterNameInput.text; }
            set { shooterNameInput.text = value; }
        }

        public string sessionName
        {
            get { return sessionNameInput.text; }
            set { sessionNameInput.text = value; }
        }

        public string weaponName
        {
            get { return weaponNameInput.text; }
            set { weaponNameInput.text = value; }
        }

        private void Awake()
        {
            // Listeners are added once in Awake; each delegate ignores the new text and re-reads
            // the fields through the properties.
            shooterNameInput.onValueChanged.AddListener(delegate(string value)
            {
                ValidateInput();
            });

            sessionNameInput.onValueChanged.AddListener(delegate(string value) { ValidateInput(); });

            weaponNameInput.onValueChanged.AddListener(delegate(string value) { ValidateInput(); });
        }

        public override void OnOpen()
        {
            base.OnOpen();
            
            ValidateInput();
        }

        public override void OnReset()
        {
            base.OnReset();

            shooterName = string.Empty;
            sessionName = string.Empty;
            weaponName = string.Empty;
        }

        private void ValidateInput()
        {
            // Session and weapon names may stay empty; a non-empty shooter name alone enables the
            // button.
            window.rightButton.interactable = !string.IsNullOrEmpty(shooterName);
        }
    }
}
