namespace DORDANOR.Art.UI
{
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// UI control that allows us to use UnityEvents based on button events.
    /// This requires a GameObject to be configured properly with a button
    /// and animator that operate together.
    /// </summary>
    [RequireComponent(typeof(Button))]
    public class ButtonUtility
        : MonoBehaviour
    {
        /// <summary>
        /// Animator.
        /// </summary>
        private Animator animator;

        /// <summary>
        /// Called on start.
        /// </summary>
        private void Start()
        {
        }
    }
}
