using System.Collections.Generic;
using Assets.Source.GameObjects;
using UnityEngine;
using UnityEngine.UI;

using DORDANOR.Utilities.ObjectPooling;

namespace DORDANOR.FN.UI
{
    /// <summary>
    /// Pooled toggle row of the new session screen for one target file. The file may list several
    /// targets; the row is named after the first.
    /// </summary>
    public class TargetEntry : MonoBehaviour, IObjectPoolObject
    {
        public Toggle toggle;

        [SerializeField] private Text targetNameText;

        private List<Target> targets = new List<Target>();

        public List<Target> Targets
        {
            get { return targets; }
        }

        public void Initialize(List<Target> targets)
        {
            this.targets = targets;
            targetNameText.text = targets[0].TargetName;
        }

        public void OnActivateFromPool()
        {
        }

        /// <summary>
        /// The screen adds its listener each time it places the row, so a reused row drops the
        /// listeners of its previous use.
        /// </summary>
        public void OnDeactivateFromPool()
        {
            toggle.onValueChanged.RemoveAllListeners();
        }
    }
}
