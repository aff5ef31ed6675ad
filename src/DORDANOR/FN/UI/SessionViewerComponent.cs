/*
 * Base class for UI pieces that follow a SessionViewerUI. It keeps the registered viewer, and it
 * subscribes to and unsubscribes from that viewer's events through the OnAddListeners and
 * OnRemoveListeners overrides, using an isListening flag. Subclasses override the empty event
 * hooks they need.
 */
using System;
using Assets.Source.GameObjects;

using DORDANOR.UI;

using UnityEngine;

using Object = UnityEngine.Object;

namespace DORDANOR.FN.UI
{
    public abstract class SessionViewerComponent : UIComponent
    {
        #region Members

        protected SessionViewerUI sessionViewer;
        protected Session currentSession;

        /// <summary>
        /// True while the overrides are subscribed to the current viewer; it blocks a second
        /// subscription and an unsubscription from a viewer that was never subscribed.
        /// </summary>
        bool isListening;

        #endregion

        #region Unity Functions

        /// <summary>
        /// Unsubscribes on destroy, so the viewer's events no longer call into a destroyed
        /// component.
        /// </summary>
        protected virtual void OnDestroy()
        {
            RemoveListeners();
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Swaps the viewer this component follows. Passing null closes the component, and
        /// addListeners = false lets the caller subscribe later through AddListeners.
        /// </summary>
        public void RegisterSessionViewer(SessionViewerUI sessionViewer, bool addListeners = true)
        {
            // Registering the viewer already held is ignored, so events are never subscribed
            // twice.
            if(sessionViewer == this.sessionViewer)
            {
                return;
            }

            Initialize();
            // Runs before the field is replaced, so OnRemoveListeners unsubscribes from the old
            // viewer and not the new one.
            RemoveListeners();

            this.sessionViewer = sessionViewer;
            if(sessionViewer == null)
            {
                Close();
            }
            else
            {
                if (addListeners)
                {
                    AddListeners();
                }
            }
        }

        protected void AddListeners()
        {
            if(isListening || sessionViewer == null)
            {
                return;
            }

            // The flag is set before the override runs, and RemoveListeners clears it only after
            // unsubscribing.
            isListening = true;

            OnAddListeners();
        }

        protected void RemoveListeners()
        {
            if(!isListening || sessionViewer == null)
            {
                return;
            }

            OnRemoveListeners();

            isListening = false;
        }

        #endregion

        #region Listener Functions

        protected virtual void OnAddListeners()
        {

        }

        protected virtual void OnRemoveListeners()
        {

        }

        protected virtual void OnSessionViewerRectTransformChanged()
        {

        }

        /// <summary>
        /// Unlike the other hooks, this one stores the session, so overrides call the base method
        /// to keep currentSession set.
        /// </summary>
        protected virtual void OnSessionInitialized(Session session)
        {
            currentSession = session;
        }

        protected virtual void OnSessionRestarted()
        {

        }

        protected virtual void OnSessionMetadataChanged()
        {

        }

        protected virtual void OnTrainingFrameUpdated(Assets.Source.GameObjects.Hardware.TrainingFrame trainingFrame)
        {

        }

        protected virtual void OnDeviceStatusChanged(Device device, Device.Connection connection)
        {

        }

        protected virtual void OnShotAdded(Shot shot, bool addedOnInitialization)
        {

        }

        protected virtual void OnShotRemoved(Shot shot)
        {

        }

        protected virtual void OnShotSelected(Shot shot)
        {

        }

        protected virtual void OnShotUnselected(Shot shot)
        {

        }

        protected virtual void OnShotCommentAdded(Shot shot, Comment comment)
        {

        }

        protected virtual void OnShotCommentRemoved(Shot shot, Comment comment)
        {

        }

        protected virtual void OnShotPlaybackChanged(float shotPlaybackPosiion, bool isShotPlaying)
        {

        }

        protected virtual void OnShotSelectionModeChanged(bool canSelectMultipleShots)
        {

        }

        protected virtual void OnSkillChanged(Shooter.SkillLevels skill)
        {

        }

        protected virtual void OnBodyPositionChanged(Shooter.BodyPositions bodyPosition)
        {

        }

        protected virtual void OnDeviceCommunicationModeChange(bool isCommunicating)
        {

        }

        protected virtual void OnSoftwareZeroModeChanged(bool isInSoftwareZero)
        {

        }

        #endregion
    }
}
