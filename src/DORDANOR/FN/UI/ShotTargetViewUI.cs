/*
 * Wires a target view's zoom-in, zoom-out and zoom-extents buttons to a TargetUI and keeps a
 * legend toggle switched off on reset and on open. Initialization attaches the click handlers,
 * hides the in and out buttons on phones, then resets. The viewer's reset and session-initialized
 * events feed back into Reset and Refresh, so the zoom buttons are interactable only while the
 * session viewer holds a current session.
 */
using Assets.Source.GameObjects;
using DORDANOR.FN.Managers;
using DORDANOR.Utilities.Singletons;
using UnityEngine;
using UnityEngine.UI;

namespace DORDANOR.FN.UI
{
	public class ShotTargetViewUI : SessionViewerComponent
	{
        //------------------------------------------------------------------------------
        // Fields
        //------------------------------------------------------------------------------

        [SerializeField, Space(15)]
        private TargetUI target;
        
        [SerializeField]
		private Button zoomInButton;

        [SerializeField]
        private Button zoomOutButton;
        
        [SerializeField]
        private Button zoomExtentsButton;

        [SerializeField]
        private Toggle legendToggle;
        
        
        //------------------------------------------------------------------------------
        // Methods
        //------------------------------------------------------------------------------
        
        protected override void OnInitialized()
        {
            //Setup on click listeners
            if (zoomInButton != null) zoomInButton.onClick.AddListener(() => { if (target != null) target.ZoomIn(); }); 
            if (zoomOutButton != null) zoomOutButton.onClick.AddListener(() => { if (target != null) target.ZoomOut(); });
            // Zoom extents passes true; each lambda tests target at click time, so with no target
            // assigned a click does nothing.
            if (zoomExtentsButton != null) zoomExtentsButton.onClick.AddListener(() => { if (target != null) target.ZoomExtents(true); });
            
            //Hide zoom buttons if on phone
            if (ScriptableObjectSingleton<ApplicationManager>.Instance.IsPhone)
            {
                // Only zoom in and zoom out are hidden on phones; zoom extents stays visible, and
                // the hidden buttons still receive Refresh's interactable state.
                if (zoomInButton != null) zoomInButton.gameObject.SetActive(false);
                if (zoomOutButton != null) zoomOutButton.gameObject.SetActive(false);
            }
            Reset();
        }
        
        protected override void OnReset() 
        {
            // The legend is switched off here and again each time the view opens in OnOpened.
            if (legendToggle != null) legendToggle.isOn = false;
            Refresh();
        }
        
        protected override void OnOpened(bool calledFromOnEnable)
        {
            if (legendToggle != null) legendToggle.isOn = false;
        }
        
        protected override void OnAddListeners() 
        {
            //Listen for Session Viewer reset
            sessionViewer.OnSessionViewerReset += Reset;
            // These method-group handlers must match the ones removed in OnRemoveListeners, or the
            // viewer keeps calling this component after removal.
            sessionViewer.OnSessionInitialized += OnSessionInitialized;
        }

        protected override void OnRemoveListeners() 
        {
            sessionViewer.OnSessionViewerReset -= Reset;
            sessionViewer.OnSessionInitialized -= OnSessionInitialized;
        }

        protected override void OnSessionInitialized (Session session) 
        {
            base.OnSessionInitialized(session);
            // Refresh reads CurrentSession from the viewer rather than the session passed in.
            Refresh();
        }
        
        /// <summary>
        /// Updates the button interaction states.
        /// </summary>
        private void Refresh() 
        {
            // A missing viewer counts as no session, so all three zoom buttons become
            // non-interactable; any button left unassigned is skipped.
            var hasSession = sessionViewer != null && sessionViewer.CurrentSession != null;
            
            if (zoomInButton != null) zoomInButton.interactable = hasSession;
            if (zoomOutButton != null) zoomOutButton.interactable = hasSession;
            if (zoomExtentsButton != null) zoomExtentsButton.interactable = hasSession;
        }
    }
}
